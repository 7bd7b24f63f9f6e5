/*
 * Draws a status icon on a supplied canvas. A base image, styled by type, sits under red, green
 * and cross overlays, all centred on a canvas grown to fit the largest of them. Update shows the
 * red or green overlay and restarts a one-shot timer that hides both overlays after VisibleTime
 * milliseconds. Because that timer fires off the UI thread, every overlay change goes through the
 * window's Dispatcher. The enabled state dims the base image and can show the cross, and in Window
 * mode it follows the window's activation.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SolteLor {

    public class Indicator {
        public enum Types {
            /// <summary>
            /// Barcode gets 2, and TransferToMid shares 1 with Transfer, so the constructor's
            /// switch gives it the transfer style.
            /// </summary>
            Transfer =1,
            Barcode,
            TransferToMid = Transfer,
        }
        public enum EnableModes {
            /// <summary>
            /// Manually leaves IsEnabled to the caller, Window makes it follow window activation,
            /// and the other two members are aliases of these values.
            /// </summary>
            Manually = 0,
            Window,
            ModeBarcode = Window,
            ModeEnable = Manually,
        }
        private bool isEnabled;
        private bool isVisible;
        public int VisibleTime { get; set; }
        public EnableModes EnableMode{ get; set; }
        public bool ShowDisabledCross { get; set; }
        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                isEnabled = value;
                // A disabled icon stays drawn at a quarter of its opacity instead of disappearing.
                baseImage.Opacity = isEnabled ? 1 : 0.25;
                // The cross is worked out only here, using the isVisible value at the moment
                // IsEnabled is assigned; the IsVisible setter does not recompute it.
                imageCross.Visibility = (!isEnabled && isVisible && ShowDisabledCross) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool IsVisible {
            get {
                return isVisible;
            }
            set {
                isVisible = value;
                baseCanvas.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Created lazily by the first Update and then reused for every later one.
        /// </summary>
        private Timer timer = null;
        private readonly Window mainWindow;
        private readonly Canvas baseCanvas;
        private readonly Image baseImage;
        private readonly Image imageRed;
        private readonly Image imageGreen;
        private readonly Image imageCross;
        private readonly Types indicatorType;
        /// <param name="type">Type of icon</param>
        /// <param name="window">Window class</param>
        public Indicator(Types type, Window window, Canvas canvas) {
            indicatorType = type;
            mainWindow = window;
            baseCanvas = canvas;
            baseCanvas.Background = Brushes.Transparent;
            // The indicator owns the canvas, so any existing content is removed.
            baseCanvas.Children.Clear();
            // Milliseconds; the timer reads this only when it is created, so it must be set before
            // the first Update.
            VisibleTime = 2 * 1000;
            // The styles must be merged before the resource lookups below, or the indexer finds no
            // entries.
            AddStyles();
            baseImage = new Image();
            switch (indicatorType) {
                case Types.Transfer:  baseImage.Style = (Style)Application.Current.Resources["IndicatorImageTransfer"];  break;
                case Types.Barcode:   baseImage.Style = (Style)Application.Current.Resources["IndicatorImageBarcode"];  break;
                default: baseImage.Style = null;  break;
            }
            // The overlays use z-index 1, so they draw above the base image at 0.
            Panel.SetZIndex(baseImage, 0);
            baseImage.Visibility = Visibility.Visible;
            baseCanvas.Children.Add(baseImage);
            imageRed = new Image();
            imageRed.Style = (Style)Application.Current.Resources["IndicatorImageRed"];
            Panel.SetZIndex(imageRed, 1);
            imageRed.Visibility = Visibility.Hidden;
            baseCanvas.Children.Add(imageRed);
            imageGreen = new Image();
            imageGreen.Style = (Style)Application.Current.Resources["IndicatorImageGreen"];
            Panel.SetZIndex(imageGreen, 1);
            imageGreen.Visibility = Visibility.Hidden;
            baseCanvas.Children.Add(imageGreen);
            imageCross = new Image();
            imageCross.Style = (Style)Application.Current.Resources["IndicatorImageCross"];
            Panel.SetZIndex(imageCross, 1);
            imageCross.Visibility = Visibility.Visible;
            baseCanvas.Children.Add(imageCross);
            // Runs after the styles are applied, because the sizes it compares come from the image
            // widths and heights.
            UpdateSizes(canvas, baseImage, imageRed, imageGreen, imageCross);
            window.Activated += WindowActiveChanged;
            window.Deactivated += WindowActiveChanged;
            // IsEnabled is assigned while isVisible is still false, so the cross starts hidden.
            IsEnabled = true;
            IsVisible = true;
        }

        private void WindowActiveChanged(object sender, EventArgs e) {
            Window window = (System.Windows.Window)sender;
            if(EnableMode == EnableModes.Window) {
                // In Window mode, both Activated and Deactivated land here, and the icon is
                // enabled exactly while the window is active.
                IsEnabled = window.IsActive;
            }

        }

        private void AddStyles() {
            Uri uri = new Uri("SolteLor;component/Styles/Indicator.xaml", UriKind.Relative);
            ResourceDictionary dict = new ResourceDictionary() { Source = uri };
            // Several indicators may be constructed, and this check keeps the dictionary from
            // being merged more than once.
            if (Application.Current.Resources.MergedDictionaries.Any(d => d.Source == uri)) {
                // Styles already loaded;
                return;
            }
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }
        public void Update(bool success, [CallerMemberName] String propertyName = "") {
            if (success) {
                // On success, green is shown and red is hidden; on failure, the reverse.
                SetImageVisibilityViaDispatcher(Visibility.Hidden, Visibility.Visible);
            } else {
                SetImageVisibilityViaDispatcher(Visibility.Visible, Visibility.Hidden);
            }
            // Restarting the timer on each call keeps the overlay visible for VisibleTime after
            // the most recent call.
            BarcodeIndicatorTimer();
        }
        /// <summary>
        /// Kanvas und Bilder in Mitte zentrieren und Kanvas an Bildgrösse angleichen
        /// </summary>
        /// <param name="canvas"> Canvas zentrieren</param>
        private void UpdateSizes(Canvas canvas, Image main, Image red, Image green, Image cross) {
            double width = 0;
            double height = 0;
            //Grösste Breite und Höhe von allen verwenden
            width = Math.Max(canvas.Width, main.Width);
            width = Math.Max(width, red.Width);
            width = Math.Max(width, green.Width);
            width = Math.Max(width, cross.Width);
            height = Math.Max(canvas.Height, main.Height);
            height = Math.Max(height, red.Height);
            height = Math.Max(height, green.Height);
            height = Math.Max(height, cross.Height);
            //Canvas in Grösse anpassen
            canvas.Width = width;
            canvas.Height = height;
            // Alle zentrieren
            Center(canvas, main);
            Center(canvas, red);
            Center(canvas, green);
            Center(canvas, cross);
        }
        private void Center(Canvas canvas, Image image) {
            // Places the image's top-left corner so that it is centred; a 32-wide image on a
            // 40-wide canvas gets left 4.
            Canvas.SetLeft(image, (canvas.Width - image.Width) / 2);
            Canvas.SetTop(image, (canvas.Height - image.Height) / 2);
        }
        private void BarcodeIndicatorTimer() {
            if (timer == null) {
                timer = new Timer();
                timer.Interval = VisibleTime;
                // With AutoReset false, Elapsed fires only once per Start.
                timer.AutoReset = false;
                timer.Elapsed += new ElapsedEventHandler(IndicatorEvent);
                timer.Start();
            } else {
                // Stopping and starting again restarts the full interval.
                timer.Stop();
                timer.Start();
            }
        }
        private void IndicatorEvent(Object source, ElapsedEventArgs e) {
            // Runs on a timer thread, so it goes through the dispatcher like Update does.
            SetImageVisibilityViaDispatcher(Visibility.Hidden, Visibility.Hidden);
        }
        private delegate void IndicatorDelegate();
        private void SetImageVisibilityViaDispatcher(Visibility visibilityRed, Visibility visibilityGreen) {
            // BeginInvoke queues the change asynchronously on the window's UI thread, and queued
            // changes run in the order they were posted.
            mainWindow.Dispatcher.BeginInvoke(
                new IndicatorDelegate(delegate {
                    imageRed.Visibility = visibilityRed;
                    imageGreen.Visibility = visibilityGreen;
                }));
        }
    }//class Indicator
}//namespace
