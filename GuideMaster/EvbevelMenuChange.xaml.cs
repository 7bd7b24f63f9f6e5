using SolteLor;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GuideMaster
{
    public partial class EvbevelMenuChange : UserControl
    {
        #region MenuMake
        /// <summary>
        /// Stays true until the constructor finishes, so menu entries raised during construction
        /// are ignored.
        /// </summary>
        private bool initActive;
        private WheelButton wheelButton;
        private CarButton carButton;
        /// <summary>
        /// Funktion: Wird beim ersten Laden des Fensters initialisiert
        /// </summary>
        public EvbevelMenuChange()
        {
            initActive = true;
            InitializeComponent();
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
            // The subscription happens before carButton exists. The initActive guard in
            // EnteredThisMenu keeps an entry raised during construction from using a null
            // carButton.
            Global.evbevelButtonMenu[EvbevelMenuNumbers.Change].EnterMenu += EnteredThisMenu;

            carButton = new CarButton(0, CarButton_Click);
            // Each call adds another car button to the panel, but only the newest one is kept in
            // carButton.
            CarPanel.Children.Add(carButton);
        }

        #endregion

        /// <summary>
        /// Funktion: Toggle auf false setzen, Continue BTM deaktivieren, Carbutton in der Default mäsigen position anzeigen + BotWheel Menu anzeigen)
        /// </summary>
        private void EnteredThisMenu(object sender, SolteLor.ButtonMenu.MenuChangeInfo<EvbevelMenuNumbers> mci)
        {
            if (initActive) { return; }
            MyDebug.MyDbg.WriteLine("EnteredThisMenu Change");
            // Every entry clears the three confirmations and disables Continue, so the user must
            // confirm again on each visit.
            CheckBox1.IsChecked = false;
            CheckBox2.IsChecked = false;
            CheckBox3.IsChecked = false;
            Global.evbevelMainWindow.UpdateContinueButton(false);


            for (int i = 0; i < 4; i++)
            {
                // selectedWheels needs at least four entries. Selected wheels start Active and all
                // others Neutral.
                carButton.Car.SetWheel(i, Global.evbevelOrder.selectedWheels[i] ? CarWheel.CarWheelStyle.Active : CarWheel.CarWheelStyle.Neutral);
            }

            // If F7 or F8 is held on entry, all boxes are pre-checked, all four wheels turn green
            // (including unselected ones), and Continue is enabled.
            if (Keyboard.IsKeyDown(Key.F7) || Keyboard.IsKeyDown(Key.F8))
            {
                CheckBox1.IsChecked = true;
                CheckBox2.IsChecked = true;
                CheckBox3.IsChecked = true;
                carButton.Car.SetAllWheels(CarWheel.CarWheelStyle.Green);
                Global.evbevelMainWindow.UpdateContinueButton();
            }

            // A new wheel button is built on every entry so a changed wheelType shows. Clearing
            // the panel keeps only one.
            wheelButton = new WheelButton(Global.evbevelOrder.wheelType);
            wheelButton.Wheel.AddLines();
            WheelPanel.Children.Clear();
            WheelPanel.Children.Add(wheelButton);
        }
        /// <summary>
        /// Funktion: Wird der CarButton im Change Menu gedrückt, so werden alle Wheels aktiv gesetzt, wenn eins aktiv ist, so sind alle "neutral"
        /// Ausnahme: ChangeMethod == Together, im letzten Menu wurde diese Änderung nicht übernommen
        /// </summary>
        private void CarButton_Click(object sender, RoutedEventArgs e)
        {
            // With Together, clicks change nothing, and the selection stays as set on entry.
            if (Global.evbevelOrder.changeWheels == EVBEVEL.Order.WheelChangeMethod.Together)
            {
                return;
            }

            CarButton button = (CarButton)sender;
            if (button.ClickWheel == null)
            {
                // A click outside any wheel toggles all wheels based on wheel 0. If wheel 0 is
                // Active, all go Neutral. Otherwise, including Green, Red or no wheel 0, all go
                // Active.
                CarWheel wheel() => button.Car.GetWheel(0);
                if (wheel()?.Style == CarWheel.CarWheelStyle.Active)
                {
                    button.Car.SetAllWheels(CarWheel.CarWheelStyle.Neutral);
                }
                else
                {
                    button.Car.SetAllWheels(CarWheel.CarWheelStyle.Active);
                }


            }
            else
            {
                // A single wheel toggles between Active and Neutral. A Green or Red wheel becomes
                // Active.
                if (button.ClickWheel.Style == CarWheel.CarWheelStyle.Active)
                {
                    button.ClickWheel.Style = CarWheel.CarWheelStyle.Neutral;
                }
                else
                {
                    button.ClickWheel.Style = CarWheel.CarWheelStyle.Active;
                }
            }
        }

        /// <summary>
        /// Funktion: Checkboxen, die aktualisiert werden, da alle Checkboxen aktiv sein müssen, damit der Continue Button freigeschaltet wird
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws on an indeterminate (null) state, so the boxes must be
            // two-state.
            bool allChecked = CheckBox1.IsChecked.Value && CheckBox2.IsChecked.Value && CheckBox3.IsChecked.Value;
            MyDebug.MyDbg.WriteLine($"allChecked: {allChecked}");
            for (int i = 0; i < 4; i++)
            {
                CarWheel wheel = carButton.Car.GetWheel(i);
                // Neutral wheels stay untouched. Every other wheel turns Green when all boxes are
                // checked and Red otherwise.
                if (wheel.Style != CarWheel.CarWheelStyle.Neutral)
                {
                    wheel.Style = allChecked ? CarWheel.CarWheelStyle.Green : CarWheel.CarWheelStyle.Red;
                }
            }
            // Continue depends only on the boxes, not on which wheels are selected.
            Global.evbevelMainWindow.UpdateContinueButton(allChecked);

        }
    }
}
