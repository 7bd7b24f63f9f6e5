/*
 * Guides the tightening of the nuts in the current order, wheel by wheel, and shows each result on
 * a car graphic and a wheel graphic. Entering the tightening menu resets the display and a per-nut
 * result table. The start button then connects the device, builds a one-element sequence for a
 * chosen tool and starts an Execution. The Execution's callbacks are passed to the UI thread
 * through the dispatcher. Each finished tightening carries a batch count, which
 * SetGuiFromTighteningStep turns into a wheel and nut position, colouring the nut and, at the end
 * of a wheel or car, the wheel and the car background. Simulation buttons feed the same method
 * with a local step counter.
 */
using GuideMaster.EVBEVEL;

using SolteLor.ButtonMenu;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuideMaster {

    /// <summary>
    /// Interaktionslogik für EvbevelMenuTighten.xaml
    /// </summary>
    public partial class EvbevelMenuTighten : UserControl {
        /// <summary>
        /// Set to false at the end of the constructor; EnteredThisMenu ignores menu events while it
        /// is true.
        /// </summary>
        private readonly bool initActive = true;
        private CarButton carButton;
        private bool tighteningInProgress = false;
        /// <summary>
        /// Next step passed in by the simulation buttons; reset to 0 each time the menu is entered.
        /// </summary>
        private int simTighteningStep = 0;

        /// <summary>
        /// Holds NutsPerCar entries indexed by nut number; each entry's values and statusList are
        /// indexed by wheel position.
        /// </summary>
        private List<TighteningResult> tighteningResultList;
        /// <summary>
        /// Rebuilt by PrepareTighten and handed to the Execution as its sequence.
        /// </summary>
        private ObservableCollection<SequenceElement> observableSequenceElementList;
        /// <summary>
        /// Non-null while a run exists; TighteningStop sets it back to null.
        /// </summary>
        private Execution execution;

        public EvbevelMenuTighten () {
            InitializeComponent ();
            if (DesignerProperties.GetIsInDesignMode (this)) {
                return;
            }

            UpdateTransferValues ();
            initActive = false;
        }

        public void UpdateTransferValues () {
            // Each call adds one more EnterMenu subscription and one more car button to CarPanel.
            Global.evbevelButtonMenu[EvbevelMenuNumbers.Tightening].EnterMenu += EnteredThisMenu;

            carButton = new CarButton(0, CarButton_Click);
            CarPanel.Children.Add(carButton);
        }

        private void EnteredThisMenu(object sender, MenuChangeInfo<EvbevelMenuNumbers> mci) {
            if (initActive) {
                return;
            }

            // Without wheels, which are filled by AddWheels when a nut pattern is chosen, nothing
            // below can be drawn.
            if (Global.evbevelOrder.wheels == null) {
                return; // problematic
            }

            MyDebug.MyDbg.WriteLine("EnteredThisMenu Tighten");

            // Both the simulation counter and the result table start over, so re-entering the menu
            // begins a fresh car.
            simTighteningStep = 0;
            InitTighteningResultList();
            Status_TextBlock.Text = "";

            Global.evbevelMainWindow.UpdateContinueButton(false, true);
            tighteningInProgress = true;

            // car
            carButton.Car.Clear();
            // Only selected wheels are shown Active; the others stay Neutral.
            for (int i = 0; i < Global.evbevelOrder.selectedWheels.Length; i ++) {
                carButton.Car.SetWheel(i, Global.evbevelOrder.selectedWheels[i] ? CarWheel.CarWheelStyle.Active : CarWheel.CarWheelStyle.Neutral);
            }

            // first active wheel
            currentWheelNumber = Global.evbevelOrder.GetFirstSelectedWheelNumber();
            carButton.Car.SelectedIndex = currentWheelNumber;

            // wheel
            Wheel currentWheel = Global.evbevelOrder.wheels[0];
            WheelPanel.Children.Clear();
            WheelPanel.Children.Add(new WheelButton(currentWheel));
            currentWheel.Clear();
            // The first nut of the wheel in its tightening order becomes the Active one.
            currentNutNumber = currentWheel.GetFirstNutNumber();
            currentWheel.SetNut(currentNutNumber, WheelNut.NutStyle.Active);

            // Ctrl held: mark the whole car as done
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                carButton.Car.Clear();
                carButton.Car.SetAllWheels(CarWheel.CarWheelStyle.Green);
                carButton.Car.SelectedIndex = -1;
                carButton.Car.SetBackground(Brushes.Lime);
                currentWheel.Clear();
                Global.evbevelMainWindow.UpdateContinueButton(true, true);
                return;
            }

            // Redraws from the first selected wheel, replacing the wheel button added above.
            SetGuiFromTighteningStep(-1, 0, ResultStatus.Unset);
        }

        /// <summary>
        /// Only the display changes here; the order is never written. A wheel click highlights that
        /// wheel only if the order selects it.
        /// </summary>
        private void CarButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            CarButton btn = (CarButton)sender;
            if (btn.ClickWheel == null) {
                if (btn.Car.GetWheel(0).Style == CarWheel.CarWheelStyle.Active) {
                    btn.Car.SetAllWheels(CarWheel.CarWheelStyle.Neutral);
                } else {
                    btn.Car.SetAllWheels(CarWheel.CarWheelStyle.Active);
                }
            } else if (Global.evbevelOrder.selectedWheels[btn.ClickWheel.Index]) {
                    btn.Car.SelectedIndex = btn.ClickWheel.Index;
            }
        }

        /// <summary>
        /// Builds a single-element sequence and returns false when no tool is available. The torque
        /// window is torque ± torque·tolerance/100, e.g. torque 120 and tolerance 5 give 114 to 126
        /// Nm. BatchSize is NutsPerCar, so the batch count runs through every nut of the car.
        /// </summary>
        public bool PrepareTighten () {
            observableSequenceElementList = new ObservableCollection<SequenceElement> ();

            // Fill in values:
            GmTightening tightening = new GmTightening {
                Name = Global.currentEvbeVelSkin.TighteningName,
                BatchSize = Global.evbevelOrder.NutsPerCar,
                tighteningType = GmTightening.GmTighteningType.Tightening,
                TorqueTarget = Global.evbevelOrder.torque,
                TorqueMin = Global.evbevelOrder.torque - Global.evbevelOrder.torque * Global.evbevelOrder.tolerance / 100,
                TorqueMax = Global.evbevelOrder.torque + Global.evbevelOrder.torque * Global.evbevelOrder.tolerance / 100,
                Mode = MeasureMode.GmMeasureMode.Click,
                Type = MeasureType.GmMeasureType.JNT,
                Unit = MeasureUnit.GmUnit.Nm
            };

            // Find first gm tool
            GmTool gmTool = null;
            // Picks the first tool whose upper-cased name contains one of four fixed substrings,
            // otherwise the first tool in the list; a null or empty list leaves gmTool null.
            if (Global.gmToolRepository.observableGmToolList != null && Global.gmToolRepository.observableGmToolList.Count > 0) {
                gmTool = Global.gmToolRepository.observableGmToolList.FirstOrDefault(t => t.Name.ToUpper().Contains ("EVBEVEL")
                                                                                  || t.Name.ToUpper().Contains("BOSCH")
                                                                                  || t.Name.ToUpper().Contains ("PORSCHE")
                                                                                  || t.Name.ToUpper().Contains("ZUKUNFT"));
                if (gmTool == null) {
                    gmTool = Global.gmToolRepository.observableGmToolList[0];
                }
            }

            if (gmTool == null) {
                return false;
            }

            tightening.ToolRef = gmTool.Id;
            SE_Tightening seTightening = new SE_Tightening ();

            seTightening.Number = 1;
            seTightening.ToolId = gmTool.Id;
            seTightening.Tightening = tightening;
            seTightening.NewStatus = new ExtendedStatus ();

            observableSequenceElementList.Add (seTightening);

            return true;
        }

        /// <summary>
        /// Steps run in order: reset the display, register the static callbacks, connect, prepare,
        /// create and start. The first failure shows a status text and returns, with the callbacks
        /// still registered.
        /// </summary>
        private void TightenStart_Click (object sender, System.Windows.RoutedEventArgs e) {
            SetStatus("Start");
            InitTighteningResultList ();
            SetGuiFromTighteningStep(-1, 0, ResultStatus.Unset);

            Execution.statusCallbackDelegate = StatusCallback;
            Execution.tighteningDoneCallbackDelegate = TighteningDoneCallback;

            if (!Global.menuDevices.ConnectDevice()) {
                SetStatus("keine Verbindung");
                return;
            }

            if (!PrepareTighten()) {
                SetStatus("Vorbereitung schlug fehl");
                return;
            }

            execution = new Execution (null, observableSequenceElementList);
            if (!execution.Start ()) {
                SetStatus ("Ausführung schlug fehl");
                return;
            }

            SetStatus("Los geht's");
        }

        private void TightenStop_Click (object sender, System.Windows.RoutedEventArgs e) {
            TighteningStop(true);
            SetStatus("Abbruch");
        }

        /// <summary>
        /// The static callbacks are cleared first, so no further result reaches this control. The
        /// device is disconnected only when the stop succeeds, and verbose only controls the status
        /// texts.
        /// </summary>
        private void TighteningStop(bool verbose) {
            Execution.statusCallbackDelegate = null;
            Execution.tighteningDoneCallbackDelegate = null;

            if (execution == null) {
                if (verbose) {
                    SetStatus("Ausführung läuft nicht");
                }
                return;
            }

            bool success = execution.Stop (false);
            // Cleared even after a failed stop, so a second call reports that nothing is running.
            execution = null;

            if (!success) {
                if (verbose) {
                    SetStatus("Stopp schlug fehl");
                }
                return;
            }

            Global.menuDevices.DisconnectDevice();
        }

        /// <summary>
        /// One fresh entry per nut of the car, so stored values never carry over from the previous
        /// car.
        /// </summary>
        private void InitTighteningResultList() {
            tighteningResultList = new List<TighteningResult>();
            for (int i = 0; i < Global.evbevelOrder.NutsPerCar; i++) {
                tighteningResultList.Add(new TighteningResult());
            }
        }

        private void TighteningDoneCallback(int batchCount, GmTightening tightening, GmTool tool, ResultStatus status, decimal presentTorque, decimal presentAngle) {
            MyDebug.MyDbg.WriteLine($"### TighteningDoneCallback({batchCount})");

            // BeginInvoke queues the update on the UI thread and returns at once; batchCount is
            // used directly as the step.
            Status_TextBlock.Dispatcher.BeginInvoke(new StatusDelegate(() => {
                Status_TextBlock.Text = "Montage fertig";
                SetGuiFromTighteningStep(batchCount, (double)presentTorque, status);
            }));

            MyDebug.MyDbg.WriteLine($"### TighteningDoneCallback() done");
        }

        /// <summary>
        /// Concrete delegate type that lets the lambdas be passed to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void StatusDelegate();

        /// <summary>
        /// Set by EnteredThisMenu to the first selected wheel and its first nut.
        /// </summary>
        private int currentWheelNumber = -1;
        private int currentNutNumber = -1;

        /// <summary>
        /// A negative step resets the display to the first nut of the first selected wheel. Otherwise a step is
        /// split into wheel and nut position; with 5 nuts, step 7 is nut position 2 on the second
        /// selected wheel.
        /// </summary>
        private void SetGuiFromTighteningStep(int step, double torque, ResultStatus status) {
            Wheel wheel;
            List<Wheel> wheelList = Global.evbevelOrder.wheels;
            MyDebug.MyDbg.WriteLine($"SetGuiFromTighteningStep(step: {step}, torque: {torque}, status: {status}");
            if (step < 0) {
                wheel = wheelList[Global.evbevelOrder.GetFirstSelectedWheelNumber()];
                WheelPanel.Children.Clear();
                WheelPanel.Children.Add(new WheelButton(wheel));
                wheel.Clear();
                wheel.SetNut(wheel.GetNutNumber(0), WheelNut.NutStyle.Active);
                carButton.Car.SelectedIndex = Global.evbevelOrder.GetFirstSelectedWheelNumber();
                return;
            }

            // Every wheel in the list is taken to have the nut count of the first wheel.
            int nuts = wheelList[0].Nuts;

            // Indices of the selected wheels in order; step / nuts counts through them.
            int[] selectedWheelIndices = Enumerable.Range(0, 4).Where(i => Global.evbevelOrder.selectedWheels[i]).ToArray();
            // Example with 4 nuts and only wheels 1 and 3 selected: step 5 gives nut index 1 and
            // selectedWheelIndices[1] = 3.
            int currentNutIndex = step % nuts;
            // 4 marks a step past the last selected wheel.
            int currentWheelIndex = step / nuts < selectedWheelIndices.Length ? selectedWheelIndices[step / nuts] : 4;

            MyDebug.MyDbg.WriteLine($"  nuts: {nuts}, currentNutIndex: {currentNutIndex}, currentWheelIndex: {currentWheelIndex}");

            // Steps past the selected wheels (from 20 on with 5 nuts and four wheels) are ignored.
            if (currentWheelIndex > 3) {
                return;
            }

            wheel = wheelList[currentWheelIndex];
            carButton.Car.SelectedIndex = currentWheelIndex;
            // The nut index is the position in the wheel's tightening order; GetNutNumber maps it
            // to the nut, and results are stored by nut number.
            int currentNutNumber = wheel.GetNutNumber(currentNutIndex);
            tighteningResultList[currentNutNumber].values[currentWheelIndex] = torque;
            tighteningResultList[currentNutNumber].statusList[currentWheelIndex] = status;
            // The first nut of a wheel clears that wheel's display and puts its button into the
            // panel.
            if (currentNutIndex == 0) {
                wheel.Clear();
                WheelPanel.Children.Clear();
                WheelPanel.Children.Add(new WheelButton(wheel));
            }

            wheel.wheelNuts[currentNutNumber].Torque = torque;
            wheel.wheelNuts[currentNutNumber].Status = status;
            wheel.SetNut(currentNutNumber, status == ResultStatus.Pass ? WheelNut.NutStyle.Green : WheelNut.NutStyle.Red);

            // Not yet the last nut: the next nut in order becomes Active, and the method returns.
            if (currentNutIndex + 1 < nuts) {
                wheel.SetNut(wheel.GetNutNumber(currentNutIndex + 1), WheelNut.NutStyle.Active);
                return;
            }

            // Last nut of the wheel: the car wheel turns Green only if all its nuts passed.
            carButton.Car.SetWheel(GetWheelStyleFromAllNuts(wheel));
            wheel.Clear();
            WheelPanel.Children.Clear();
            WheelPanel.Children.Add(new WheelButton(wheel));
            wheel.SetNut(wheel.GetNutNumber(0), WheelNut.NutStyle.Active);
            // With 5 nuts, step 4 selects the second selected wheel; past the last one, 4 ends the car.
            carButton.Car.SelectedIndex = (step + 1) / nuts < selectedWheelIndices.Length ? selectedWheelIndices[(step + 1) / nuts] : 4;

            // Past the last selected wheel: colour the car background, allow continuing, and stop
            // the run without status texts.
            if (carButton.Car.SelectedIndex > 3) {
                wheel.Clear();
                carButton.Car.SetBackground(GetCarBackgroundFromAllWheels());
                Global.evbevelMainWindow.UpdateContinueButton(true, true);
                MyDebug.MyDbg.WriteLine("Car done");
                TighteningStop(false);
                MyDebug.MyDbg.WriteLine("execution stopped");
            }
        }

        private Brush GetCarBackgroundFromAllWheels() {
            CarWheel wheel = carButton.Car.carWheels.FirstOrDefault(w => w.Style != CarWheel.CarWheelStyle.Green && w.Style != CarWheel.CarWheelStyle.Neutral);
            // Lime only when every selected car wheel is Green (unselected ones stay Neutral), otherwise Red.
            return wheel == null ? Brushes.Lime : Brushes.Red;
        }

        /// <summary>
        /// Any nut that is not Green, whether Red, Active or Neutral, makes the wheel Red.
        /// </summary>
        private CarWheel.CarWheelStyle GetWheelStyleFromAllNuts(Wheel wheel) {
            WheelNut wheelNut = wheel.wheelNuts.FirstOrDefault(n => n.Style != WheelNut.NutStyle.Green);
            return wheelNut == null ? CarWheel.CarWheelStyle.Green : CarWheel.CarWheelStyle.Red;
        }

        private void TightenSimPass_Click (object sender, System.Windows.RoutedEventArgs e) {
            // A passing simulated step uses the target torque itself.
            SetGuiFromTighteningStep(simTighteningStep, Global.evbevelOrder.torque, ResultStatus.Pass);
            simTighteningStep++;
        }

        private void TightenSimFail_Click (object sender, System.Windows.RoutedEventArgs e) {
            // The failing torque is torque·(1 + 1.5·tolerance/100), e.g. 100 Nm with 10 % gives
            // 115 Nm, above the 110 Nm maximum.
            SetGuiFromTighteningStep(simTighteningStep, Global.evbevelOrder.torque + Global.evbevelOrder.torque * Global.evbevelOrder.tolerance * 1.5d/ 100, ResultStatus.Fail);
            simTighteningStep++;
        }

        private void StatusCallback (ExtendedStatus extStat) {
            MyDebug.MyDbg.WriteLine("### StatusCallback(" + extStat.TotalText + ")");

            // Only the text changes, on the UI thread; the display of the steps is left untouched.
            Status_TextBlock.Dispatcher.BeginInvoke(new StatusDelegate(() => {
                Status_TextBlock.Text = extStat.TotalText;
            }));
            MyDebug.MyDbg.WriteLine("### StatusCallback() done");
        }

        /// <summary>
        /// Sets the text directly, so it is called only from handlers that already run on the UI
        /// thread.
        /// </summary>
        private void SetStatus(string text) {
            Status_TextBlock.Text = text;
        }
    }
}
