/*
 * Shows the stored tightening results in a filtered, sortable grid and lets the user export,
 * import, add and delete them. All records live in Global.gmResultRepository. Every change to the
 * data or to a filter control ends in UpdateFilter, which re-applies MyFilter to the grid view and
 * rewrites the header count. MyFilter combines four tests: status checkboxes, tool id or serial
 * number, the text for one chosen parameter, and the date range from the pickers. The initActive
 * flag keeps the date and range handlers silent until the constructor has finished and AllLoaded
 * has applied the first range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MsgBoxDialog;
using MyDebug;
using Security;
using BelriRia;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;
using TalriZo;
using RalreTro;

namespace GuideMaster
{
    /// <summary>
    /// Interaktionslogik für MenuDatabase.xaml
    /// </summary>
    public partial class MenuDatabase : UserControl
    {
        /// <summary>
        /// Members are listed in the same order as the combo entries, so All sits at index 0, which
        /// MyFilter checks by index.
        /// </summary>
        private enum TimeRangeMode
        {
            All = 0,
            FromTo = 1,
            Today = 2,
            Yesterday = 3,
            OneWeek = 4,
            TwoWeeks = 5,
            FourWeeks = 6
        }

        /// <summary>
        /// One combo entry: Mode is the combo's SelectedValuePath and Name its DisplayMemberPath,
        /// so SelectedValue reads and writes a TimeRangeMode directly.
        /// </summary>
        private class ComboTimeRange
        {
            public TimeRangeMode Mode { get; set; }
            public string Name { get; set; }
        }

        // ------------------------------------------------------------------------------

        private bool initActive = true;
        /// <summary>
        /// Set when pass/fail wording changes; the grid is only rebuilt on the next entry into this
        /// menu, not while another menu is showing.
        /// </summary>
        private bool synonymRefreshRequired = false;

        // ------------------------------------------------------------------------------

        public MenuDatabase()
        {
            // Registered before anything else, because UpdateDatabaseDataGrid and both
            // AddToDatabase overloads reach the grid through this global.
            Global.menuDatabase = this;
            InitializeComponent();

            // The filter reads the range pickers as soon as the grid gets its source, so they must
            // hold dates before.
            FillTimeRangeCombo();

            // Sorts by ResultId and runs the first filter pass, so the range pickers must already
            // hold dates.
            SetDatabaseGridSource(Global.gmResultRepository.GetList());
            DataGridHelper.AddOrderInfo(DataGridResults, "ResultsColumnOrder");
            DataGridHelper.AddVisibilityInfo(DataGridResults, "ResultsColumnVisibility");
            DataGridHelper.AddSortInfo(DataGridResults, "SortInfoDatabase");
            
            Global.executionParamRepository.CreateGuiDatabase();

            // The handler is both subscribed and handed to CallSynonymChangedHandler here and
            // again on every MenuEnter, so the checkbox labels track the current wording.
            Synonym.SynonymChanged += SynonymChanged;
            Synonym.CallSynonymChangedHandler(SynonymChanged);

            Global.buttonMenu[MenuNumbers.Database].EnterMenu += MenuEnter;

            // From here on the range combo and date pickers react to changes; TimeRangeCombo_Click
            // ignored the OneWeek selection made during construction.
            initActive = false;
        }

        /// <summary>
        /// Applies the combo's current range to the pickers and filters once, now that initActive
        /// is false.
        /// </summary>
        public void AllLoaded()
        {
            TimeRangeCombo_Click(TimeRange, null);
        }

        private void MenuEnter(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            // Deferred refresh requested by SynonymChanged; the flag is cleared so later entries
            // skip the rebuild until the wording changes again.
            if (synonymRefreshRequired)
            {
                UpdateDatabaseDataGrid();
                synonymRefreshRequired = false;
            }

            Synonym.CallSynonymChangedHandler(SynonymChanged);
        }

        private void SynonymChanged(object x, SynonymChangedEventArgs args)
        {
            CheckBoxPass.Content = Synonym.PassValue;
            CheckBoxFail.Content = Synonym.FailValue;

            // The grid is not rebuilt here; MenuEnter does that the next time this menu opens.
            synonymRefreshRequired = true;
        }

        // ------------------------------------------------------------------------------

        private void FillTimeRangeCombo()
        {
            // modes and names are parallel arrays; entry i of one pairs with entry i of the other,
            // so both must keep the same length and order.
            TimeRangeMode[] modes = {
                TimeRangeMode.All,
                TimeRangeMode.FromTo,
                TimeRangeMode.Today,
                TimeRangeMode.Yesterday,
                TimeRangeMode.OneWeek,
                TimeRangeMode.TwoWeeks,
                TimeRangeMode.FourWeeks,
            };

            string[] names = {
                Global.GetLoc("Database_Selection_Range_All"),
                Global.GetLoc("Database_Selection_Range_FromTo"),
                Global.GetLoc("Database_Selection_Range_Today"),
                Global.GetLoc("Database_Selection_Range_Yesterday"),
                Global.GetLoc("Database_Selection_Range_1Week"),
                Global.GetLoc("Database_Selection_Range_2Weeks"),
                Global.GetLoc("Database_Selection_Range_4Weeks"),
            };

            List<ComboTimeRange> list = new List<ComboTimeRange>();
            ComboTimeRange e;

            for (int i=0; i<modes.Length; i++)
            {
                e = new ComboTimeRange();
                e.Mode = modes[i];
                e.Name = names[i];
                list.Add(e);
            }

            // WPF refuses an ItemsSource while the Items collection still holds entries, so it is
            // emptied first.
            TimeRange.Items.Clear();
            TimeRange.ItemsSource = list;
            TimeRange.DisplayMemberPath = "Name";
            TimeRange.SelectedValuePath = "Mode";

            TimeRangeFrom.SelectedDate = DateTime.Parse("01.01.2021");
            TimeRangeTo.SelectedDate = DateTime.Now.Date;
            // Because initActive is still true, this selection does not yet rewrite the pickers;
            // AllLoaded applies it later.
            TimeRange.SelectedValue = TimeRangeMode.OneWeek;
        }


        public void UpdateDatabaseDataGrid()
        {
            if (Global.menuDatabase != null)
            {
                // Clearing the source first forces the grid to rebind even when the repository
                // hands back the same collection.
                Global.menuDatabase.DataGridResults.ItemsSource = null;
                Global.menuDatabase.DataGridResults.ItemsSource = Global.gmResultRepository.GetList();
                UpdateFilter();
            }
        }

        public void SetDatabaseGridSource(ObservableCollection<GmResult> results)
        {
            DataGridResults.ItemsSource = results;
            // Drops any selection so no row from the old source stays highlighted.
            DataGridResults.SelectedIndex = -1;

            SortDataGrid(DataGridResults, "ResultId", ListSortDirection.Ascending);

            UpdateFilter();
        }

        private void SortDataGrid(DataGrid grid, string columnName, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            grid.Items.SortDescriptions.Clear();
            grid.Items.SortDescriptions.Add(new SortDescription(columnName, sortDirection));
            // Refresh makes the view apply the new sort description at once.
            grid.Items.Refresh();
        }


        // -------------------- Export / Import --------------------

        private void ExportDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Export is only offered when CheckPro passes; otherwise the click does nothing more.
            if (!Global.CheckPro())
                return;

            String filePattern = GetImportExportFileName();
            String fileName = FileDialog.GetFileNameFromDialogSave("Save " + filePattern, FileDialog.StdSuffix.Xml,
                                                                   filePattern, null);
            // A null name means the save dialog was cancelled.
            if (fileName == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }

            Global.ShowBusyPointer();

            // The grid is untouched by an export, so no filter pass follows.
            Global.gmResultRepository.SaveAsXml(fileName);

            Global.ShowNormalPointer();
        }


        private void ImportDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Same CheckPro gate as export.
            if (!Global.CheckPro())
                return;

            String filePattern = GetImportExportFileName();
            String fileName = FileDialog.GetFileNameFromDialogLoad("Load " + filePattern, FileDialog.StdSuffix.Xml,
                                                                   filePattern, null);
            if (fileName == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }

            Global.ShowBusyPointer();

            Global.gmResultRepository.ImportFromXml(fileName);
            // Re-filtering updates the grid and the "selected out of total" header with the
            // imported records.
            UpdateFilter();

            Global.ShowNormalPointer();

        }


        private string GetImportExportFileName()
        {
            // Fixed name used both in the dialog title and as its file pattern.
            return "Database";
        }

        // -------------------

        private void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a TextBlock with a ContextMenu; a left click opens that menu as a
            // right click would.
            TextBlock c = (TextBlock) sender;
            c.ContextMenu.Open(c);
        }

        private void DataGridResults_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The column context menu is rebuilt on every right click, before the grid shows it.
            DataGridHelper.AddMyContextMenu(DataGridResults, DataGridHelper.DataGridContextMenuOptions.FixedColumns);
        }


        private void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.AddMyContextMenu(DataGridResults, DataGridHelper.DataGridContextMenuOptions.FixedColumns);
            // Builds the same column menu and opens it at the clicked control instead of at the
            // grid.
            DataGridResults.ContextMenu.Open(sender as FrameworkElement);
        }


        public void AddToDatabase(GmTightening tightening, GmTool tool, ResultStatus status, decimal finalTorque, decimal finalAngle)
        {
            GmResult result = new GmResult();
            result.Fill(tightening);
            result.Fill(tool);
            // Copies the current execution parameter values into the result along with tightening
            // and tool data.
            result.Fill(Global.executionParamRepository.observableParamList);

            result.CreationTime = DateTime.Now;
            result.Status = status;
            // Torque and angle arrive as decimal and are stored as double.
            result.FinalTorque = (double)finalTorque;
            result.FinalAngle = (double)finalAngle;

            result.StationId = Global.settings.StationId;
            // Without a running sequence the result gets an empty sequence name and sequence id 0.
            if (Global.menuExecution.currentExecutionSequence != null)
            {
                result.SequenceNameGui = Global.menuExecution.currentExecutionSequence.Name;
                result.UniqueSequenceId = Global.menuExecution.currentExecutionSequence.UniqueExecutionId;
            }
            else
            {
                result.SequenceNameGui = "";
                result.UniqueSequenceId = 0;
            }

            MyDbg.WriteLine($@" vor Add(): {Global.gmResultRepository.GetList().Count}");

            // The bool from the keyboard send is not passed on by this overload.
            AddToDatabase(result);
        }


        public bool AddToDatabase(GmResult result)
        {
            // grid umbiegen damit update stattfindet nach  Add()
            Global.menuDatabase.DataGridResults.ItemsSource = null;

            // The repository owns the list; the grid is rebound to it afterwards.
            Global.gmResultRepository.Add(result);

            Global.menuDatabase.DataGridResults.ItemsSource = Global.gmResultRepository.GetList();
            UpdateFilter();
            MyDbg.WriteLine($@"nach Add(): {Global.gmResultRepository.GetList().Count}");

            // With central auto export on, each new result is also saved on its own.
            if (Global.settings.AutoExportCentral)
                result.Save();

            // Returns true when keyboard sending is off; otherwise returns whether SendAsKeyboard
            // succeeded.
            return !Global.settings.KeyboardSend || result.SendAsKeyboard();
        }

        // -------------------

        private void CheckBoxPass_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        private void CheckBoxFail_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        private void CheckBoxFixed_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        public void UpdateFilter()
        {
            // Clears the selection so no hidden row stays selected after the filter changes.
            DataGridResults.SelectedIndex = -1;
            QueryDatabase();
            // Assigning the filter makes the view re-evaluate MyFilter for every record.
            DataGridResults.Items.Filter = this.MyFilter;
            // The header is built after filtering, since it counts the rows the view still shows.
            DataBaseTitle.Text = GetHeader();
        }


        private string GetHeader()
        {
            string txt = "";

            txt += Global.GetLoc("Database_Title_Selection") + "                  ";
            txt += Global.GetLoc("Database_Title_Selection_Selected") + ": ";

            int total = Global.gmResultRepository.GetList().Count;
            // Items.Count counts only rows that passed MyFilter, while total counts the whole
            // repository.
            int selected = DataGridResults.Items.Count;

            // Example: 40 stored and 40 shown gives "All 40"; 12 shown gives "12 OutOf 40"; an
            // empty repository gives "0 OutOf 0".
            if (total > 0 && total == selected)
                txt += $"{Global.GetLoc("Database_Title_Selection_All")} {total}";
            else
                txt += $"{selected} {Global.GetLoc("Database_Title_Selection_OutOf")} {total}";

            return txt;
        }



        private void QueryDatabase()
        {
        }

        public bool MyFilter(object item)
        {
            // Status test: a record passes if its status matches any checked box; with all three
            // unchecked no record passes.
            GmResult res = (GmResult) item;

            bool selectedPass = false;

            if ((bool)this.CheckBoxPass.IsChecked && res.Status == ResultStatus.Pass)
                selectedPass = true;

            if ((bool)this.CheckBoxFail.IsChecked && res.Status == ResultStatus.Fail)
                selectedPass = true;

            if ((bool)this.CheckBoxFixed.IsChecked && res.Status == ResultStatus.Fixed)
                selectedPass = true;

            bool selectedId = false;

            // An empty id box lets every record through the id test.
            if (IdSerNumTextBox.Text == null || string.IsNullOrEmpty(IdSerNumTextBox.Text))
                selectedId = true;
            else
            {
                var enteredId = 0;

                // Text that does not parse leaves enteredId at 0, so only records with ToolId 0
                // match.
                int.TryParse(IdSerNumTextBox.Text, out enteredId);

                // <100'000'000 = TidID
                if (enteredId < 100000000)
                    selectedId = (enteredId == res.ToolId);
                else
                    selectedId = (enteredId == res.ToolSerNum);
            }

            bool selectedSortName = true;
            var qName = ParameterTextBox.Text;
            if (!string.IsNullOrEmpty(qName))
            {
                // The combo lists the parameters in list order; their strings are stored by id.
                int selectedParamId = Global.executionParamRepository.observableParamList.FirstOrDefault(p => p.DatabaseComboBoxItem == ParameterComboBox.SelectedItem)?.Id ?? -1;

                // If no parameter matches or the index lies outside this record's strings, the
                // parameter test is skipped and the record passes it.
                if (selectedParamId >= 0 && selectedParamId < res.ParamStrings.Length)
                {
                    var name = res.ParamStrings[selectedParamId];

                    selectedSortName = qName.QuoteCompare(name);
                }
            }


            bool selectedTimeRange = false;

            // Index 0 is the All entry; the picker dates are then ignored even though
            // TimeRangeCombo_Click filled them.
            if (TimeRange.SelectedIndex == 0)  // All
            {
                selectedTimeRange = true;
            }
            else
            {
                DateTime from = TimeRangeFrom.SelectedDate.Value;
                from = from.Date;

                // The end date is widened to the last second of its day, so the chosen day is
                // fully included; a To date of day D yields D at 23:59:59.
                DateTime to = TimeRangeTo.SelectedDate.Value;
                to = to.Date;
                to = to.AddDays(1);
                to = to.AddSeconds(-1);

                selectedTimeRange = CheckTime(from, to, res.CreationTime);
            }


            // A record is shown only when all four tests pass.
            return selectedPass && selectedId && selectedSortName && selectedTimeRange;
        }

        private bool CheckTime(DateTime min, DateTime max, DateTime check)
        {
            // Both bounds are inclusive.
            return DateTime.Compare(min, check) <= 0 && DateTime.Compare(max, check) >= 0;
        }


        public void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
        {
            // Lets only positive-number input reach the id box, so typed ids are normally numeric.
            Handler.PositiveNumberOnly(sender, e);
        }

        private void IdSerNumTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateFilter();
        }

        private void ResetSelection_Click(object sender, RoutedEventArgs e)
        {
            CheckBoxPass.IsChecked = true;
            CheckBoxFail.IsChecked = true;
            CheckBoxFixed.IsChecked = true;
            IdSerNumTextBox.Text = "";
            // Index 0 of the parameter combo is selected, and the empty text disables the
            // parameter test anyway.
            ParameterComboBox.SelectedIndex = 0;
            ParameterTextBox.Text = "";
            // The range combo's selection handler rewrites the pickers for one week; UpdateFilter
            // then runs once more with all boxes reset.
            TimeRange.SelectedValue = TimeRangeMode.OneWeek;

            UpdateFilter();
        }


        // -----------------------------------------------------

        private void TimeRangeCombo_Click(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction, so FillTimeRangeCombo's default selection does not
            // rewrite the pickers early.
            if (initActive)
                return;

            // The sender is cast but only the TimeRange combo is read below, so calls with a null
            // sender work as AllLoaded's call does.
            ComboBox c = (ComboBox) sender;

            DateTime from;
            DateTime to;

            TimeRangeMode mode = (TimeRangeMode)TimeRange.SelectedValue;

            switch (mode)
            {
                // For All the pickers get a wide span only for display, since MyFilter does not
                // read them in this mode.
                case TimeRangeMode.All:
                    TimeRangeFrom.SelectedDate = DateTime.Parse("01.01.2020");
                    to = DateTime.Now.Date;
                    TimeRangeTo.SelectedDate = to;
                    break;

                case TimeRangeMode.Today:
                    from = DateTime.Now.Date;
                    TimeRangeFrom.SelectedDate = from;
                    to = DateTime.Now.Date;
                    TimeRangeTo.SelectedDate = to;
                    break;

                // Yesterday sets both pickers to the previous day; MyFilter then widens To to that
                // day's last second.
                case TimeRangeMode.Yesterday:
                    to = DateTime.Now.Date;
                    from = to.AddDays(-1);
                    TimeRangeFrom.SelectedDate = from;
                    TimeRangeTo.SelectedDate = from;
                    break;

                // Example: today is day D, so To is D and From is D minus 7, which covers eight
                // calendar days including today.
                case TimeRangeMode.OneWeek:
                    from = DateTime.Now.Date;
                    TimeRangeTo.SelectedDate = from;
                    from = from.AddDays(-7);
                    TimeRangeFrom.SelectedDate = from;
                    break;

                case TimeRangeMode.TwoWeeks:
                    from = DateTime.Now.Date;
                    TimeRangeTo.SelectedDate = from;
                    from = from.AddDays(-14);
                    TimeRangeFrom.SelectedDate = from;
                    break;

                case TimeRangeMode.FourWeeks:
                    from = DateTime.Now.Date;
                    TimeRangeTo.SelectedDate = from;
                    from = from.AddDays(-28);
                    TimeRangeFrom.SelectedDate = from;
                    // FromTo has no case, so choosing it keeps whatever dates the pickers already
                    // hold.
                    break;
            }

            // Writing the pickers fires their change handlers, which switch the combo to FromTo;
            // the chosen mode is set again here so the combo keeps it.
            TimeRange.SelectedValue = mode;

            UpdateFilter();
        }


        private void TimeRangeFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;

            // Any manual date change turns the range into a custom From/To range.
            TimeRange.SelectedValue = TimeRangeMode.FromTo;

            UpdateFilter();
        }

        private void TimeRangeTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;

            TimeRange.SelectedValue = TimeRangeMode.FromTo;

            UpdateFilter();
        }

        private void DeleteEntries_Click(object sender, RoutedEventArgs e)
        {
            var Length = DataGridResults.SelectedItems.Count;

            // With nothing selected the user is warned and nothing is removed.
            if (Length == 0)
            {
                MsgBox.Show(Global.GetLoc("Database_Req_NoEntry_Text"),
                            Global.GetLoc("Database_Req_NoEntry_Title"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            // Check if Ctrl is pressed to delete without confirmation box
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && Global.settings.AskForDelete)
            {
                // "%1" in the localized text is replaced by the count plus the singular or plural
                // word, for example "3 Entries".
                string num = $"{Length} " + (Length == 1 ? Global.GetLoc("Database_Req_DeleteEntries_Entry") : Global.GetLoc("Database_Req_DeleteEntries_Entries"));

                if (MsgBox.Show(Global.GetLoc("Database_Req_DeleteEntries_Text").Replace("%1", num),
                                Global.GetLoc("Database_Req_DeleteEntries_Title"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            // The selection is copied to a list first, because SelectedItems changes as rows leave
            // the grid.
            Global.gmResultRepository.Remove(DataGridResults.SelectedItems.Cast<GmResult>().ToList());
            UpdateFilter();
        }

        private void ParameterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilter();
        }

        private void ParameterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only with CheckPro passing does typed text filter; otherwise the box is emptied.
            if (Global.CheckPro())
            {
                UpdateFilter();
            }
            else
            {
                TextBox c = (TextBox)sender;
                // The handler is detached while the text is cleared, so the clearing itself does
                // not run this handler and CheckPro again.
                c.TextChanged -= ParameterTextBox_TextChanged;
                c.Text = "";
                c.TextChanged += ParameterTextBox_TextChanged;
            }
        }
    }
}
