using System.Windows;
using System.Windows.Controls;

namespace SolteLor.CustomFields {
    /// <summary>
    /// User Control for the defintion of external Custom Fields
    /// </summary>
    public partial class CustomFieldGui : UserControl {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFieldGui"/> class.
        /// </summary>
        public CustomFieldGui() {
            // InitializeComponent builds the XAML and connects the add and delete buttons, the
            // grid selection and the three text boxes to the handlers below. Named elements such
            // as Options_LookButton, AddParam and DeleteParam exist only after this call, so any
            // setup that uses them must follow it.
            InitializeComponent();
        }

        /// <summary>
        /// event-method: button -> user wants to add another field definition
        /// </summary>
        private void AddField_Click(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// event-method: button -> user wants to remove one field definition
        /// </summary>
        private void DeleteField_Click(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// The selection changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e"><see cref="SelectedCellsChangedEventArgs"/> instance containing the event data.</param>
        private void DataGridFields_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e) {

        }

        /// <summary>
        /// User changed text of field-description
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e"><see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void Name_TextChanged(object sender, TextChangedEventArgs e) {

        }

        /// <summary>
        /// User changed length of field-from
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e"><see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void LenFrom_TextChanged(object sender, TextChangedEventArgs e) {

        }

        /// <summary>
        /// User changed length of field-to
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e"><see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void LenTo_TextChanged(object sender, TextChangedEventArgs e) {

        }
    }
}
