/*
 * Handles the parameter-set grid of the jobs screen. Selecting exactly one entry enables the
 * add-step button and clears the step selection, and the step grid's handler clears this grid in
 * turn, so selecting in one grid deselects the other. SelectPset looks up an entry by Id in the
 * shared tightening repository list. SetTighteningGridSource shows a copy of a given list in the
 * grid.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MyDebug;
using OpenProtocolInterpreter;
using SolteLor.Helper;

namespace GuideMaster
{
    public partial class MenuJobs : System.Windows.Controls.UserControl
    {
        //PSETS
        private void DataGridPsets_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Selection events raised before the application has finished loading are ignored.
            if (!Global.allLoaded) { return; }

            MyDbg.WriteLine("DataGridJobSteps_SelectedCellsChanged()");

            DataGrid grid = (DataGrid)sender;

            int selectedPsetCount = grid.SelectedItems.Count;

            // Only exactly one or zero selected rows change the controls; a multi-row selection
            // leaves them as they are.
            if (selectedPsetCount == 1)
            {
                GmTightening gmTightening = (GmTightening)grid.SelectedItem;
                EnablePsetElements(true);
                SelectStep(-1);
            }

            if (selectedPsetCount == 0)
            {
                EnablePsetElements(false);
            }
        }

        private void SelectPset(int id)
        {
            // A negative id clears the selection. Otherwise the lookup runs only while a job with
            // a step list is selected, and an id not found in the repository list also clears the
            // selection.
            if (id < 0)
            {
                DataGridPsets.SelectedIndex = -1;
                return;
            }

            ObservableCollection<GmTightening> observableCollection = Global.controllerTighteningRepository.observableGmTighteningList;
            if (observableCollection == null) { return; }



            GmJob gmJob = (GmJob)DataGridJobs.SelectedItem;
            if (gmJob == null) { return; }

            if (gmJob.StepList == null) { return; }


            GmTightening gmTightening = observableCollection.FirstOrDefault(t => t.Id == id);
            if (gmTightening == null)
            {
                DataGridPsets.SelectedIndex = -1;
                return;
            }

            DataGridPsets.SelectedItem = gmTightening;
        }



        void EnablePsetElements(bool enable)
        {
            Brush brush = enable ? Global.BlackBrush : Global.GrayBrush;

            AddStep_Button.IsEnabled = enable;
        }


        public void SetTighteningGridSource(ObservableCollection<GmTightening> tightenings)
        {
            // The grid gets its own ObservableCollection holding the same items, so adding or
            // removing rows through the grid does not add or remove items in the caller's
            // collection. Null clears the grid's source.
            ObservableCollection<GmTightening> source =
                tightenings == null ? null : new ObservableCollection<GmTightening>(tightenings);

            DataGridHelper.SetItemsSource(DataGridPsets, source);
        }




    }







}
