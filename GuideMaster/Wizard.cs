/*
 * Opens and closes the setup wizard window and turns its input into tools. While the window is
 * open, Open brings it to the front instead of creating a second one, and Close clears the
 * reference so the next Open builds a new window. AddEntries reads wizardWindow, so it must be
 * called while that window exists.
 */
using ControllerCore766;
using System.Windows.Controls.Primitives;

namespace GuideMaster
{
    public class Wizard
    {
        public WizardWindow wizardWindow;


        public void Open()
        {
            if (wizardWindow != null)
            {
                // Switching Topmost on and off raises an existing window above the others without
                // keeping it pinned on top.
                wizardWindow.Topmost = true;  // important
                wizardWindow.Topmost = false; // important
                wizardWindow.Focus();         // important
                return;
            }
            wizardWindow = new WizardWindow();
            // Centres the wizard horizontally over the main window, 70 px below its top; with Left
            // 100, width 1000 and a wizard width of 600, Left becomes 100 + 400 / 2 = 300.
            wizardWindow.Left = (int)Global.menuMain.Left + ((int)Global.menuMain.Width - wizardWindow.Width) / 2;
            wizardWindow.Top = (int)Global.menuMain.Top + 70;

            wizardWindow.Show();
        }


        public void Close()
        {
            if (wizardWindow != null)
            {
                wizardWindow.Close();
            }
            wizardWindow = null;
        }

        public void AddEntries()
        {
            // The unit combo index is copied to the settings combo and cast to GmUnit below, so
            // the order of its items must match the enum order.
            Global.menuSettings.UnitCombo.SelectedIndex = wizardWindow.UnitCombo.SelectedIndex;

            // Each ticked wrench slot with a Wrench selected adds one new tool with the next free
            // id; a slot with nothing selected is skipped silently.
            if (wizardWindow.UseWrench1.IsChecked.Value)
            {
                Wrench wrench = wizardWindow.Type1Combo.SelectedItem as Wrench;
                if (wrench != null)
                {
                    GmTool tm = new GmTool(wrench.Type, (MeasureUnit.GmUnit)wizardWindow.UnitCombo.SelectedIndex, wizardWindow.SerNum1.Text);
                    tm.Id = Global.gmToolRepository.GetFreeId();
                    Global.gmToolRepository.observableGmToolList.Add(tm);
                }
            }
            if (wizardWindow.UseWrench2.IsChecked.Value)
            {
                Wrench wrench = wizardWindow.Type2Combo.SelectedItem as Wrench;
                if (wrench != null)
                {
                    GmTool tm = new GmTool(wrench.Type, (MeasureUnit.GmUnit)wizardWindow.UnitCombo.SelectedIndex, wizardWindow.SerNum2.Text);
                    tm.Id = Global.gmToolRepository.GetFreeId();
                    Global.gmToolRepository.observableGmToolList.Add(tm);
                }
            }
        }
        private delegate void WizardDelegate();
    }
}
