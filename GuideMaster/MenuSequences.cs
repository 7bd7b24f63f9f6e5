/*
 * Manages the list of sequences: creating, copying, deleting and renaming them, editing the batch
 * size, and reacting to the sequence grid's selection. Selecting a row stores it in
 * Global.currentSequence, loads its name and batch size into the editor fields, and refreshes the
 * element grid, header and buttons. Clearing the selection disables those fields and unbinds the
 * element grid. New and copied sequences go into Global.sequenceRepository.observableSequenceList,
 * which the grid shows. GetSequenceElementListType and UserCanSelectRow classify a sequence by the
 * tool ids of its elements.
 */
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GuideMaster
{
    public partial class MenuSequences
    {
        /// <summary>
        /// fill DataGrid with items
        /// </summary>
        private void InitSequenceDataGrid()
        {
            MyDbg.WriteLine($"InitSequenceCombo()");
            MyDbg.WriteLine($"  elements: '{Global.sequenceRepository.observableSequenceList.Count}'");

            UpdateSequenceDataGrid();
            // The selection starts empty so the page opens with no sequence loaded. Column order
            // and sort state are kept under the given setting keys.
            DataGridSequences.SelectedIndex = -1;
            DataGridSequences.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.CopyDelete_NegLogic);
            DataGridSequences.AddOrderInfo("SequenceColumnOrder");
            DataGridSequences.AddSortInfo("SortInfoSequences");
            UpdateEnableStatus();
        }

        public void UpdateSequenceDataGrid(bool keepSelectedIndex = false)
        {
            // Rebinding the items source resets the selection, so the old index is read first and
            // put back only when asked.
            int selected = DataGridSequences.SelectedIndex;

            DataGridSequences.SetItemsSource(Global.sequenceRepository.observableSequenceList);
            if (keepSelectedIndex)
                DataGridSequences.SelectedIndex = selected;
        }

        private void NewSequence_Click(object sender, RoutedEventArgs e)
        {
            var x = Global.sequenceRepository.observableSequenceList;
            // Unless Global.CheckPro() returns true, at most 5 sequences can exist.
            if (x.Count >= 5 && !Global.CheckPro())
                return;

            MyDbg.WriteLine("NewSequence_Click()");

            // GetFreeId supplies the id, and the localized placeholder supplies the name.
            Sequence sequence = new Sequence(Global.GetLoc("Misc_Unnamed"), Global.sequenceRepository.GetFreeId());
            x.Add(sequence);
            DataGridSequences.SelectedItem = sequence;
            DataGridSequences.ScrollIntoView(sequence);
            // added 20200907
            UpdateEnableStatus();
            // The name box gets focus with its whole text selected, so typing replaces the
            // placeholder name at once.
            SequenceName.Focus();
            SequenceName.SelectionStart = 0;
            SequenceName.SelectionLength = SequenceName.Text.Length;

        }

        private void CopySequence_Click(object sender, RoutedEventArgs e)
        {
            var x = Global.sequenceRepository.observableSequenceList;
            if (x.Count >= 5 && !Global.CheckPro())
                return;

            MyDbg.WriteLine("CopySequence_Click()");

            Sequence sequence = GetSelectedSequence();
            if (sequence == null)
                return;
            // The copy is refused with an error message as soon as any tightening element carries
            // an image assist entry.
            foreach (var el in sequence.ElementList)
            {
                if (el is SE_Tightening)
                {
                    if ((el as SE_Tightening).Tightening?.ImageAssist != null)
                    {
                        MsgBox.ShowError(Global.GetLoc("Sequences_CopyWarningImgAss"));
                        return;
                    }
                }
            }

            Sequence newSeq = new Sequence(sequence, Global.GetLoc("Misc_Unnamed"), Global.sequenceRepository.GetFreeId());
            // GetNumbered receives every existing sequence name and the pattern " «%1»" to derive
            // the copy's name.
            newSeq.Name = newSeq.Name.GetNumbered(x, t => t.Name, " «%1»");
            x.Add(newSeq);
            DataGridSequences.SelectedItem = newSeq;
            DataGridSequences.ScrollIntoView(DataGridSequences.SelectedItem);
            // added 20200907
            UpdateEnableStatus();
        }

        private void DeleteSequence_Click(object sender, RoutedEventArgs e)
        {
            MyDbg.WriteLine("DeleteSequence_Click()");

            // The user confirms before anything is looked up or removed.
            if (!Global.SureToRemoveSingleEntry())
                return;

            Sequence seq = GetSelectedSequence();
            if (seq == null)
                return;

            // Assist images of the sequence's elements are deleted before the sequence leaves the
            // list, while its elements can still be reached.
            seq.ElementList.ForEach(b => DeleteAssistImageFromSequenceElement(b));

            Global.sequenceRepository.observableSequenceList.Remove(seq);
            DataGridSequences.SelectedIndex = -1;
            UpdateEnableStatus();
        }

        private void UpdateEnableStatus()
        {
            MyDbg.WriteLine($"UpdateEnableStatus() {Global.sequenceRepository.observableSequenceList.Count}");
            // Copy and Delete act on the selected sequence, so both are enabled only while one is
            // selected.
            if (GetSelectedSequence() == null)
            {
                CopySequenceButton.IsEnabled = false;
                DeleteSequenceButton.IsEnabled = false;
            }
            else
            {
                CopySequenceButton.IsEnabled = true;
                DeleteSequenceButton.IsEnabled = true;
            }
        }

        private void SequenceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            Sequence sequence = GetSelectedSequence();
            if (sequence == null)
                return;
            // The name is written to the sequence on every keystroke, and the header shows the
            // change at once.
            sequence.Name = tb.Text;
            UpdateSequenceElementsHeader(sequence);
        }

        private Sequence GetSelectedSequence()
        {
            return DataGridSequences.SelectedItem as Sequence;
        }

        internal void DataGridSequences_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MyDbg.WriteLine("Sequence_SelectionChanged");
            // The constructor also calls this with null arguments, which works because sender and
            // e are not used.
            Sequence sequence = (Sequence)DataGridSequences.SelectedItem;
            Brush brushGray = (Brush)new BrushConverter().ConvertFrom("Gray");
            Brush brushBlack = (Brush)new BrushConverter().ConvertFrom("Black");

            if (sequence != null)
            {
                MyDbg.WriteLine($"  {sequence.Name}");
                SequenceName.Text = sequence.Name;
                SequenceName.IsEnabled = true;
                SequenceNamePre.Foreground = brushBlack;

                BatchSize_TextBox.SetTextSave(sequence.BatchSizeString, BatchSize_TextChanged);
                BatchSize_TextBox.IsEnabled = true;
                BatchSizeTextBlock.IsEnabled = true;

                // Global.currentSequence must be set before UpdateElementsGrid below, because that
                // method does nothing while it is null.
                Global.currentSequence = sequence;
                // Clearing the element row puts the editor into new-element mode for the newly
                // chosen sequence.
                DataGridSequenceElements.SelectedIndex = -1;
                SetEditElementTitle(Global.GetLoc("Sequences_Note_NewElement"));
            }
            else
            {
                SequenceName.Text = "";
                SequenceName.IsEnabled = false;
                SequenceNamePre.Foreground = brushGray;

                BatchSize_TextBox.SetTextSave("", BatchSize_TextChanged);
                BatchSize_TextBox.IsEnabled = false;
                BatchSizeTextBlock.IsEnabled = false;

                Global.currentSequence = null;
                // With no sequence, the element grid is unbound, which also makes
                // ElementsListNotEmpty false.
                DataGridSequenceElements.SetItemsSource(null);
                SetEditElementTitle("");
            }

            UpdateSequenceElementsHeader(sequence);
            UpdateIndent();
            UpdateElementsGrid(Global.currentSequence);
            UpdateEnableStatus();
            UpdateAppendSendButtons();
            UpdateRemoveAllElementsButton();
            Tightenings.DataGridPsets.SelectedIndex = -1;

        }

        public SequenceElementListType GetSequenceElementListType(Sequence sequence)
        {
            // Tool ids below 1000 count as controller tools, and ids of 1000 or more count as
            // standard tools. A controller element wins: ids 5 and 1200 give Controller, 1200
            // alone gives Standard, and an empty list gives Unspecific.
            SequenceElement ctrElement = sequence.ElementList.FirstOrDefault(e => e.ToolId < 1000);
            SequenceElement stdElement = sequence.ElementList.FirstOrDefault(e => e.ToolId >= 1000);
            if (ctrElement != null)
                return SequenceElementListType.Controller;
            if (stdElement != null)
                return SequenceElementListType.Standard;
            return SequenceElementListType.Unspecific;
        }

        public bool UserCanSelectRow(Sequence sequence)
        {
            SequenceElementListType type = GetSequenceElementListType(sequence);
            // With a controller selected, only Standard lists are blocked; otherwise only
            // Controller lists are. Unspecific lists are always selectable.
            return Global.IsAnyControllerSelected() ? type != SequenceElementListType.Standard : type != SequenceElementListType.Controller;
        }

        private void UpdateSequenceElementsHeader(Sequence seq)
        {
            string text = Global.GetLoc("Sequences_Title_Elements");

            if (seq != null)
            {
                // For id 3, name Box and a batch size string of 5, this appends " 3: 'Box' 5×". A
                // batch size of 0 leaves the count out.
                text += $" {seq.Id}: '{seq.Name}'";
                if (seq.BatchSize != 0)
                    text += $" {seq.BatchSizeString}×";
            }
            SequenceElementsHeader.Text = text;
        }

        private void BatchSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Without the pro license, the box is emptied with this handler detached, so clearing
            // the text does not run the handler again.
            if (!Global.CheckPro())
            {
                tb.TextChanged -= BatchSize_TextChanged;
                tb.Text = "";
                tb.TextChanged += BatchSize_TextChanged;
                return;
            }
            Sequence seq = GetSelectedSequence();
            if (seq == null)
                return;
            // "∞" stands for an unlimited batch and is stored as -1.
            if (tb.Text == "∞")
                seq.BatchSize = -1;
            else
            {
                seq.BatchSize = Parser.ParseInt(tb.Text);
                // Any negative number typed is turned into -1 and shown as "∞", so typing -3
                // stores -1. Writing "∞" runs this handler again, and that run takes the first
                // branch.
                if (seq.BatchSize < 0)
                {
                    seq.BatchSize = -1;
                    tb.Text = "∞";
                }
            }
            UpdateSequenceElementsHeader(seq);
        }
    }
}
