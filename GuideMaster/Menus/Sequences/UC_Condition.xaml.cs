/*
 * Code-behind for the condition editor of a sequence element. Every radio click copies the GUI
 * state into the currently visible element and then lets the sequences menu recompute indentation.
 * ShowHideKeyRow collapses the key and time grid rows while any controller is selected and gives
 * them automatic height otherwise.
 */
using MyDebug;
using System.ComponentModel;
using System.Windows;

namespace GuideMaster.Menus.Sequences
{
    /// <summary>
    /// Interaction logic for UC_Condition.xaml
    /// </summary>
    public partial class UserControl_Condition : System.Windows.Controls.UserControl
    {
        public UserControl_Condition()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this)) { }
        }

        private void Radio_Click(object sender, RoutedEventArgs e)
        {
            SequenceElement element = Global.menuSequences.CurrentVisibleElement;
            if (element == null) return;
            element.UpdateClassFromGui();

            Global.menuSequences.UpdateIndent();
        }

        private void RadioIfOpts_Click(object sender, RoutedEventArgs e)
        {
            // Picking one of the if options also checks the If radio, so an option is never chosen
            // while another condition type stays selected.
            RadioIf.IsChecked = true;
            Radio_Click(sender, e);
        }

        public void ShowHideKeyRow()
        {
            if (Global.IsAnyControllerSelected())
            {
                // unavailable
                Key_RowDefinition.Height = new GridLength(0);
                Time_RowDefinition.Height = new GridLength(0);
            }
            else
            {
                // available
                GridLengthConverter gl = new GridLengthConverter();
                // Converting "auto" yields an automatic height, so the rows size to their content
                // again.
                GridLength height = (GridLength)gl.ConvertFromString("auto");
                Key_RowDefinition.Height = height;
                Time_RowDefinition.Height = height;
            }
        }

    }
}
