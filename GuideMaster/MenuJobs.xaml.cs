/*
 * Builds the jobs screen and links it to the rest of the application. The constructor registers
 * the control globally, fills the mode and loosening combos, hooks synonym and menu changes, and
 * starts with all editors disabled. The combo and checkbox handlers copy their values into the
 * selected job. UpdateController_Click goes through the shared job list and, for each job that is
 * not unchanged, sends either a delete request or a packed job definition, waiting for an
 * acknowledgement before it updates the job's ChangeState. Export saves the job list to an XML
 * file, and import replaces the list with a loaded one whose jobs are all marked New.
 */
using MyDebug;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SolteLor.Helper;
using OpenProtocolInterpreter.Job;
using MsgBoxDialog;
using OpenProtocolInterpreter;
using ControllerCore766.OpenProtocol;
using AlredorBasics;
using System.Security.Cryptography.X509Certificates;
using SolteLor;
using ControllerCore766;

namespace GuideMaster
{
    public partial class MenuJobs : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// An Id/Name pair shown in a combo, bound through SelectedValuePath and DisplayMemberPath
        /// in FillCombo.
        /// </summary>
        private class ComboEntry
        {
            public int Id { get; set; }
            public string Name { get; set; }

        }



        private bool initActive = true;
        public MenuJobs()
        {
            Global.menuJobs = this;
            InitializeComponent();

            // The combos are cleared before filling because FillCombo reapplies the current
            // SelectedIndex, so they start with no entry selected.
            ModeCombo.SelectedIndex = -1;
            LooseningCombo.SelectedIndex = -1;
            FillCombos();


            // The combos are rebuilt on every synonym change because their texts include the pass
            // and fail synonyms.
            Synonym.SynonymChanged += SynonymChanged;
            Synonym.CallSynonymChangedHandler(SynonymChanged);


            // Column order and visibility of the job grid, and sorting of both grids, are handed
            // to the helper under these keys.
            DataGridHelper.AddOrderInfo(DataGridJobs, "JobsColumnOrder");
            DataGridHelper.AddVisibilityInfo(DataGridJobs, "JobsColumnVisibility");

            DataGridHelper.AddSortInfo(DataGridJobs, "SortInfoJobs");
            DataGridHelper.AddSortInfo(DataGridPsets, "SortInfoJobEntries");


            Global.buttonMenu.MenuChanged += MenuChanged;



            // All editors start disabled until a job, step or parameter set is selected.
            EnableJobElements(false);
            EnableJobStepElements(false);
            EnablePsetElements(false);
            initActive = false;

        }


        private void ModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GmJob job = GetSelectedJob();

            if (job == null) { return; }

            ComboBox combo = (ComboBox)sender;

