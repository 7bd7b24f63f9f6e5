/*
 * Collects up to two wrenches, each given by serial number and by a type chosen from the wrenches
 * for the selected torque unit. Changing the unit rebuilds both type lists while keeping their
 * selected indexes. The initActive flag keeps these programmatic selections from ticking the use
 * checkboxes or writing the startup setting. OK hands the entries to Global.wizard.AddEntries and
 * then closes through Global.wizard, which Cancel and closing the window also do. The window
 * geometry is written to Global.settings.WizardWindowDims.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ControllerCore766;
using System.Threading;

namespace GuideMaster
{
    public partial class WizardWindow : Window
    {
        /// <summary>
        /// True until the constructor ends and while the type lists are swapped, so those
        /// selections neither tick the wrench checkboxes nor write the startup setting.
        /// </summary>
        private bool initActive = true;

        #region Constructor
        public WizardWindow()
        {
            InitializeComponent();
            OpenWizardOnStartupCheckBox.IsChecked = Global.settings.OpenWizardOnStartup;
            // The unit combo is filled first because UpdateTypeCombos reads its SelectedIndex to
            // choose the wrench list.
            MeasureUnit.FillTorqueCombo(UnitCombo);
            UpdateTypeCombos();
            // These run while initActive is still true, so the initial selection of the first type
            // does not tick UseWrench1 or UseWrench2.
            Type1Combo.SelectedIndex = 0;
            Type2Combo.SelectedIndex = 0;
            initActive = false;
        }
        #endregion Constructor

        private void UpdateTypeCombos()
        {
            // This returns when either type combo does not exist yet, for example if a unit
            // selection change arrives while InitializeComponent is still building the window.
            if ((Type1Combo == null) || (Type2Combo == null))
                return;

            int lastindex;
            // The previous flag is restored afterwards, so a call from the constructor leaves
            // initActive true until the constructor clears it.
            bool wasInitActive = initActive;
            initActive = true;

            // The unit combo's index is cast directly to Units, so the combo's item order must
            // match the enum values.
            var models = Wrench.GetWrenches((ControllerCore766.Constants.Units)UnitCombo.SelectedIndex);

            lastindex = Type1Combo.SelectedIndex;
            Type1Combo.ItemsSource = models;
            Type1Combo.DisplayMemberPath = nameof(Wrench.FullLongName);
            Type1Combo.SelectedValuePath = nameof(Wrench.Name);
            // The previous index is reapplied to the new list. An index of -1 stays unselected.
            Type1Combo.SelectedIndex = lastindex;

            lastindex = Type2Combo.SelectedIndex;
            Type2Combo.ItemsSource = models;
            Type2Combo.DisplayMemberPath = nameof(Wrench.FullLongName);
            Type2Combo.SelectedValuePath = nameof(Wrench.Name);
            Type2Combo.SelectedIndex = lastindex;
            initActive = wasInitActive;
        }

        private void WizardWindow_LocationChanged(object sender, EventArgs e)
        {
            Window win = (Window)sender;
            Global.settings.WizardWindowDims.state = win.WindowState;
            // As in the details window, the size and position are only stored in Normal state, so
            // maximizing keeps the restore geometry.
            if (win.WindowState == WindowState.Normal)
            {
                Global.settings.WizardWindowDims.left = (int)win.Left;
                Global.settings.WizardWindowDims.top = (int)win.Top;
                Global.settings.WizardWindowDims.width = (int)(win.Width);
                Global.settings.WizardWindowDims.height = (int)win.Height;
            }
        }

        private void SerNum1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var SerNumTextBox = (TextBox)sender;
            Global.HandleSerNumStatus(SerNumTextBox.Text, SerNum1, SerNum1Status);
            // Any non-empty serial number ticks the wrench, and clearing the text unticks it
            // again.
            UseWrench1.IsChecked = !(SerNumTextBox.Text == "");
        }

        private void SerNum2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var SerNumTextBox = (TextBox)sender;
            Global.HandleSerNumStatus(SerNumTextBox.Text, SerNum2, SerNum2Status);
            UseWrench2.IsChecked = !(SerNumTextBox.Text == "");
        }

        private void Type1Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;
            // Only a type chosen by the user, not one set during initialization or a unit change,
            // marks wrench 1 as used.
            UseWrench1.IsChecked = true;
        }

        private void Type2Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;
            UseWrench2.IsChecked = true;
        }

        private void WizardButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowBusyPointer();
            Global.wizard.AddEntries();
            // The UI thread is blocked for 200 ms with the busy pointer still shown before it is
            // reset.
            Thread.Sleep(200);
            Global.ShowNormalPointer();
            Global.wizard.Close();
        }

        private void WizardButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.wizard.Close();
        }

        private void OpenWizardOnStartupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (initActive)
                return;
            CheckBox box = (CheckBox)sender;
            Global.settings.OpenWizardOnStartup = box.IsChecked.Value;
        }

        private void UnitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTypeCombos();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing from the window frame goes through the same Global.wizard.Close path as the
            // buttons.
            Global.wizard.Close();
        }

        private void SelectWrench1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SelectWrench2_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
