using SolteLor;

namespace GuideMaster
{
    public partial class MenuSequences
    {
        /// <summary>
        /// Wird vom DataGridRowMover nach jedem Verschieben, Ausschneiden, Einfügen und Löschen eines
        /// Elements aufgerufen: Nummern neu vergeben und die Anzeige nachziehen wie RemoveElement_Click.
        /// Das Bild des Bildassistenten wird nur beim Löschen entfernt, ein ausgeschnittenes Element kann
        /// wieder eingefügt werden.
        /// </summary>
        private void RowMoverAction(DataGridRowMover<SequenceElement>.ToDo todo, SequenceElement element)
        {
            if (Global.currentSequence == null)
                return;

            // Ab dem elften Element ist die Pro-Lizenz nötig, auch beim Einfügen
            if (todo == DataGridRowMover<SequenceElement>.ToDo.Paste
                && Global.currentSequence.ElementList.Count > 10 && !Global.CheckPro())
            {
                Global.currentSequence.ElementList.Remove(element);
            }

            if (todo == DataGridRowMover<SequenceElement>.ToDo.Delete)
            {
                DeleteAssistImageFromSequenceElement(element);
            }

            Global.currentSequence.Entries = 0;
            RenumberElements();
            // Number meldet keine Änderung, erst mit neu gesetzter Quelle zeigen die Zeilen die neuen Nummern
            UpdateElementsGrid(Global.currentSequence);
            UpdateIndent();
            UpdateSequenceDataGrid(true);
            UpdateRemoveAllElementsButton();
        }
    }
}
