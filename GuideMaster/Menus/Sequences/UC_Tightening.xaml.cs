/*
 * Shows tightenings in DataGridPsets and reacts to cell selection. On each selection change it
 * refreshes the append and send buttons, writes the picked tightening into the current sequence
 * element when that element is a tightening, syncs the tool combo and passes the selection to the
 * image assistant. RefreshTighteningGrid unhooks the selection handler while the view refreshes,
 * so a refresh does not run that chain.
 */
using MyDebug;
using SolteLor.Helper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace GuideMaster.Menus.Sequences
{
    /// <summary>
    /// Interaction logic for UC_Tightening.xaml
    /// </summary>
    public partial class UserControl_Tightening : UserControl
    {
        public UserControl_Tightening()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // The context menu is only added outside design mode.
            DataGridHelper.AddMyContextMenu(DataGridPsets, DataGridHelper.DataGridContextMenuOptions.HideFilterRows);
        }

        internal GmTightening GetSelectedTightening()
        {
            // Uses the first selected cell; returns null when nothing is selected or its row item
            // is not a GmTightening.
            var l = DataGridPsets.SelectedCells;
            if (l.Count == 0) return null;
            var cell = l.ElementAt(0);
            return cell.Item as GmTightening;
        }

        public void SetTighteningGridSource(IEnumerable<GmTightening> tightenings)
        {
            DataGridHelper.SetItemsSource(DataGridPsets, tightenings);
        }

        public void RefreshTighteningGrid()
        {
            if (DataGridPsets.ItemsSource != null)
            {
                // Unhooked during Refresh so selection changes caused by the refresh do not write
                // to the sequence element or the image assistant.
                DataGridPsets.SelectedCellsChanged -= DataGridPsets_SelectedCellsChanged;
                ICollectionView Itemlist = CollectionViewSource.GetDefaultView(DataGridPsets.ItemsSource);
                Itemlist.Refresh();
                DataGridPsets.SelectedCellsChanged += DataGridPsets_SelectedCellsChanged;
            }
            
        }

        private void DataGridPsets_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MyDbg.WriteLine($"DataGridPsets_SelectedCellsChanged()");
            DataGrid dataGrid = (DataGrid)sender;
            Global.menuSequences.UpdateAppendSendButtons();

            // No added cells means the selection was cleared; with a controller selected, the tool
            // combo is cleared as well.
            if (e.AddedCells.Count == 0) // Empty click in DataGrid
            {
                if (Global.IsAnyControllerSelected())
                {
                    ((Selector)Global.menuSequences.ElementToolsCombo).SelectedIndex = -1;
                }
            }
            else
            {
                SequenceElement _currentElement = Global.menuSequences.CurrentVisibleElement;

                // Each early return here and below also skips the image-assistant update at the
                // end.
                if (_currentElement == null) return;

                if (_currentElement.ElementType != SequenceElementType.Tightening) return;

                var tighteningSelected = dataGrid.SelectedItem as GmTightening;
                if (tighteningSelected == null) return;

                (_currentElement as SE_Tightening).Tightening = tighteningSelected;

                //Updated comboTool in Sequence-view
                if (tighteningSelected.ToolRef != 0)
                {
                    ((Selector)Global.menuSequences.ElementToolsCombo).SelectedValue = tighteningSelected.ToolRef;
                }
            }

            // Also runs for a cleared selection, passing null from GetSelectedTightening; skipped
            // when no assist control exists.
            Global.menuSequences.assistControl?.AssistantUserControl.TighteningSelectionChangedForImageAssistant(GetSelectedTightening(), false);
        }
    }
}
