/*
 * Edits the step list of the selected job. Steps are added from the selected parameter set, by
 * double click or by button, and they can be deleted or moved up and down; their name and batch
 * size are edited through two text boxes. Add, delete and move all work on the job's StepList in
 * place, mark the job Changed, renumber the steps from 1 and rebind the steps grid, so after each
 * edit the shown Number matches the list position. Selecting a step clears the parameter-set
 * selection and fills the text boxes, and the text boxes write back to whatever step is currently
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MyDebug;
using OpenProtocolInterpreter;
using SolteLor.Helper;

namespace GuideMaster
{
    public partial class MenuJobs : System.Windows.Controls.UserControl
    {
        //STEPS
        private void DataGridPsets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddStep();
        }


        private void DataGridJobSteps_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            if (!Global.allLoaded) { return; }

            MyDbg.WriteLine("DataGridJobSteps_SelectedCellsChanged()");

            DataGrid grid = (DataGrid)sender;

            int selectedJobStepCount = grid.SelectedItems.Count;

            // Selecting a step clears the parameter-set selection and loads the step's name and
            // batch size into the edit boxes.
            if (selectedJobStepCount == 1)
            {
                GmJobStep jobStep = (GmJobStep)grid.SelectedItem;
                EnableJobStepElements(true);
                SelectPset(-1);

                SetJobStepElements(jobStep.JobStepName, jobStep.BatchSize);
            }

            if (selectedJobStepCount == 0)
            {
                EnableJobStepElements(false);
                // With no step selected, the text handlers find no step, so clearing the boxes
                // changes no data. The -1 becomes an empty batch-size box.
                SetJobStepElements("", -1);
            }
        }

        private void SetJobStepElements(string name, int batchSize)
        {
            StepName_TextBox.Text = name;
            // A negative batch size shows as an empty box; zero or more shows as the number.
            StepBatchSize_TextBox.Text = (batchSize < 0) ? "" : batchSize.ToString();
        }


        void EnableJobStepElements(bool enable)
        {
            Brush brush = enable ? Global.BlackBrush : Global.GrayBrush;

            DeleteStep_Button.IsEnabled = enable;
            StepUp_Button.IsEnabled = enable;
            StepDown_Button.IsEnabled = enable;

            StepName_TextBlock.Foreground = brush;
            StepName_TextBox.IsEnabled = enable;
            StepBatchSize_TextBlock.Foreground = brush;
            StepBatchSize_TextBox.IsEnabled = enable;
        }

        public void SetJobStepGridSource(List<GmJobStep> steps)
        {
            DataGridHelper.SetItemsSource(DataGridJobSteps, steps);
        }

        private void AddStep_Click(object sender, RoutedEventArgs e)
        {
            AddStep();
        }


        private void AddStep()
        {
            MyDbg.WriteLine("AddStep()");

            int index = DataGridPsets.SelectedIndex;
            GmTightening gmTightening = (GmTightening)DataGridPsets.SelectedItem;

            // A parameter set must be selected, and a job with a step list must be selected too;
            // otherwise nothing is added.
            if (index < 0 || gmTightening == null) { return; }


            GmJob gmJob = (GmJob)DataGridJobs.SelectedItem;
            if (gmJob == null) { return; }
            List<GmJobStep> stepList = gmJob.StepList;
            if (stepList == null) { return; }

            // A batch size of 0 becomes 1 for the new step. For example, BatchSize 0 gives 1 and
            // BatchSize 4 gives 4.
            int newBatchSize = (gmTightening.BatchSize == 0) ? 1 : gmTightening.BatchSize;

            GmJobStep step = new GmJobStep(gmJob, gmTightening.Id, newBatchSize, gmTightening.Name);

            // The new step goes at the end, and NumberOfSteps is kept equal to the list count.
            stepList.Add(step);
            gmJob.ChangeState = GmChangeState.Changed;
            gmJob.NumberOfSteps = stepList.Count;
            DataGridPsets.SelectedIndex = -1;


            RenumberSteps(stepList);
            UpdateStepsGrid(stepList);
            // The step grid is left unselected but scrolls so that the new last step is visible.
            DataGridJobSteps.SelectedIndex = -1;
            DataGridJobSteps.ScrollIntoView(step);
        }

        private void DeleteStep_Click(object sender, RoutedEventArgs e)
        {
            int index = DataGridJobSteps.SelectedIndex;

            // The grid's selected index is used directly as the StepList index, which relies on
            // the grid showing the list in list order.
            if (index < 0) { return; }

            GmJob gmJob = (GmJob)DataGridJobs.SelectedItem;
            if (gmJob == null) { return; }
            List<GmJobStep> stepList = gmJob.StepList;
            if (stepList == null || stepList.Count == 0) { return; }


            stepList.RemoveAt(index);

            gmJob.ChangeState = GmChangeState.Changed;
            gmJob.NumberOfSteps = stepList.Count;
            RenumberSteps(stepList);
            UpdateStepsGrid(stepList);
            DataGridJobSteps.SelectedIndex = -1;
        }

        private void StepUp_Click(object sender, RoutedEventArgs e)
        {
            StepUpDown(-1);
        }

        private void StepDown_Click(object sender, RoutedEventArgs e)
        {
            StepUpDown(1);
        }

        /// <summary>
        /// An offset of -1 moves the selected step one place up and +1 moves it one place down. A
        /// move past either end, or a list with fewer than two steps, is ignored.
        /// </summary>
        private void StepUpDown(int offset)
        {
            int index = DataGridJobSteps.SelectedIndex;

            if (index < 0) { return; }

            GmJob gmJob = (GmJob)DataGridJobs.SelectedItem;
            if (gmJob == null) { return; }
            List<GmJobStep> stepList = gmJob.StepList;
            if (stepList == null || stepList.Count < 2) { return; }

            GmJobStep step = stepList[index];

            index += offset;
            // Example: with the first of three steps selected and offset -1, index becomes -1 and
            // nothing moves.
            if (index < 0 || index > stepList.Count - 1) { return; }

            // Example: A, B, C with B at index 1 moved down gives index = 2. Remove leaves A, C,
            // and Insert at 2 gives A, C, B.
            stepList.Remove(step);
            stepList.Insert(index, step);

            gmJob.ChangeState = GmChangeState.Changed;
            RenumberSteps(stepList);
            UpdateStepsGrid(stepList);
            // The moved step is reselected at its new index and the grid takes focus.
            DataGridJobSteps.SelectedIndex = index;
            DataGridJobSteps.ScrollIntoView(step);
            DataGridJobSteps.Focus();
        }


        /// <summary>
        /// Numbers are 1-based positions: the list A, B, C gets 1, 2, 3.
        /// </summary>
        private void RenumberSteps(List<GmJobStep> stepList)
        {
            for (int index = 0; index < stepList.Count; index++)
            {
                stepList[index].Number = index + 1;
            }
        }

        /// <summary>
        /// A List raises no change notifications, so after each edit the grid is refreshed by
        /// setting its source again.
        /// </summary>
        private void UpdateStepsGrid(List<GmJobStep> stepList)
        {
            DataGridHelper.SetItemsSource(DataGridJobSteps, stepList);
        }

        private void SelectStep(int id)
        {
            if (id < 0)
            {
                DataGridJobSteps.SelectedIndex = -1;
                return;
            }

            GmJob gmJob = (GmJob)DataGridJobs.SelectedItem;
            if (gmJob == null) { return; }

            List<GmJobStep> stepList = gmJob.StepList;
            if (stepList == null) { return; }


            // Picks the first step that uses the given parameter-set id; later steps with the same
            // id are never chosen by this lookup.
            GmJobStep jobStep = stepList.FirstOrDefault(j => j.PsetId == id);
            if (jobStep == null)
            {
                DataGridJobSteps.SelectedIndex = -1;
                return;
            }

            DataGridJobSteps.SelectedItem = jobStep;
        }

        private GmJobStep GetSelectedStep()
        {
            return (GmJobStep)DataGridJobSteps.SelectedItem;
        }

        private void BatchStepName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke goes straight into the selected step's name. With no step selected,
            // the text is not applied to any step.
            TextBox box = (TextBox)sender;

            GmJobStep jobStep = GetSelectedStep();

            if (jobStep == null) { return; }

            jobStep.JobStepName = box.Text;
        }

        private void BatchStepSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;

            GmJobStep jobStep = GetSelectedStep();

            if (jobStep == null) { return; }


            // Text that is not an integer counts as 0, and any value of 0 or less is stored as 1.
            // Example: "abc" or "-3" stores 1; an empty box stores 1 but stays empty.
            if (!int.TryParse(box.Text, out int value))
            {
                value = 0;
            }

            if (value <= 0)
            {
                value = 1;
                // The box is rewritten only when it holds text, so "0" becomes "1" while an empty
                // box stays empty. Setting Text raises this handler again with "1", which then
                // parses cleanly.
                if (box.Text.Length > 0)
                {
                    box.Text = "1";
                }
            }


            jobStep.BatchSize = value;

        }


    }
}
