using SolteLor.Helper;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SolteLor
{
    // https://www.codeproject.com/Tips/332429/Moving-rows-up-and-down-in-a-Wpf-DataGrid
    // https://stackoverflow.com/questions/3162470/how-to-move-rows-up-and-down-in-a-datagrid-in-wpf
    public class DataGridRowMover<T>
    {
        public DataGrid grid;
        public ObservableCollection<T> collection;
        /// <summary>
        /// Receives the item on copy and cut; on cut, a false result leaves the item in place.
        /// </summary>
        public Func<T, bool> setClipboardData;
        /// <summary>
        /// Returns the item to paste; a null result pastes nothing.
        /// </summary>
        public Func<T> getClipboardData;
        public Action<ToDo, T> action;

        // called after every row movement


        public enum ToDo
        {
            /// <summary>
            /// MoveRow returns false for Nothing without touching the grid or collection.
            /// </summary>
            Nothing,
            MoveToTop,
            MoveToBottom,
            MoveUp,
            MoveDown,
            Cut,
            Copy,
            Paste,
            SelectUp,  
            SelectDown,
            Delete
        }


        public DataGridRowMover(DataGrid grid, ObservableCollection<T> collection, Action<ToDo, T> action, Func<T, bool> setClipboardData = null, Func<T> getClipboardData = null)
        {
            this.grid = grid;
            this.collection = collection;
            this.action = action;
            this.setClipboardData = setClipboardData;
            this.getClipboardData = getClipboardData;
        }


        /// <summary>
        /// A LookButton is mapped by its Look, and any other button by its string caption; unknown
        /// buttons return true and a null button returns false.
        /// </summary>
        public bool MoveRow(Button button)
        {  
            if (button == null)
                return false;
            if (button is LookButton lookButton)
            {
                return lookButton.Look switch
                {
                    LookButton.ButtonLook.Copy => MoveRow(ToDo.Copy),
                    LookButton.ButtonLook.Cut => MoveRow(ToDo.Cut),
                    LookButton.ButtonLook.Paste => MoveRow(ToDo.Paste),
                    LookButton.ButtonLook.ToTop => MoveRow(ToDo.MoveToTop),
                    LookButton.ButtonLook.Up => MoveRow(ToDo.MoveUp),
                    LookButton.ButtonLook.Down => MoveRow(ToDo.MoveDown),
                    LookButton.ButtonLook.ToBottom => MoveRow(ToDo.MoveToBottom),
                    _ => true
                };
            }

            if (button.Content is string s)
            {
                return s switch
                {
                    "^C" => MoveRow(ToDo.Copy),
                    "^X" => MoveRow(ToDo.Cut),
                    "^V" => MoveRow(ToDo.Paste),
                    "+" => MoveRow(ToDo.MoveToTop),
                    "#" => MoveRow(ToDo.MoveUp),
                    "$" => MoveRow(ToDo.MoveDown),
                    "," => MoveRow(ToDo.MoveToBottom),
                    _ => true
                };
            }
            return true;
        }


        /// <summary>
        /// Plain Up, Down and Delete act only without Ctrl and Shift. The checks run in order, so
        /// Ctrl+Shift+Up moves to the top while Ctrl+Shift+Down moves one row down, and Ctrl with
        /// Shift still copies, cuts or pastes. Any other key returns false.
        /// </summary>
        public bool MoveRow(Key key, ModifierKeys modifier)
        {
            MyDebug.MyDbg.WriteLine($"------------------------------ {Keyboard.Modifiers} {key}");

            if (key == Key.Up && !modifier.HasFlag(ModifierKeys.Control) && !modifier.HasFlag(ModifierKeys.Shift))
                return MoveRow(ToDo.SelectUp);
            if (key == Key.Down && !modifier.HasFlag(ModifierKeys.Control) && !modifier.HasFlag(ModifierKeys.Shift))
                return MoveRow(ToDo.SelectDown);
            if (key == Key.Delete && !modifier.HasFlag(ModifierKeys.Control) && !modifier.HasFlag(ModifierKeys.Shift))
                return MoveRow(ToDo.Delete);

            if (key == Key.C && modifier.HasFlag(ModifierKeys.Control))
                return MoveRow(ToDo.Copy);
            if (key == Key.X && modifier.HasFlag(ModifierKeys.Control))
                return MoveRow(ToDo.Cut);
            if (key == Key.V && modifier.HasFlag(ModifierKeys.Control))
                return MoveRow(ToDo.Paste);

            if (key == Key.Up && modifier.HasFlag(ModifierKeys.Shift))
                return MoveRow(ToDo.MoveToTop);
            if (key == Key.Down && modifier.HasFlag(ModifierKeys.Control))
                return MoveRow(ToDo.MoveDown);

            if (key == Key.Up && modifier.HasFlag(ModifierKeys.Control))
                return MoveRow(ToDo.MoveUp);
            if (key == Key.Down && modifier.HasFlag(ModifierKeys.Shift))
                return MoveRow(ToDo.MoveToBottom);

            return false;
        }
        

        public bool MoveRow(ToDo todo)
        {
            if (todo == ToDo.Nothing)
                return false;

            if (collection == null)
                return false;

            int index;
            // The selection is read once; Paste is the only action that works without one.
            T item = (T)grid.SelectedItem;

            if (todo == ToDo.Paste)
            {
                if (getClipboardData == null)
                    return true;

                T pasteItem = getClipboardData();
                if (pasteItem == null)
                    return true;

                // The pasted item goes in at the selected item's index, pushing that item one row
                // down; with no selection it is appended.
                if (item != null)
                {
                    index = collection.IndexOf(item);
                    collection.Insert(index, pasteItem);
                }
                else
                {
                    collection.Add(pasteItem);
                    index = collection.Count - 1;
                }

                action?.Invoke(todo, pasteItem);

                DataGridHelper.SetItemsSource(grid, collection);

                grid.SelectedIndex = index;
                grid.ScrollIntoView(pasteItem);
                grid.Focus();

                return true;
            }

            if (item == null)
                return false;
            index = collection.IndexOf(item);
            switch (todo)
            {
                case ToDo.SelectUp:
                    if (!grid.IsFocused)
                        return false;
                    // Clamped to the first row; e.g. moving up from row 0 keeps row 0 selected.
                    index--;
                    if (index < 0)
                        index = 0;
                    grid.SelectedIndex = index;
                    grid.ScrollIntoView(item);
                    grid.Focus();
                    return true; 

                case ToDo.SelectDown:
                    if (!grid.IsFocused)
                        return false;
                    index++;
                    if (index >= collection.Count)
                        index = collection.Count - 1;
                    grid.SelectedIndex = index;
                    grid.ScrollIntoView(item);
                    grid.Focus();
                    return true;

                case ToDo.Copy:
                    if (setClipboardData == null)
                        return true;

                    // Copy does not use the delegate's bool result.
                    setClipboardData(item);
                    return true;

                case ToDo.Cut:
                    if (setClipboardData == null)
                        return true;

                    if (!setClipboardData(item))
                        return false;
                    // The item is removed only after the delegate accepted it.
                    collection.RemoveAt(index);

                    action?.Invoke(todo, item);

                    // gets focus somewhere strange
                    grid.SelectedIndex = index;
                    grid.Focus();
                    return true;


                case ToDo.Delete:
                    // Delete needs no clipboard delegate; the row below moves up into this index
                    // and becomes selected.
                    collection.RemoveAt(index);
                    action?.Invoke(todo, item);
                    grid.SelectedIndex = index;
                    grid.Focus();
                    return true;

                default:
                    // The target is computed against the original count; e.g. with 5 items,
                    // MoveToBottom gives 4, which after the Remove below is exactly the new end.
                    index = todo switch
                    {
                        ToDo.MoveToTop => 0,
                        ToDo.MoveUp => index - 1,
                        ToDo.MoveDown => index + 1,
                        ToDo.MoveToBottom => collection.Count - 1,
                        _ => 0
                    };
                    // Moving past either end, such as MoveUp on row 0, changes nothing but
                    // refocuses the grid.
                    if (index < 0 || index >= collection.Count)
                    {
                        grid.Focus();
                        return true;
                    }

                    // Remove, then Insert; e.g. with 5 items, MoveDown from index 1 removes the
                    // item, leaving 4, and inserts it at 2, making it the third row.
                    collection.Remove(item);
                    collection.Insert(index, item);

                    action?.Invoke(todo, item);


                    DataGridHelper.SetItemsSource(grid, collection);

                    // The selection is set after the ItemsSource refresh, so the moved item ends
                    // up selected.
                    grid.SelectedIndex = index;

                    item = collection[index];
                    grid.ScrollIntoView(item);

                    grid.Focus();

                    return true;
            }
        }
    }
}