            // The selected index is stored as the job's batch mode, matching the keys 0 and 1 in
            // FillCombos. When SetJobElements sets this index, the same value is written back
            // here.
            job.JobBatchMode = combo.SelectedIndex;
        }

        private void LooseningCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GmJob job = GetSelectedJob();

            if (job == null) { return; }

            ComboBox combo = (ComboBox)sender;

            // The selected index is stored as the loosening value, matching the keys 0 to 2 in
            // FillCombos.
            job.ToolLoosening = combo.SelectedIndex;
        }

        private void LockAfterJob_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            GmJob job = GetSelectedJob();

            if (job == null) { return; }

            CheckBox checkBox = sender as CheckBox;

            job.LockAtJobDone = checkBox.IsChecked.Value;

        }

        public void ConnectChanged(bool connected, ConnectionType connectionType)
        {
            // Adding jobs is allowed only while a tool controller is connected. In any other state
            // the job list is cleared, and if the jobs menu is showing while the connection is not
            // a tool controller, another available menu is selected.
            AddJob_Button.IsEnabled = connected && Global.IsToolController(connectionType);

            if (connected && Global.IsToolController(connectionType)) { return; }
            if (Global.gmJobRepository != null) Global.gmJobRepository.ClearList();

            if (
                   Global.buttonMenu.SelectedMenu == MenuNumbers.Jobs &&
                   !Global.IsToolController(connectionType)
                )
            {
                Global.buttonMenu.AssureAvailableMenuEntrySelected();
            }



        }

        private void EnableJobElements(bool enable)
        {
            Brush brush2 = enable ? Global.BlackBrush : Global.GrayBrush;

            DeleteJob_Button.IsEnabled = enable;

            JobName_TextBox.IsEnabled = enable;
            JobNamePre_TextBlock.Foreground = brush2;


            ModeCombo.IsEnabled = enable;
            ModeCombo.Foreground = brush2;
            ModePre_TextBlock.Foreground = brush2;

            LooseningCombo.IsEnabled = enable;
            LooseningCombo.Foreground = brush2;
            LooseningPre_TextBlock.Foreground = brush2;


            LockAfterJob_CheckBox.IsEnabled = enable;
            LockAfterJob_CheckBox.Foreground = brush2;


            DataGridPsets.IsEnabled = enable;

            // Disabling also clears the parameter-set selection, so no set stays selected while no
            // job is.
            if (!enable)
            {
                DataGridPsets.SelectedIndex = -1;
            }
        }

        private void SynonymChanged(object x, SynonymChangedEventArgs args)
        {
            FillCombos();
        }


        public void FillCombos()
        {
            // The keys are the values stored in the job. In the texts, %1 and %2 are replaced by
            // the current pass and fail synonyms.
            Dictionary<int, String> modeDic = new Dictionary<int, string>()
            {
                {0, Global.GetLoc("Jobs_Combo_OnlyPass").Replace("%1", Synonym.PassValue)},
                {1, Global.GetLoc("Jobs_Combo_PassAndFail").Replace("%1", Synonym.PassValue).Replace("%2", Synonym.FailValue)},
            };

            Dictionary<int, String> looseningDic = new Dictionary<int, string>()
            {
                {0, Global.GetLoc("Jobs_Combo_Allowed")},
                {1, Global.GetLoc("Jobs_Combo_NotAllowed")},
                {2, Global.GetLoc("Jobs_Combo_AllowedAfterFail").Replace("%1", Synonym.FailValue)},
            };

            FillCombo(ModeCombo, modeDic, ModeCombo.SelectedIndex);
            FillCombo(LooseningCombo, looseningDic, LooseningCombo.SelectedIndex);
        }


        public static void FillCombo(ComboBox combo, Dictionary<int, String> dictionary, int index)
        {
            List<ComboEntry> comboEntries = new List<ComboEntry>();

            ComboEntry comboEntry;
            foreach (KeyValuePair<int, string> keyValuePair in dictionary)
            {
                comboEntry = new ComboEntry();
                comboEntry.Id = keyValuePair.Key;
                comboEntry.Name = keyValuePair.Value;

                comboEntries.Add(comboEntry);
            }

            // WPF does not allow a combo to have its own Items and an ItemsSource at the same
            // time, so the items are cleared the first time; after that, the source is simply
            // replaced.
            if (combo.ItemsSource == null)
            {
                combo.Items.Clear();
            }

            combo.ItemsSource = comboEntries;
            combo.SelectedValuePath = "Id";
            combo.DisplayMemberPath = "Name";
            // The previous index is reapplied to the new list, so a refresh keeps the selection;
            // -1 leaves nothing selected.
            combo.SelectedIndex = index;
        }

        private void UpdateController_Click(object sender, RoutedEventArgs e)
        {
            // The update is refused with a beep when multiStart reports AlreadyRunning.
            if (Global.multiStart.AlreadyRunning)
            {
                MyDbg.WriteLine("Multistart, Update disabled");
                Global.BeepPointer();
                return;
            }

            if (!Global.CustomMidsAllowed()) { return; }

            Mid mid;

            Connection cn = Global.connectionRepository.GetControlConnection();

            if (cn == null)
            {
                MyDbg.WriteLine("no connection");
                return;
            }

            Global.ShowBusyPointer();
            foreach (GmJob gmJob in Global.gmJobRepository.observableGmJobList)
            {
                // Unchanged jobs are skipped. Deleted jobs get a delete request, and jobs in the
                // other states are sent as a full job definition.
                if (gmJob.ChangeState == GmChangeState.Unchanged) { continue; }

                if (gmJob.ChangeState == GmChangeState.Deleted)
                {
                    Mid4209 mid4209 = new Mid4209();
                    mid4209.JobId = gmJob.Id;
                    cn.SendMid(mid4209);
                    mid = cn.GetReply(1000);
                    Global.menuMain.UpdateSuccessIndicator(mid, "UpdateController_Click");
                    // Only a MID 0005 reply counts as accepted. Otherwise the job stays Deleted,
                    // so a later update tries again.
                    if (mid == null || mid.HeaderData.Mid != (int)MidType.MID_0005)
                    {
                        MyDbg.WriteLine(ConsoleColor.Red, "sending Mid4209 to controller - reply failed");
                        continue;
                    }

                    // DeleteDone jobs stay in the list until the loop has ended, because removing
                    // them here would change the collection while it is being enumerated.
                    gmJob.ChangeState = GmChangeState.DeleteDone;
                    continue;
                }


                List<ParameterSet> parameterSets = new List<ParameterSet>();
                // Each step becomes one parameter-set entry carrying the step's Pset id, batch
                // size and name; the other fields are fixed.
                foreach (GmJobStep gmJobStep in gmJob.StepList)
                {
                    ParameterSet p = new ParameterSet();
                    p.ChannelId = 0;
                    p.TypeId = gmJobStep.PsetId;
                    p.AutoValue = false;
                    p.BatchSize = gmJobStep.BatchSize;
                    p.Socket = 0;

                    p.JobStepName = gmJobStep.JobStepName;
                    p.JobStepType = 0;

                    parameterSets.Add(p);
                }


                // NumberOfSteps is passed as stored; the step add and delete code keeps it equal
                // to StepList.Count.
                Mid0033 mid0033 = new Mid0033(
                    gmJob.Id,
                    gmJob.Name,
                    (ForcedOrder)gmJob.ForcedOrder,
                    0,
                    0,
                    (JobBatchMode)gmJob.JobBatchMode,
                    gmJob.LockAtJobDone,
                    false, //BitSetting_LockJobOnPsetOk,
                    false, //BitSetting_LockJobOnPsetFail,
                    (ToolLoosening)gmJob.ToolLoosening,
                    0, //reserved
                    gmJob.NumberOfSteps,
                    parameterSets,
                    3);

                string m;
                try
                {
                    m = mid0033.Pack();
                }
                catch (Exception e3)
                {
                    MyDbg.WriteLine($"mid0033.Pack() Exception: {e3}");
                    // A packing exception stops the whole loop, not just this job. Jobs not yet
                    // reached keep their state, and the cleanup below still runs.
                    break;
                }

                MyDbg.WriteLine("'" + m + "'");
                MyDbg.WriteLine("'" + m.Hex() + "'");


                // The packed text is turned into ASCII bytes so that its end can be changed before
                // it is sent.
                byte[] b = Encoding.ASCII.GetBytes(m);


                // When the job has no steps, a last byte equal to 59 is dropped from the message.
                if (parameterSets.Count == 0 && b[b.Length - 1] == 59)
                {
                    MyDbg.WriteLine("entferne ;");
                    Array.Resize(ref b, b.Length - 1);
                    MyDbg.WriteLine(string.Join<byte>(' ', b));
                }


                // Growing the array by one appends a zero byte, because new array elements default
                // to 0; for example, 40 bytes become 41 with the last one 0.
                Array.Resize(ref b, b.Length + 1);
                MyDbg.WriteLine(string.Join<byte>(' ', b));
                cn.SendRaw(b);
                mid = cn.GetReply(1000);
                Global.menuMain.UpdateSuccessIndicator(mid, "UpdateController_Click");
                if (mid == null || mid.HeaderData.Mid != (int)MidType.MID_0005)
                {
                    MyDbg.WriteLine(ConsoleColor.Red, "sending Mid0033 to controller - reply failed");
                    continue;
                }

                // Only an accepted definition resets the job to Unchanged.
                gmJob.ChangeState = GmChangeState.Unchanged;
            }


            GmJob deletedJob;
            // Every DeleteDone job is removed, one lookup per pass, now that the enumeration above
            // has finished.
            while ((deletedJob = Global.gmJobRepository.observableGmJobList.FirstOrDefault(j => j.ChangeState == GmChangeState.DeleteDone)) != null)
            {
                Global.gmJobRepository.observableGmJobList.Remove(deletedJob);
            }


            // Clearing the job selection resets the editors through the selection handler.
            DataGridJobs.SelectedIndex = -1;
            // Jobs whose send failed keep their state, so the button stays on for another attempt.
            UpdateController.IsEnabled = Global.gmJobRepository.observableGmJobList.Any(j => j.ChangeState != GmChangeState.Unchanged);
            Global.ShowNormalPointer();
        }

        public void MenuChanged(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            // Any menu change drops the job selection.
            DataGridJobs.SelectedIndex = -1;
        }



        #region DeltaS

        private void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            // Builds the grid's context menu and opens it at the clicked element.
            DataGridHelper.AddMyContextMenu(DataGridJobs, DataGridHelper.DataGridContextMenuOptions.Full);
            SolteLor.ExtensionMethods.Open(DataGridJobs.ContextMenu, sender as FrameworkElement);
        }

        private void DataGridJobs_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The context menu is built on right mouse button down, before it opens.
            DataGridHelper.AddMyContextMenu(DataGridJobs, DataGridHelper.DataGridContextMenuOptions.Full);
        }


        private void ExportJobs_Click(object sender, RoutedEventArgs e)
        {
            string fileName = GetImportExportFileName();

            string fileNameComplete = FileDialog.GetFileNameFromDialogSave("Save " + fileName, FileDialog.StdSuffix.Xml, fileName);
            if (fileNameComplete == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }

            if (Global.gmJobRepository == null) { return; }

            Global.ShowBusyPointer();
            Global.gmJobRepository.Save(fileNameComplete);
            Global.ShowNormalPointer();
        }

        private void ImportJobs_Click(object sender, RoutedEventArgs e)
        {
            string fileName = GetImportExportFileName();

            string fileNameComplete = FileDialog.GetFileNameFromDialogLoad("Load " + fileName, FileDialog.StdSuffix.Xml, fileName);
            if (fileNameComplete == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }

            if (Global.gmJobRepository == null) { return; }

            Global.ShowBusyPointer();

            // The file is loaded into a separate repository first, so a failed or empty load
            // leaves the current job list untouched.
            GmJobRepository gmJobRepository = new GmJobRepository();

            bool myLoad = gmJobRepository.Load(fileNameComplete);
            MyDbg.WriteLine($"Load: {myLoad}");

            if (!myLoad)
            {
                Global.ShowNormalPointer();
                MyDbg.WriteLine("load failed");
                _ = MsgBox.Show(Global.GetLoc("Jobs_Req_LoadFailed_Text").Replace("%1", fileNameComplete), Global.GetLoc("Jobs_Req_LoadFailed_Title"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (gmJobRepository.observableGmJobList.Count == 0)
            {
                Global.ShowNormalPointer();
                MyDbg.WriteLine("empty list");
                _ = MsgBox.Show(Global.GetLoc("Jobs_Req_NoElements_Text").Replace("%1", fileNameComplete), Global.GetLoc("Jobs_Req_LoadFailed_Title"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            foreach (GmJob gmJob in gmJobRepository.observableGmJobList)
            {
                // All imported jobs are marked New, so the next controller update sends each of
                // them, and deleting one removes it from the list at once.
                gmJob.ChangeState = GmChangeState.New;
            }

            // The loaded collection replaces the shared list object, and the repository is then
            // passed to Global.SetAllJobs.
            Global.gmJobRepository.observableGmJobList = gmJobRepository.observableGmJobList;
            Global.SetAllJobs(Global.gmJobRepository);
            Global.ShowNormalPointer();
        }

        private string GetImportExportFileName()
        {

            return "Job-List-Controller";
        }
        #endregion
    }
}
