/*
 * Builds the tightening certificate view: the constructor subscribes EnteredThisMenu to the
 * certificate menu's enter event, and each entry rebuilds a per-nut result list from the order's
 * four wheels, colours every nut by pass or fail, shows the wheels in four panels and binds the
 * list to the results grid. Print_Button_Click passes that same list and the global order to
 * CreatePdf, so it shows what the last menu entry computed. Comment_TextBox_TextChanged writes
 * straight into the global order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace GuideMaster
{
    public partial class EvbevelMenuCertify : UserControl
    {
        /// <summary>
        /// One row per nut position, each holding that nut's value and status for wheels 0 to 3;
        /// cleared and refilled on each menu entry.
        /// </summary>
        private readonly List<EVBEVEL.TighteningResult> tighteningList = new List<EVBEVEL.TighteningResult>();

        #region MenuMake
        /// <summary>
        /// True only while the constructor runs.
        /// </summary>
        private readonly bool initActive;

        /// <summary>
        /// Funktion: Wird beim ersten Laden des Fensters initialisiert
        /// </summary>
        public EvbevelMenuCertify()
        {
            initActive = true;
            InitializeComponent();
            // In the designer the constructor stops here, so no handler is attached to the global
            // menu.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            UpdateTransferValues();
            initActive = false;
        }
        /// <summary>
        /// Funktion: Wird ein weiteres mal aufgerufen, falls sich die Radienanzahl ändert. (Menu braucht anpassungen, angepasste UpdateTransferValues wird aufgerufen)
        /// </summary>
        public void UpdateTransferValues()
        {
            // Each call adds one more subscription, so a second call would make EnteredThisMenu
            // run twice per entry.
            Global.evbevelButtonMenu[EvbevelMenuNumbers.Certificate].EnterMenu += EnteredThisMenu;
        }

        #endregion
        /// <summary>
        /// Funktion: Anzugsergebnis wird angezeigt.
        /// </summary>
        private void EnteredThisMenu(object sender, SolteLor.ButtonMenu.MenuChangeInfo<EvbevelMenuNumbers> mci)
        {
            MyDebug.MyDbg.WriteLine("EnteredThisMenu: Certify");
            // Continue is both disabled and hidden while this menu is shown.
            Global.evbevelMainWindow.UpdateContinueButton(false, false);
            TargetValue_TextBlock.Text = Global.evbevelOrder.torque.ToString();
            TargetTolerance_TextBlock.Text = Global.evbevelOrder.tolerance.ToString();

            List<Wheel> wheel_List = Global.evbevelOrder.wheels;
            // Without wheels only the target texts are refreshed; panels and grid keep their
            // previous content.
            if (wheel_List == null)
            {
                return;
            }

            double target = Global.evbevelOrder.torque;

            // The nut count comes from wheel 0 and is applied to all four wheels.
            int numNuts = wheel_List[0].Nuts;
            tighteningList.Clear();
            for (int i = 0; i < numNuts; i++)
            {
                EVBEVEL.TighteningResult tighteningResult = new EVBEVEL.TighteningResult(target);
                tighteningList.Add(tighteningResult);
            }

            // Rows are nuts and columns are wheels, so nut 2 of wheel 3 lands in
            // tighteningList[2].values[3].
            for (int i = 0; i < 4; i++)
            {
                Wheel wheel = wheel_List[i];
                wheel.RemLines();
                for (int j = 0; j < numNuts; j++)
                {
                    double result = wheel.wheelNuts[j].Torque;
                    ResultStatus status = wheel.wheelNuts[j].Status;
                    tighteningList[j].values[i] = result;
                    tighteningList[j].statusList[i] = status;
                    wheel.SetNut(j, status == ResultStatus.Pass ? WheelNut.NutStyle.Green : WheelNut.NutStyle.Red);
                }
            }

            // Panels are not in wheel order: panel 0 shows wheel 3, panel 1 wheel 0, panel 2 wheel
            // 2, panel 3 wheel 1.
            Wheel0_StackPanel.Children.Clear();
            Wheel0_StackPanel.Children.Add(new WheelButton(wheel_List[3]));
            Wheel1_StackPanel.Children.Clear();
            Wheel1_StackPanel.Children.Add(new WheelButton(wheel_List[0]));
            Wheel2_StackPanel.Children.Clear();
            Wheel2_StackPanel.Children.Add(new WheelButton(wheel_List[2]));
            Wheel3_StackPanel.Children.Clear();
            Wheel3_StackPanel.Children.Add(new WheelButton(wheel_List[1]));


            //Datagrid für Ergebnisakteuell leeren
            DataGridResults.ItemsSource = null;
            //Datagrid für Ergebnisakteuell update
            DataGridResults.ItemsSource = tighteningList;
            //SelectedIndex setzen
            DataGridResults.SelectedIndex = -1;
        }


        /// <summary>
        /// Funktion: Zertifikat wird als pdf angezeigt 
        /// </summary>
        private void Print_Button_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowBusyPointer();

            CreatePdf pdf = new CreatePdf();
            pdf.CreateCertificate(tighteningList, Global.evbevelOrder);

            Global.ShowNormalPointer();
        }
        /// <summary>
        /// Funktion: Kommentar wird eingelesen, wenn eingetragen.
        /// </summary>
        private void Comment_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // Updated on every keystroke, so the order always holds the current text when
            // printing.
            Global.evbevelOrder.comment = textBox.Text;
        }
    }
}
