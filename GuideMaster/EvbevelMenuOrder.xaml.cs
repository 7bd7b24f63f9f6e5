/*
 * Lets the operator build the current tightening order: torque, tolerance, wheel-change method,
 * which of the four car wheels are selected, and the nut pattern. Every edit is written straight
 * into the shared Global.evbevelOrder, and then Global.evbevelMainWindow.UpdateContinueButton is
 * called so the main window can re-check the order. UpdateTransferValues resets the order and
 * rebuilds the car and wheel buttons through UpdateGui(). UpdateGui(Order) then copies an existing
 * order onto those buttons. The three wheel buttons act as a radio group: choosing one clears the
 * display of the other two and stores its pattern.
 */
using GuideMaster.EVBEVEL;

using Microsoft.Win32;

using SolteLor.ButtonMenu;

using System.ComponentModel;
using System.Windows.Controls;

namespace GuideMaster {
    /// <summary>
    /// Interaktionslogik für EvbevelMenuOrder.xaml
    /// </summary>
    public partial class EvbevelMenuOrder : UserControl {
        /// <summary>
        /// Only the combo handler checks this flag. The text box handlers still write into
        /// Global.evbevelOrder while the constructor runs.
        /// </summary>
        private bool initActive = true;
        /// <summary>
        /// Created by UpdateGui() and replaced on each call; each button shows one nut pattern,
        /// named by its nut count.
        /// </summary>
        private WheelButton wheelButton1;
        private WheelButton wheelButton4;
        private WheelButton wheelButton5;
        /// <summary>
        /// Rebuilt by every UpdateGui() call around the car of whatever order is in
        /// Global.evbevelOrder at that moment.
        /// </summary>
        private CarButton carButton;

        public EvbevelMenuOrder () {
            InitializeComponent ();
            if (DesignerProperties.GetIsInDesignMode (this)) {
                return;
            }

            // Replaces Global.evbevelOrder with a new Order, so building this control discards
            // any order entered before.
            UpdateTransferValues ();
            // Cleared only after the order and buttons exist, so the combo handler ignores
            // selection changes raised during InitializeComponent.
            initActive = false;
        }

        /// <summary>
        /// Needs UpdateGui() to have run first, or the car and wheel buttons are null. Setting the
        /// text boxes and combo fires their handlers, which write the parsed values into
        /// Global.evbevelOrder, not into the passed order.
        /// </summary>
        public void UpdateGui(Order order) {
            MyDebug.MyDbg.WriteLine("UpdatGui - Order");
            // Both values are formatted with the current culture, and the TextChanged handlers
            // parse with double.TryParse in the same culture, so the text round-trips.
            Torque_TextBox.Text = order.torque.ToString();
            Tolerance_TextBox.Text = order.tolerance.ToString();
            // The cast assumes the combo items are in the same order as the
            // Order.WheelChangeMethod values; the combo handler casts the index back the same way.
            HandleWheels_Combo.SelectedIndex = (int)order.changeWheels;
            // The car is cleared first, so only wheels whose selectedWheels entry is true end up
            // Active; the loop reads exactly four entries.
            carButton.Car.Clear();
            for (int i = 0; i < 4; i++) {
                carButton.Car.SetWheel(i, order.selectedWheels[i] ? CarWheel.CarWheelStyle.Active : CarWheel.CarWheelStyle.Neutral);
            }
            MyDebug.MyDbg.WriteLine($"order.wheelType: {order.wheelType}");
            // Mirrors the display of the Button_Click handlers but leaves wheelType and the wheel
            // list of the order unchanged; Unset clears all three patterns, and any other value
            // leaves the display as it is.
            switch (order.wheelType) {
                case Wheel.WheelType.OneNut:
                wheelButton1.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
                wheelButton1.Wheel.RimMode = Wheel.RimModes.Active;
                wheelButton4.Wheel.Clear();
                wheelButton5.Wheel.Clear();
                break;
                case Wheel.WheelType.FourNuts:
                wheelButton4.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
                wheelButton4.Wheel.RimMode = Wheel.RimModes.Active;
                wheelButton1.Wheel.Clear();
                wheelButton5.Wheel.Clear();
                break;
                case Wheel.WheelType.FiveNuts:
                wheelButton5.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
                wheelButton5.Wheel.RimMode = Wheel.RimModes.Active;
                wheelButton1.Wheel.Clear();
                wheelButton4.Wheel.Clear();
                break;
                case Wheel.WheelType.Unset:
                wheelButton1.Wheel.Clear();
                wheelButton4.Wheel.Clear();
                wheelButton5.Wheel.Clear();
                break;
                default:
                break;
            }
        }

        public void UpdateTransferValues() {
            // Other parts of the control read Global.evbevelOrder on every event, so they see the
            // new order from here on.
            Global.evbevelOrder = new Order(); //clear
            UpdateGui();
        }

