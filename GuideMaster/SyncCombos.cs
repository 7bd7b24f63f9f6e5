/*
 * Keeps two combo boxes on the same selected index and reports each change once to a callback. The
 * constructor sets both to the start index before subscribing, so the callback does not fire for
 * it. Each handler unsubscribes the other box's handler while mirroring the index, so the mirrored
 * change raises no second event and the callback runs once per user change.
 */
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
    #region CLASS SyncCombos - syncronize two comboboxes

    public class SyncCombos
    {
        public delegate void SelectionChangedDelegate(int index);
        ComboBox comboBox1;
        ComboBox comboBox2;
        SelectionChangedDelegate selectionChanged;
        public SyncCombos(ComboBox combo1, ComboBox combo2, SelectionChangedDelegate changed, int index)
        {
            comboBox1 = combo1;
            comboBox2 = combo2;
            selectionChanged = changed;
            combo1.SelectedIndex = index;
            combo2.SelectedIndex = index;
            combo1.SelectionChanged += SelectionChanged1;
            combo2.SelectionChanged += SelectionChanged2;
        }

        private void SelectionChanged1(object sender, SelectionChangedEventArgs e)
        {
            MyDebug.MyDbg.WriteLine("SelectionChanged 1");
            int index = ((ComboBox)sender).SelectedIndex;
            comboBox2.SelectionChanged -= SelectionChanged2;
            comboBox2.SelectedIndex = index;
            comboBox2.SelectionChanged += SelectionChanged2;
            selectionChanged(index);
        }

        private void SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            MyDebug.MyDbg.WriteLine("SelectionChanged 2");
            int index = ((ComboBox)sender).SelectedIndex;
            comboBox1.SelectionChanged -= SelectionChanged1;
            comboBox1.SelectedIndex = index;
            comboBox1.SelectionChanged += SelectionChanged1;
            selectionChanged(index);
        }


    }

    #endregion
}
