/*
 * Code-behind for the text editor of a sequence element, which has five lines, each with a text
 * box and a check box, plus a colour selection. Typing sets a line's check box to whether its text
 * is non-empty. Every text or check change refreshes the append and send buttons, copies the GUI
 * into the currently visible element, and then runs CheckMax4, which limits the checked lines to
 * four while a controller is selected. TextElementSelected lets callers ask whether any line is
 * checked.
 */
using SolteLor;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GuideMaster.Menus.Sequences
{
    /// <summary>
    /// Interaction logic for UC_Text.xaml
    /// </summary>
    public partial class UserControl_Text : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True only while InitializeComponent runs, so selection changes raised while the XAML
        /// sets initial values do not reach the element.
        /// </summary>
        bool initActive;

        public UserControl_Text()
        {
            initActive = true;
            InitializeComponent();
            initActive = false;
            if (DesignerProperties.GetIsInDesignMode(this)) { }
        }

        private void CheckLine_Click(object sender, RoutedEventArgs e)
        {
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateClassFromGui();
            CheckMax4();
        }

        private void TextLine_TextChanged1(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextLineChanged((System.Windows.Controls.TextBox)sender, CheckLine1);
        }
        private void TextLine_TextChanged2(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextLineChanged((System.Windows.Controls.TextBox)sender, CheckLine2);
        }
        private void TextLine_TextChanged3(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextLineChanged((System.Windows.Controls.TextBox)sender, CheckLine3);
        }
        private void TextLine_TextChanged4(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextLineChanged((System.Windows.Controls.TextBox)sender, CheckLine4);
        }
        private void TextLine_TextChanged5(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextLineChanged((System.Windows.Controls.TextBox)sender, CheckLine5);
        }

        private void TextLineChanged(System.Windows.Controls.TextBox tb, System.Windows.Controls.CheckBox cb)
        {
            // An empty box unchecks its line and any text checks it, so the check box follows the
            // text even when the box is disabled.
            cb.IsChecked = (tb.Text.Length > 0);
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateClassFromGui();
            CheckMax4();
        }

        public void CheckMax4()
        {
            System.Windows.Controls.CheckBox[] cbs = new System.Windows.Controls.CheckBox[] { CheckLine1, CheckLine2, CheckLine3, CheckLine4, CheckLine5 };
            if (Global.IsAnyControllerSelected())
            {
                if (cbs.Count(b => b.IsChecked == true) == 4)
                {
                    System.Windows.Controls.CheckBox chk = cbs.FirstOrDefault(b => b.IsChecked == false);
                    if (chk == null) return;
                    chk.IsEnabled = false;
                    return;
                }

                if (cbs.Count(b => b.IsChecked == true) == 5)
                {
                    CheckLine5.IsChecked = false;
                    CheckLine5.IsEnabled = false;
                    return;
                }

                // Only the first disabled box is re-enabled per call.
                System.Windows.Controls.CheckBox checkBox = cbs.FirstOrDefault(b => b.IsEnabled == false);
                if (checkBox == null) return;
                checkBox.IsEnabled = true;
            }
            else
            {
                System.Windows.Controls.CheckBox checkBox = cbs.FirstOrDefault(b => b.IsEnabled == false);
                if (checkBox == null) return;
                checkBox.IsEnabled = true;
            }
        }

        public void TextHandler_Ascii7Only(object sender, TextCompositionEventArgs e)
        {
            Handler.Ascii7Only(sender, e);
        }

        private void ColorLine_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignored until the whole application has loaded, and also during this control's own
            // initialization.
            if (!Global.allLoaded) return;
            if (initActive) return;
            UpdateClassFromGui();
        }

        private void UpdateClassFromGui()
        {
            SequenceElement element = Global.menuSequences.CurrentVisibleElement;
            if (element == null) return;
            element.UpdateClassFromGui();
        }

        /// <summary>
        /// Returns true as soon as any of the five lines is checked, and false when none is.
        /// </summary>
        internal bool TextElementSelected()
        {
            if (CheckLine1.IsChecked == true) return true;
            if (CheckLine2.IsChecked == true) return true;
            if (CheckLine3.IsChecked == true) return true;
            if (CheckLine4.IsChecked == true) return true;
            if (CheckLine5.IsChecked == true) return true;
            return false;


        }

    }
}
