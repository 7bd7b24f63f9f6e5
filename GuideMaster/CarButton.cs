/*
 * Wraps a Car canvas in a borderless, transparent WPF button sized to that canvas, and on each
 * click records the pointer position and the wheel under it before the Click event is raised.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuideMaster
{
    public class CarButton : Button
    {
        public Car Car { get; private set; }
        public Point ClickPoint { get; private set; }
        public CarWheel ClickWheel { get; private set; }
        /// <summary>
        /// Shared by all instances; used by the parameterless constructor and whenever a height of
        /// zero is passed.
        /// </summary>
        public static double DefaultHeight { get; set; } = 188;

        public CarButton() : this(DefaultHeight)
        {
        }

        public CarButton(double height) : this(height, null)
        {

        }

        public CarButton(double height, RoutedEventHandler handler)
        {
            if (height == 0)
            {
                height = DefaultHeight;
            }

            if (handler != null)
                this.Click += handler;

            BorderThickness = new Thickness(0);
            Margin = new Thickness(4);
            Background = Brushes.Transparent;

            Car = new Car(height);
            Width = Car.CarCanvas.Width;
            Height = Car.CarCanvas.Height;
            Content = Car.CarCanvas;
        }

        /// <summary>
        /// Shows an existing Car's canvas as content; no height fallback applies here.
        /// </summary>
        public CarButton(Car car, RoutedEventHandler handler)
        {
            if (handler != null)
                this.Click += handler;

            BorderThickness = new Thickness(0);
            Margin = new Thickness(4);
            Background = Brushes.Transparent;

            Car = car;
            Width = Car.CarCanvas.Width;
            Height = Car.CarCanvas.Height;
            Content = Car.CarCanvas;
        }

        protected override void OnClick()
        {
            // Position is relative to the button and is passed to Car.GetWheel as is; ClickWheel
            // is null when no wheel was hit.
            this.ClickPoint = Mouse.GetPosition(this);
            MyDebug.MyDbg.WriteLine($"Car clicked: {ClickPoint}");
            ClickWheel = Car.GetWheel(ClickPoint.X, ClickPoint.Y);
            MyDebug.MyDbg.WriteLine($"carWheel: {ClickWheel}");

            // Runs after both properties are set, so Click handlers can read ClickPoint and
            // ClickWheel.
            base.OnClick();
        }
    }

}
