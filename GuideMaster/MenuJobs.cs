/*
 * Manages the job grid. Selecting a job fills the job editors and shows its steps, and adding a
 * job inserts it into the shared repository list at a position ordered by Id. Deleting a job
 * either flags it for removal on the controller or drops it from the list. A job's ChangeState
 * (New, Changed, Deleted) is what the controller update routine reads to decide what to send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MyDebug;
using SolteLor.Helper;

namespace GuideMaster
{

    public partial class MenuJobs : System.Windows.Controls.UserControl
    {
        //JOBS
        public void SetJobGridSource(ObservableCollection<GmJob> jobs)
        {
            DataGridHelper.SetItemsSource(DataGridJobs, jobs);
        }

        private void DataGridJobs_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MyDbg.WriteLine("DataGridJobs_SelectedCellsChanged()");

            DataGrid grid = (DataGrid)sender;

            int selectedJobCount = grid.SelectedItems.Count;

            if (selectedJobCount == 1)
            {
                // Selecting a job first needs the command port check. If that check fails, the
                // selection is undone, which raises this handler again with zero rows selected.
                if (!Global.CommandPortRequired())
                {
                    DataGridJobs.SelectedIndex = -1;
                    return;
                }

                GmJob gmJob = (GmJob)grid.SelectedItem;
                EnableJobElements(true);
                SetJobElements(gmJob);
                // Changing the job clears both the parameter-set and step selections before the
                // new job's step list is shown.
                SelectPset(-1);
                SelectStep(-1);
                SetJobStepGridSource(gmJob.StepList);
            }

            if (selectedJobCount == 0)
            {
                EnableJobElements(false);
                SetJobElements(null);
                SelectPset(-1);
                SelectStep(-1);
                SetJobStepGridSource(null);
            }
        }

        private void SetJobElements(GmJob gmJob)
        {
            if (gmJob == null)
            {
                JobName_TextBox.Text = "";
                ModeCombo.SelectedIndex = -1;
                LooseningCombo.SelectedIndex = -1;
                LockAfterJob_CheckBox.IsChecked = false;
                return;
            }

            JobName_TextBox.Text = gmJob.Name;
            // The combo index is used as the job's numeric mode value, so the combo entries must
            // stay in the order of those values.
            ModeCombo.SelectedIndex = gmJob.JobBatchMode;
            LooseningCombo.SelectedIndex = gmJob.ToolLoosening;
            LockAfterJob_CheckBox.IsChecked = gmJob.LockAtJobDone;
        }

        private GmJob GetSelectedJob()
        {
            if (DataGridJobs.SelectedIndex < 0) { return null; }

            return (GmJob)DataGridJobs.SelectedItem;
        }

        private void AddJob_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsAnyControllerConnected())
            {
                MyDbg.WriteLine("not Controller");
                return;
            }

            MyDbg.WriteLine("Controller");

            if (!Global.CommandPortRequired()) { return; }

            GmJob gmJob = new GmJob(Global.gmJobRepository.GetFreeId());
            gmJob.Name = Global.GetLoc("Jobs_NewName");

            ObservableCollection<GmJob> jobList = Global.gmJobRepository.observableGmJobList;

            int pos;
            // The new job goes before the first job with a larger Id, which keeps a list sorted by
            // Id in order. Example: for Ids 1, 2, 5 and free Id 3, the position is 2; for free Id
            // 6, the job is appended at position 3.
            GmJob nextJob = jobList.FirstOrDefault(j => j.Id > gmJob.Id);
            if (nextJob != null)
            {
                pos = jobList.IndexOf(nextJob);
            }
            else
            {
                pos = jobList.Count;
            }

            MyDbg.WriteLine($"pos: {pos}");

            jobList.Insert(pos, gmJob);
            // Because the job is marked New, DeleteJob_Click removes it outright instead of
            // marking it Deleted.
            gmJob.ChangeState = GmChangeState.New;

            // Selecting the new row raises the selection handler, which fills the editors for it.
            DataGridJobs.SelectedIndex = pos;
            DataGridJobs.ScrollIntoView(gmJob);
        }

        private void DeleteJob_Click(object sender, RoutedEventArgs e)
        {
            GmJob gmJob = GetSelectedJob();

            if (gmJob == null) { return; }

            if (!Global.SureToRemoveSingleEntry()) { return; }

            // A job already known to a selected controller is only flagged Deleted and stays in
            // the list until the controller update confirms the deletion. New jobs, or any job
            // when no controller is selected, are removed from the list at once.
            if (Global.IsAnyControllerSelected() && gmJob.ChangeState != GmChangeState.New)
            {
                gmJob.ChangeState = GmChangeState.Deleted;
            }
            else
            {
                Global.gmJobRepository.observableGmJobList.Remove(gmJob);
            }

            DataGridJobs.SelectedIndex = -1;
        }

        private void JobName_TextChanged(object sender, TextChangedEventArgs e)
        {
            GmJob gmJob = GetSelectedJob();

            if (gmJob == null) { return; }

            TextBox box = (TextBox)sender;

            gmJob.Name = box.Text;
        }
    }
}
