/*
 * Adds elements to the current sequence and keeps the element editor in step with the element
 * grid. AddSequenceElement numbers and appends an element, then rebinds the grid through
 * UpdateElementsGrid. The grid's selection handler either loads the selected row into its matching
 * editor tab or, when the selection is cleared, starts a fresh default element. All of this works
 * on Global.currentSequence, which the sequence grid's selection handler sets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MyDebug;
using SolteLor;
using SolteLor.Helper;
using static AlredorBasics.ExtensionMethods;

namespace GuideMaster
{
    public partial class MenuSequences
    {
        private void AddSequenceElement(SequenceElement se)
        {
            if (se == null)
                return;
            if (Global.currentSequence != null)
            {
                // Unless Global.CheckPro() returns true, a sequence holds at most 10 elements, and
                // an 11th append is dropped without a message.
                if (Global.currentSequence.ElementList.Count >= 10 && !Global.CheckPro())
                    return;

                // The new number is one above the highest existing number, not the count: numbers
                // 1, 2, 5 give 6, and an empty list gives 1.
                int newNumber = Global.currentSequence.ElementList.Count > 0 ? Global.currentSequence.ElementList.Max(e => e.Number) : 0;
                se.Number = newNumber + 1;
                Global.currentSequence.ElementList.Add(se);
                Global.currentSequence.Entries = 0;

                UpdateElementsGrid(Global.currentSequence);
                // Selecting -1 after the rebind leaves no row selected, so the editor stays in
                // new-element mode and Append remains possible.
                DataGridSequenceElements.SelectedValue = -1;
                DataGridSequenceElements.ScrollIntoView(se);
            }
        }

        private void UpdateElementsGrid(Sequence sequence)
        {
            if (sequence == null)
                return;
            MyDbg.WriteLine("UpdateElementsGrid()");

            if (Global.currentSequence == null)
                return;

            DataGridSequenceElements.SetItemsSource(sequence.ElementList);
        }



        private void DataGridSequenceElements_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MyDbg.WriteLine("DataGridSequenceElements_SelectedCellsChanged()");
            // The handler detaches itself because switching ElementTypeTabs below runs
            // ElementTab_SelectionChanged, which sets this grid's SelectedIndex to -1. Re-entering
            // here would reset the editor while a row is being loaded. The handler is attached
            // again at the end.
            DataGridSequenceElements.SelectedCellsChanged -= DataGridSequenceElements_SelectedCellsChanged;
            CurrentVisibleElement = null;
            DataGrid dataGrid = (DataGrid)sender;

            // No added cells means the selection was cleared, so the editor switches to a new
            // default element of the current tab.
            if (e.AddedCells.Count == 0)
            {
                SequenceElementButtonsEnabled = false;
                SetEditElementTitle(Global.GetLoc("Sequences_Note_NewElement"));
                CurrentVisibleElement = CreateNewSequenceElementFromTab(true, true);
                UpdateAppendSendButtons();
            }
            else
            {
                MyDbg.WriteLine("6");
                SequenceElementButtonsEnabled = true;
                SetEditElementTitle(Global.GetLoc("Sequences_Note_EditElement"));
                var el = (SequenceElement)dataGrid.SelectedItem;
                MyDbg.WriteLine($"Type: {el.ElementType}");
                // The index is saved before the tab switch clears the grid selection and is
                // restored after it. CurrentVisibleElement is set last, so the element made by the
                // tab handler is replaced by the row's element.
                int idx = dataGrid.SelectedIndex;
                switch (el.ElementType)
                {
                    case SequenceElementType.Tightening:
                        ElementTypeTabs.SelectedIndex = 0;
                        break;
                    case SequenceElementType.Action:
                        ElementTypeTabs.SelectedIndex = 1;
                        break;
                    case SequenceElementType.Text:
                        ElementTypeTabs.SelectedIndex = 2;
                        break;
                    case SequenceElementType.Wait:
                        ElementTypeTabs.SelectedIndex = 3;
                        break;
                    case SequenceElementType.Condition:
                        ElementTypeTabs.SelectedIndex = 4;
                        break;
                    case SequenceElementType.Dialog:
                        ElementTypeTabs.SelectedIndex = 5;
                        break;
                }
                el.UpdateGuiFromClass();
                UpdateAppendSendButtons();

                ElementToolsCombo.SelectedValue = el.ToolId;
                dataGrid.SelectedIndex = idx;
                CurrentVisibleElement = el;
            }
            DataGridSequenceElements.SelectedCellsChanged += DataGridSequenceElements_SelectedCellsChanged;
            EnableAssistEditing();
            // GetSelectedTightening yields the tightening of a selected tightening or dialog
            // element, or null, for the image assistant.
            assistControl?.AssistantUserControl?.TighteningSelectionChangedForImageAssistant(GetSelectedTightening(), true);
        }

        private SequenceElement GetSelectedSequenceElement()
        {
            MyDbg.WriteLine("GetSelectedSequenceElement()");
            // Returns null while the constructor is still running.
            if (initActive)
                return null;
            return DataGridSequenceElements.SelectedItem as SequenceElement;
        }

    }
}
