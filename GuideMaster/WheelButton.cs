/*
 * Puts a Wheel's canvas into a borderless, transparent button sized to that wheel, either by
 * building a new wheel or by wrapping an existing one. Each click records where the mouse was.
 */
namespace GuideMaster
{

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    // The Wheelbutton class represents a clickable wheel with car fasteners/nuts (see Wheel class)

    public class WheelButton : Button
    {
        public static double DefaultSize { get; set; } = 100.0;
        public Wheel Wheel { get; private set; }

        public Point ClickPoint { get; private set; }

        public WheelButton(Wheel.WheelType nuts) : this(nuts, DefaultSize)
        {
        }

        public WheelButton(Wheel.WheelType type, double size) : this(type, size, null)
        {

        }

        public WheelButton(Wheel.WheelType type, double size, RoutedEventHandler? handler)
        {
            // A size of 0 means DefaultSize, the same fallback the Wheel constructor applies.
            if (size == 0) size = DefaultSize;

            this.Width = size;
            this.Height = size;
            if (handler != null)
                this.Click += handler;
            this.BorderThickness = new Thickness(0);
            this.Margin = new Thickness(4);
            this.Background = Brushes.Transparent;
            this.Wheel = new Wheel(type, size);
            this.Content = this.Wheel.WheelCanvas;
        }

        /// <summary>
        /// Takes its size from the wheel's canvas instead of an argument.
        /// </summary>
        public WheelButton(Wheel wheel)
        {
            this.Width = wheel.WheelCanvas.Width;
            this.Height = wheel.WheelCanvas.Height;
            MyDebug.MyDbg.WriteLine($"{this.Width} x {this.Height}");
            this.BorderThickness = new Thickness(0);
            this.Margin = new Thickness(4);
            this.Background = Brushes.Transparent;
            this.Wheel = wheel;
            this.Content = this.Wheel.WheelCanvas;
        }

        protected override void OnClick()
        {
            // Stored before base.OnClick raises Click, so Click handlers can read ClickPoint. It
            // is relative to this button.
            this.ClickPoint = Mouse.GetPosition(this);
            base.OnClick();
        }
    }
}
