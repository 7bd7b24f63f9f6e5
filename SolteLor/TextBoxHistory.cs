using AlredorBasics;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteLor
{
    /// <summary>
    /// Keeps a text box's recent entries as menu items of its context menu and mirrors them to a
    /// file, one entry per line; the last menu item is always an empty placeholder that entries are
    /// inserted before.
    /// </summary>
    public class TextBoxHistory
    {
        public const string HistoryFolderName = "Histories";

        private class ExtTag
        {
            internal TextBox textBox;
            internal MenuItem menuItem;

            public ExtTag(TextBox tb, MenuItem item)
            {
                textBox = tb;
                menuItem = item;
            }
        }

        private static string _dataFolderPath;
        private static string _historyFolderPath;

        public static string DataFolderPath
        {
            get => _dataFolderPath;
            set
            {
                _dataFolderPath = value;
                // Setting the data folder also creates the history subfolder, so it must be set
                // before any history is constructed or files land in the working directory.
                HistoryFolderPath = Path.Combine(value, HistoryFolderName);
            }
        }

        public static string HistoryFolderPath
        {
            get => _historyFolderPath;
            set
            {
                Basics.CreateDir(value);
                _historyFolderPath = value;
            }
        }

        public int MaxEntries { get; set; } = 10;
        public bool ShowLatestEntryAfterLoad { get; private set; } = true;

        private TextBox textBox = null;
        private object originalToolTip = null;
        private string filePathName;

        /// <summary>
        /// Without a file name, Save and Load do nothing.
        /// </summary>
        public TextBoxHistory() { } // needed for window.resources

        public TextBoxHistory(string fileName)
        {
            filePathName = fileName;
            if (!string.IsNullOrEmpty(HistoryFolderPath))
            {   // HistoryFolderPath leer, wenn im ctor noch kein DataFolderPath gesetzt wurde
                filePathName = Path.Combine(HistoryFolderPath, fileName);
            }
        }

        public TextBoxHistory(TextBox tb, string fileName) : this(fileName)
        {
            SetTextBox(tb);
        }

        public TextBoxHistory(TextBox tb, string fileName, bool showLatest) : this(fileName)
        {
            ShowLatestEntryAfterLoad = showLatest;
            SetTextBox(tb);
        }

        public static TextBoxHistory Add(TextBox tb, string folderName)  // factory
        {
            return new TextBoxHistory(tb, folderName);
        }

        public void SetTextBox(TextBox tb)
        {
            textBox = tb;
            originalToolTip = tb.ToolTip;
            AddIcon(tb);
            AddHistory(tb);
            // Reserves at least 16 pixels on the right so typed text does not run under the icon.
            FixPadding(tb);
            tb.PreviewMouseLeftButtonDown += Tb_PreviewMouseLeftButtonDown;
            tb.MouseMove += Tb_MouseMove;
            Load(filePathName);
        }

        private void FixPadding(TextBox tb)
        {
            double minRight = 16;
            tb.Padding = new Thickness(tb.Padding.Left, tb.Padding.Top, Math.Max(tb.Padding.Right, minRight), tb.Padding.Bottom);
        }

        private void Tb_MouseMove(object sender, MouseEventArgs e)
        {
            TextBox tb = sender as TextBox;
            var p = e.GetPosition(tb);

            if (IsOverIcon(tb, p))
            {
                tb.Cursor = Cursors.Arrow;
                tb.ToolTip = Misc.GetLoc("TextBoxHistory_OpenHistory_TT");
            }
            else
            {
                tb.Cursor = Cursors.IBeam;
                tb.ToolTip = originalToolTip;
            }
        }

        private void Tb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            var p = e.GetPosition(tb);

            if (IsOverIcon(tb, p))
            {
                tb.ContextMenu.Open(tb);
            }
        }

        private bool IsOverIcon(TextBox tb, Point p)
        {
            // Hit area for the icon drawn top-right by AddIcon; it must match the brush alignment
            // there.
            return p.X > tb.ActualWidth - 10 - 8 && p.X < tb.ActualWidth - 4 && p.Y > 2 && p.Y < 16;
        }

        public void AddIcon(TextBox tb)
        {
            ImageBrush brush = Misc.GetImageBrush("HistoryIcon");
            if (brush != null)
            {
                brush.Stretch = Stretch.None;
                brush.AlignmentX = AlignmentX.Right;
                brush.AlignmentY = AlignmentY.Top;
                brush.Opacity = 0.5;
                tb.Background = brush;
            }
        }

        public void AddHistory(TextBox tb)
        {
            var item = new MenuItem();
            item.Header = "";
            item.Click += Item_Click;

            var cm = new ContextMenu();
            cm.Tag = new ExtTag(tb, item);
            cm.Items.Add(item);
            // The text box still has its previous context menu here, so nothing is saved before
            // the new menu is attached and the history is loaded.

            cm.PreviewKeyDown += Cm_PreviewKeyDown;
            tb.ContextMenu = cm;
            tb.PreviewKeyDown += Tb_PreviewKeyDown;
        }

        private void Cm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MyDebug.MyDbg.WriteLine($"Cm_PreviewKeyDown {e.Key}");
            ContextMenu c = sender as ContextMenu;
            MenuItem m = e.OriginalSource as MenuItem;
            // The empty placeholder item cannot be deleted, which keeps the Count - 1 insert
            // position valid.
            if (e.Key == Key.Delete && c != null && m != null && m.Header as string != "")
            {
                c.Items.Remove(m);
                Save();
                e.Handled = true;
            }
        }

        public void AddEntry()
        {
            if (textBox == null)
            {
                return;
            }
            AddEntry(textBox);
        }

        public void AddEntry(TextBox tb)
        {
            if (tb != null)
            {
                AddTextBoxContentToHistory(tb, tb.Text);
            }
        }

        public void AddEntry(TextBox tb, string sn)
        {
            if (tb != null)
            {
                AddTextBoxContentToHistory(tb, sn);
            }
        }

        public void AddEntry(string sn)
        {
            if (textBox != null)
            {
                AddTextBoxContentToHistory(textBox, sn);
            }
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(filePathName))
            {
                return;
            }

            Save(filePathName);
        }

        private void Save(string fileName)
        {
            if (textBox == null || textBox.ContextMenu == null)
            {
                return;
            }
            ContextMenu cm = textBox.ContextMenu;
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    foreach (MenuItem m in cm.Items)
                    {
                        sw.WriteLine(m.Header);
                    }
                }
            }
            catch (Exception) { }
        }

        private void Load()
        {
            if (string.IsNullOrEmpty(filePathName))
            {
                return;
            }

            Load(filePathName);
        }

        private void Load(string fileName)
        {
            try
            {
                string[] lines = File.ReadAllLines(fileName);
                foreach (string l in lines)
                {
                    // Each line goes through AddTextBoxContentToHistory, so empty lines are
                    // skipped, duplicates collapse and the MaxEntries limit applies, with the file
                    // rewritten after each line.
                    AddEntry(l);
                }
            }
            catch (Exception) { }

            if (ShowLatestEntryAfterLoad && textBox != null)
            {
                ContextMenu cm = textBox.ContextMenu;
                // Count - 2 is the newest real entry, since the last item is the placeholder; with
                // only the placeholder it is -1 and nothing is shown.
                int last = cm.Items.Count - 2;
                if (last >= 0)
                {
                    textBox.Text = (cm.Items[last] as MenuItem).Header as string;
                }
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ContextMenu cm = item.Parent as ContextMenu;
            ExtTag extTag = cm.Tag as ExtTag;

            // The empty placeholder only clears the box; moving it would leave it before the
            // newest entry, and later entries would be inserted in the wrong place.
            if (cm.Items.Count >= 2 && item.Header as string != "")
            {
                cm.Items.Remove(item);
                // Moves the clicked entry to the newest position, just before the placeholder.
                cm.Items.Insert(cm.Items.Count - 1, item);
                Save();
            }
            TextBox tb = extTag.textBox;
            tb.Text = item.Header as string;
            tb.SelectionStart = tb.Text.Length;
            tb.SelectionLength = 0;
            tb.Focus();
        }

        private void Tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            ContextMenu cm = tb.ContextMenu;
            ExtTag extTag = (ExtTag)cm.Tag;
            MenuItem item;
            // Up, Down and Enter are only taken over in boxes whose MinLines differs from
            // MaxLines.
            bool isSingleLine = tb.MinLines == tb.MaxLines;

            int index = cm.Items.IndexOf(extTag.menuItem);
            if (e.Key == Key.Enter && !isSingleLine)
            {
                AddTextBoxContentToHistory(tb, tb.Text);
                return;
            }
            else if (e.Key == Key.Up && !isSingleLine)
            {
                index--;
                e.Handled = true;
            }
            else if (e.Key == Key.Down && !isSingleLine)
            {
                index++;
                e.Handled = true;
            }
            else
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                for (int i = cm.Items.Count - 1; i >= 0; i--)
                {
                    item = (MenuItem)cm.Items[i];
                    if (item.Header as string == tb.Text)
                    {
                        item.Focus();
                        break;
                    }
                }
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                cm.PlacementTarget = tb;
                cm.HorizontalOffset = 10;
                cm.VerticalOffset = 10;
                cm.IsOpen = true;
                // Ctrl with Up or Down opens the menu instead of stepping through entries.
                cm.Items.MoveCurrentToPosition(Math.Min(2, cm.Items.Count));
                e.Handled = true;
                return;
            }

            // Stepping stops at the oldest entry and at the placeholder, which shows as empty
            // text.
            index = Math.Clamp(index, 0, cm.Items.Count - 1);
            item = (MenuItem)cm.Items.GetItemAt(index);
            extTag.menuItem = item;
            tb.Text = item.Header as string;
            tb.SelectionStart = tb.Text.Length;
            tb.SelectionLength = 0;
        }

        private void AddTextBoxContentToHistory(TextBox tb, string text)
        {
            ContextMenu cm = tb.ContextMenu;
            ExtTag extTag = (ExtTag)cm.Tag;

            if (text == "")
            {
                return;
            }

            // An existing equal entry is removed first so the text appears once, as the newest.
            MenuItem existingItem = cm.Items.Cast<MenuItem>().FirstOrDefault(i => (string)i.Header == text);
            if (existingItem != null)
            {
                cm.Items.Remove(existingItem);
                Save();
            }

            MenuItem item = new MenuItem();
            item.Header = text;
            item.Click += Item_Click;
            cm.Items.Insert(cm.Items.Count - 1, item);
            extTag.menuItem = item;
            // MaxEntries real entries plus the placeholder; the oldest entry at index 0 is
            // dropped, e.g. with 10 the eleventh entry evicts the first.
            if (cm.Items.Count > MaxEntries + 1)
            {
                cm.Items.RemoveAt(0);
            }
            Save();
        }
    }
}
