/*
 * Code-behind for the wait element editor: each checkbox click or delay edit refreshes the append
 * and send buttons and copies the GUI values into the current sequence element, while
 * WaitElementSelected reports whether any wait condition is set.
 */
using GuideMaster.ImageAssistant;
using GuideMaster.Menus.Sequences;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SolteLor.Handler;

namespace GuideMaster.Menus.Sequences
{
    public partial class UserControl_Wait : UserControl
    {
        public UserControl_Wait()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
        }

        void CheckWait_Click(object sender, RoutedEventArgs e)
        {
            // Buttons refresh even when no element is current; only the copy needs one.
            Global.menuSequences.UpdateAppendSendButtons();
            var s = Global.menuSequences.CurrentVisibleElement;
            if (s == null) return;
            s.UpdateClassFromGui();
        }

        void DelaySeconds_TextChanged(object sender, TextChangedEventArgs e)
        {
            Global.menuSequences.UpdateAppendSendButtons();
            var s = Global.menuSequences.CurrentVisibleElement;
            if (s == null) return;
            s.UpdateClassFromGui();
        }

        public bool WaitElementSelected()
        {
            // True when any of the four boxes is checked or the delay has text, e.g. all unchecked
            // with "5" gives true, all unchecked with an empty delay gives false.
            if (!WaitMenu.IsChecked.Value &&
                !WaitTare.IsChecked.Value &&
                !WaitHome.IsChecked.Value &&
                !WaitOk.IsChecked.Value &&   
                DelaySeconds.Text.Length == 0)
                return false;
            return true;
        }

        public void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
        {
            PositiveNumberOnly(sender, e);
        }
    }
}
