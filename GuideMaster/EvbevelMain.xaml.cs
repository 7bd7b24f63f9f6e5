using SolteLor;
using SolteLor.ButtonMenu;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for EvbevelMain.xaml
    /// </summary>
    public partial class EvbevelMain : Window
    {
        // Wichtige Initialisierung, Global Objekte werden gesetzt
        public EvbevelMain()
        {
            Global.evbevelMainWindow = this;
            Global.evbevelButtonMenu = new ButtonMenu<EvbevelMenuNumbers>();
            InitializeComponent();
            ButtonMenu_Grid.Visibility = Visibility.Hidden;
            //EvbevelImage
            Company_Logo.Source = Global.currentEvbeVelSkin.LogoImage.Source;
            Company_Logo.Height = Global.currentEvbeVelSkin.LogoImage.Height;

            //Background
            MainGrid.Background = Global.currentEvbeVelSkin.BackgroundImageBrush;

            //Icon
            Global.evbevelMainWindow.Icon = Global.currentEvbeVelSkin.ProgramIcon;

            //Wheel Size
            WheelButton.DefaultSize = 100;


            UpdateGui();

        }

        /// <summary>
        /// Funktion: ContinueButton wird "freigeschalten", wenn alle Parameter gestetzt wurden
        /// </summary>
        public void UpdateContinueButton()
        {
            UpdateContinueButton(Global.evbevelOrder.IsValid());
        }

        /// <summary>
        /// Funktion: Continue Button wird freigeschaltet
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="visible"></param>
        public void UpdateContinueButton(bool enable, bool visible = true)
        {
            Continue_Button.IsEnabled = enable;
            Continue_Button.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Funktion: Auftrag wird auf Default gesetzt, Menu auf Menu 0
        /// </summary>
        private void NewOrder_Click(object sender, RoutedEventArgs e)
        {
            Global.evbevelOrder = new EVBEVEL.Order();
            Global.evbevelOrder.AddWheels();
            Global.evbevelButtonMenu.SelectedMenu = EvbevelMenuNumbers.Order;
            UpdateGui();
        }

        /// <summary>
        /// Funktion: Gui wird aktualisiert, alle Texte werden gesetzt
        /// </summary>
        private void UpdateGui()
        {
            if (Global.evbevelButtonMenu.GetMenu(EvbevelMenuNumbers.Order) is EvbevelMenuOrder evbevelMenuOrder)
            {
                evbevelMenuOrder.UpdateGui(Global.evbevelOrder);
            }
            Kennzeichen_TextBox.Text = Global.evbevelOrder.licensePlate;
            Worker_TextBox.Text = Global.evbevelOrder.workerName;

            UpdateContinueButton();
        }

        /// <summary>
        /// Funktion: Beim klicken des Continue Buttons, wird das nächste Menu ausgewählt 
        /// </summary>
        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            Global.evbevelButtonMenu.SelectedMenu++;
        }
        /// <summary>
        /// Funktion: Fenster wird geschlossen und Anwendung wird beededet
        /// </summary>
        private void EVBEVEL_Window_Closed(object sender, EventArgs e)
        {
            Global.evbevelMainWindow = null;
            Application.Current.Shutdown();//Wichtig! Ansonsten bleibt Applikation im Hintergrund bestehen
        }
        /// <summary>
        /// Funktion: Window wird zum ersten mal erstellt.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            MyDebug.MyDbg.WriteLine($"Window_ContentRendered: {sender}");
            CreateNewButtonMenu();
        }

        /// <summary>
        /// Funktion: Menuebuttons werden erstellt
        /// </summary>
        private void CreateNewButtonMenu()
        {
            Global.evbevelButtonMenu.SetTextMenu(EvbevelMenuNumbers.Order, "Auftrag", EvbevelGuiOrder);
            Global.evbevelButtonMenu.SetTextMenu(EvbevelMenuNumbers.Check, "Prüfung", EvbevelGuiCheck);
            Global.evbevelButtonMenu.SetTextMenu(EvbevelMenuNumbers.Change, "Wechsel", EvbevelGuiChange);
            Global.evbevelButtonMenu.SetTextMenu(EvbevelMenuNumbers.Tightening, "Anzug", EvbevelGuiTighten);
            Global.evbevelButtonMenu.SetTextMenu(EvbevelMenuNumbers.Certificate, "Zertifikat", EvbevelGuiCertify);

            Global.evbevelButtonMenu.ButtonBrushSelected = Misc.MixBrushes(Global.currentEvbeVelSkin.MajorBrush, Brushes.White, 80);
            Global.evbevelButtonMenu.ButtonBrushHighlight = Misc.MixBrushes(Global.currentEvbeVelSkin.MajorBrush, Brushes.White, 60);

            Global.evbevelButtonMenu.ButtonBrushSelected.Opacity = 0.8;
            Global.evbevelButtonMenu.ButtonBrushHighlight.Opacity = 0.8;
            Global.evbevelButtonMenu.ButtonBrushNotSelected.Opacity = 0.8;

            Global.evbevelButtonMenu.HighlightSelectedButton = true;
            Global.evbevelButtonMenu.TextWeight = FontWeights.Bold;
            Global.evbevelButtonMenu.TextBrushSelected = Global.currentEvbeVelSkin.MajorBrush;
            Global.evbevelButtonMenu.TextBrushNotSelected = Brushes.Black;
            Global.evbevelButtonMenu.HorizontalMargin = 0;
            Global.evbevelButtonMenu.BorderThickness = 0;

            Global.evbevelButtonMenu.CreateMenu(ButtonMenu_Grid);
            ButtonMenu_Grid.Visibility = Visibility.Visible;

            Global.evbevelButtonMenu.SelectedMenu = EvbevelMenuNumbers.None;
            Global.evbevelButtonMenu.SelectedMenu = EvbevelMenuNumbers.Order;
        }


        /// <summary>
        /// Funktion: Wird im Auftrag Menu das Kennzeichen eingegeben, wird diese dem Auftrag zugeordnet 
        /// </summary>
        private void Kennzeichen_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Global.evbevelOrder.licensePlate = textBox.Text;
            UpdateContinueButton();
        }
        /// <summary>
        /// Funktion: Wird im Auftrag Menu der Name des Monteurs eingegeben, wird diese dem Auftrag zugeordnet
        /// </summary>
        private void Monteur_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Global.evbevelOrder.workerName = textBox.Text;
            UpdateContinueButton();
        }
    }
}
