/*
 * Treats a set of radio buttons as one selector, indexed by the order in which they were
 * registered. SetElements appends buttons and subscribes to their Checked event. Checking a button
 * sets SelectedIndex, and setting SelectedIndex checks the matching button. SelectionChanged
 * receives the old and new index and is raised before the stored index changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SolteLor.Helper
{
    public class RadioHelper
    {
        public event EventHandler<RadioChangedEventArgs> SelectionChanged;
        // -1 until a button is checked, so setting index 0 at start checks the first button
        int _selectedIndex = -1;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (value != _selectedIndex)
                {
                    // Example, set SelectedIndex = 2 in code: IsChecked raises Checked, so
                    // Rb_Checked re-enters this setter, raises the event and stores 2. Back here
                    // _selectedIndex already equals 2, so the return stops a second event. If the
                    // button was already checked, no Checked fires and this call raises the event
                    // itself. An out-of-range value such as -1 checks nothing but is still
                    // reported and stored.
                    if (value >= 0 && value < radioButtonList.Count)
                    {
                        radioButtonList[value].IsChecked = true;
                        if (_selectedIndex == value) return;
                    }
                    if (SelectionChanged != null)
                    {
                        RadioChangedEventArgs ev = new RadioChangedEventArgs(_selectedIndex, value);
                        SelectionChanged(this, ev);
                    }
                    _selectedIndex = value;
                }
            }
        }


        /// <summary>
        /// Position in this list is the index; if a button is added twice, IndexOf finds its first
        /// position.
        /// </summary>
        List<RadioButton> radioButtonList;

        public RadioHelper()
        {
            radioButtonList = new List<RadioButton>();
        }

        public void SetElements(params RadioButton[] radioButtons)
        {
            foreach (RadioButton rb in radioButtons)
            {
                radioButtonList.Add(rb);
                rb.Checked += Rb_Checked;
            }
        }

        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            SelectedIndex = radioButtonList.IndexOf(radioButton);
        }
    }
}
