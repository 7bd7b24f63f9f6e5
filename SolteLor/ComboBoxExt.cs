using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;


namespace SolteLor
{
    /// <summary>
    /// ComboBox that tells whether the last selection change came from the user through the binding
    /// or from code.
    /// </summary>
    public class ComboBoxExt : ComboBox
    {
        bool _changedByUser;

        public bool ChangedByUser => _changedByUser;

        public ComboBoxExt()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            // this property does not work if NotifyOnSourceUpdated = false in the xml

            // this gets the Binding object from the ComboBox, the nullcheck is important as not all
            // ComboBox's are data bound (ie you can manually populate it)
            BindingExpression be = this.GetBindingExpression(ComboBox.SelectedIndexProperty);
            // Without NotifyOnSourceUpdated on the SelectedIndex binding SourceUpdated never fires
            // and ChangedByUser could never become true, so this fails early.
            if (be == null || !be.ParentBinding.NotifyOnSourceUpdated)
            {
                throw new InvalidOperationException(
                   "NotifyOnSourceUpdated muss im XML im Binding auf true gesetzt werden");
            }

            base.OnInitialized(e);

            // set the value before we wire up the event to avoid triggering the event unnecessarily
            _changedByUser = false;

            // wire up the actual event
            this.SourceUpdated += ComboBoxExt_SourceUpdated;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The flag is cleared after the base handlers run, so it is only true between a
            // binding source update and the next selection change.
            base.OnSelectionChanged(e);

            // this is just a catch all to make sure that our property never gets stuck
            // if the event isn't getting changed for some reason you can try resetting it
            _changedByUser = false;
        }

        // the get triggers a change in the underlaying control
        // because of that, we don't see UserChanged as true
        // in our own checking code - so we do it here
        private void ComboBoxExt_SourceUpdated(
           object sender, DataTransferEventArgs e)
        {
            // this event fires only when the underlying data binding changes
            // we capture the changed event (as opposed to selection changed)
            // to determine if the change came from the user or from code
            _changedByUser = true;
        }
    }
}
