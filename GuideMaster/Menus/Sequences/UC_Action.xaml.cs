/*
 * Code-behind for the action editor of a sequence element. Its handlers copy the radio and
 * lock-text choices into the currently visible sequence element, then refresh the append and send
 * buttons of the sequences menu. Any choice other than lock or unlock, and any non-empty lock
 * text, must first pass Global.CheckPro and is reverted when that check fails. ShowHideActions is
 * public and hides the clear, disable-keys and enable-keys radios whenever any controller is
 * selected.
 */
using MyDebug;
using SolteLor;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace GuideMaster.Menus.Sequences
{
    /// <summary>
    /// Interaction logic for UC_Action.xaml
    /// </summary>
    public partial class UserControl_Action : System.Windows.Controls.UserControl
    {
        public UserControl_Action()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this)) { }
        }

        private void Action_Checked(object sender, RoutedEventArgs e)
        {
            MyDbg.WriteLine("Action_Checked()");

            SequenceElement element = Global.menuSequences.CurrentVisibleElement;
            if (element == null) return;
            // Only Action elements are edited here, so any other type or no visible element leaves
            // everything unchanged.
            if (element.ElementType != SequenceElementType.Action) return;

            // Lock and unlock need no check; for any other action a failed CheckPro switches the
            // choice back to lock before the GUI state is copied into the element.
            if (RadioLock.IsChecked != true)
            {
                if (RadioUnlock.IsChecked != true)
                {
                    if (!Global.CheckPro()) RadioLock.IsChecked = true;
                }
            }

            element.UpdateClassFromGui();

            Global.menuSequences.UpdateAppendSendButtons();
        }

        public void ShowHideActions()
        {
            if (Global.IsAnyControllerSelected())
            {
                // unavailable
                RadioClear.Visibility = Visibility.Collapsed;
                RadioDisableKeys.Visibility = Visibility.Collapsed;
                RadioEnableKeys.Visibility = Visibility.Collapsed;
            }
            else
            {
                // available
                RadioClear.Visibility = Visibility.Visible;
                RadioDisableKeys.Visibility = Visibility.Visible;
                RadioEnableKeys.Visibility = Visibility.Visible;
            }
        }

        private void LockText_TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)sender;

            // Clearing the text raises TextChanged again with empty text, which skips the check,
            // so that second pass only stores the empty string.
            if (tb.Text != "") { if (!Global.CheckPro()) tb.Text = ""; }

            // The setting and the buttons are updated even when no element is visible; only the
            // element update depends on one.
            Global.settings.WrenchLockedText = tb.Text;
            Global.menuSequences.UpdateAppendSendButtons();

            SequenceElement element = Global.menuSequences.CurrentVisibleElement;
            if (element == null) return;
            element.UpdateClassFromGui();
        }

        public void TextHandler_Ascii7Only(object sender, TextCompositionEventArgs e)
        {
            Handler.Ascii7Only(sender, e);
        }
    }
}