        public void UpdateGui() {
            // Shows every wheel Active; selectedWheels is written only by CarButton_Click or read
            // by UpdateGui(Order).
            carButton = new CarButton(Global.evbevelOrder.car, CarButton_Click);
            carButton.Car.SetAllWheels(CarWheel.CarWheelStyle.Active);
            CarPanel.Children.Clear();
            CarPanel.Children.Add(carButton);

            // Both panels are emptied before adding, so repeated calls replace the buttons instead
            // of stacking them.
            WheelPanel.Children.Clear();
            wheelButton1 = new WheelButton(Wheel.WheelType.OneNut, 0, Button_Click1);
            WheelPanel.Children.Add(wheelButton1);
            wheelButton4 = new WheelButton(Wheel.WheelType.FourNuts, 0, Button_Click4);
            WheelPanel.Children.Add(wheelButton4);
            wheelButton5 = new WheelButton(Wheel.WheelType.FiveNuts, 0, Button_Click5);
            WheelPanel.Children.Add(wheelButton5);
        }

        private void CarButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            CarButton btn = (CarButton)sender;
            // A click that hits no wheel toggles all wheels, based on wheel 0's style. This branch
            // changes the display and copies the shown styles into selectedWheels.
            if (btn.ClickWheel == null) {
                if (btn.Car.GetWheel(0).Style == CarWheel.CarWheelStyle.Active) {
                    btn.Car.SetAllWheels(CarWheel.CarWheelStyle.Neutral);
                } else {
                    btn.Car.SetAllWheels(CarWheel.CarWheelStyle.Active);
                }
                for (int i = 0; i < 4; i++) {
                    Global.evbevelOrder.selectedWheels[i] = btn.Car.GetWheel(i).Style == CarWheel.CarWheelStyle.Active;
                }
            } else {
                // A click on one wheel removes the car's selection highlight and toggles only that
                // wheel, together with the selectedWheels entry at the wheel's Index.
                carButton.Car.SelectedIndex = -1;
                if (btn.ClickWheel.Style == CarWheel.CarWheelStyle.Neutral) {
                    btn.ClickWheel.Style = CarWheel.CarWheelStyle.Active;
                    Global.evbevelOrder.selectedWheels[btn.ClickWheel.Index] = true;
                } else {
                    btn.ClickWheel.Style = CarWheel.CarWheelStyle.Neutral;
                    Global.evbevelOrder.selectedWheels[btn.ClickWheel.Index] = false;
                }
            }

            // Runs after either branch, so every click lets the main window re-check the order.
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        /// <summary>
        /// Marks this pattern Active and clears the other two, then stores OneNut and calls
        /// AddWheels so the order's wheel list matches the pattern. Button_Click4 and Button_Click5
        /// do the same for their patterns.
        /// </summary>
        private void Button_Click1 (object sender, System.Windows.RoutedEventArgs e) {
            WheelButton btn = (WheelButton)sender;
            btn.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
            btn.Wheel.RimMode = Wheel.RimModes.Active;
            wheelButton4.Wheel.Clear();
            wheelButton5.Wheel.Clear();

            Global.evbevelOrder.wheelType = Wheel.WheelType.OneNut;
            Global.evbevelOrder.AddWheels();
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        /// <summary>
        /// Same steps as Button_Click1, for the four-nut pattern.
        /// </summary>
        private void Button_Click4 (object sender, System.Windows.RoutedEventArgs e) {
            WheelButton btn = (WheelButton)sender;
            btn.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
            btn.Wheel.RimMode = Wheel.RimModes.Active;
            wheelButton1.Wheel.Clear();
            wheelButton5.Wheel.Clear();

            Global.evbevelOrder.wheelType = Wheel.WheelType.FourNuts;
            Global.evbevelOrder.AddWheels();
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        /// <summary>
        /// Same steps as Button_Click1, for the five-nut pattern.
        /// </summary>
        private void Button_Click5 (object sender, System.Windows.RoutedEventArgs e) {
            WheelButton btn = (WheelButton)sender;
            btn.Wheel.SetAllNuts(WheelNut.NutStyle.Neutral);
            btn.Wheel.RimMode = Wheel.RimModes.Active;
            wheelButton1.Wheel.Clear();
            wheelButton4.Wheel.Clear();

            Global.evbevelOrder.wheelType = Wheel.WheelType.FiveNuts;
            Global.evbevelOrder.AddWheels();
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        private void HandleWheels_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (initActive) {
                return;
            }

            ComboBox box = (ComboBox)sender;
            // The selected index becomes the enum value directly, e.g. index 1 stores the enum
            // member with value 1.
            Global.evbevelOrder.changeWheels = (Order.WheelChangeMethod)box.SelectedIndex;
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        private void Torque_TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Empty or unparseable text stores 0; "abc", for example, sets torque to 0. No range
            // is checked here.
            bool success = double.TryParse(Torque_TextBox.Text, out double result);
            Global.evbevelOrder.torque = success ? result : 0;
            Global.evbevelMainWindow.UpdateContinueButton();
        }

        private void Tolerance_TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Same rule as the torque box: failed parsing stores 0.
            bool success = double.TryParse(Tolerance_TextBox.Text, out double result);
            Global.evbevelOrder.tolerance = success ? result : 0;
            Global.evbevelMainWindow.UpdateContinueButton();
        }
    }
}
