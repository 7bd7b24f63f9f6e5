/*
 * Models one wheel as a small canvas holding a rounded rectangle and a marker rectangle centered
 * on it. Style chooses the wheel's fill color and IsSelected shows or hides the marker. The
 * constructor builds both rectangles from one height before calling CreateCanvas, because the
 * canvas takes its size from the wheel and centers the marker on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster
{
    public class CarWheel
    {
        public enum CarWheelStyle
        {
            Neutral,
            Active,
            Green,
            Red,
        }

        public int Index { get; private set; }
        public Rectangle Wheel { get; private set; }
        private Rectangle Marker { get; set; }
        public Canvas WheelCanvas { get; private set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // The marker is created hidden, so a new wheel starts unselected, which matches
                // isSelected's default of false.
                Marker.Visibility = isSelected ? Visibility.Visible : Visibility.Hidden;
            }
        }
        private CarWheelStyle carWheelStyle;
        public CarWheelStyle Style
        {
            get { return carWheelStyle; }
            set
            {
                carWheelStyle = value;
                // A value outside the four named members reaches the default case: the style is
                // stored but the previous fill stays.
                switch (carWheelStyle)
                {

                    case CarWheelStyle.Neutral:
                        Wheel.Fill = Brushes.Gray;
                        break;
                    case CarWheelStyle.Active:
                        Wheel.Fill = Brushes.Yellow;
                        break;
                    case CarWheelStyle.Green:
                        Wheel.Fill = Brushes.Lime;
                        break;
                    case CarWheelStyle.Red:
                        Wheel.Fill = Brushes.Red;
                        break;
                    default:
                        break;
                }
            }
        }

        public CarWheel(int index, double height)
        {
            Index = index;
            Wheel = CreateWheel(height);
            // The marker is a fifth of the height wide and half of it tall; for height 30 that is
            // 6 by 15 inside a 10 by 30 wheel.
            Marker = CreateMarker(height / 5, height / 2);
            WheelCanvas = CreateCanvas(Wheel, Marker);
        }

        private Canvas CreateCanvas(Rectangle wheel, Rectangle marker)
        {
            Canvas canvas = new Canvas
            {
                Margin = new Thickness(0),
                Width = wheel.Width,
                Height = wheel.Height
            };

            // Centers the marker; for a 10 by 30 wheel and a 6 by 15 marker the offset is (2,
            // 7.5).
            Canvas.SetLeft(marker, (wheel.Width - marker.Width) / 2);
            Canvas.SetTop(marker, (wheel.Height - marker.Height) / 2);
            // The marker sits above the wheel so it stays visible over the fill.
            Panel.SetZIndex(wheel, 10);
            Panel.SetZIndex(marker, 12);
            canvas.Children.Add(wheel);
            canvas.Children.Add(marker);
            return canvas;
        }

        private Rectangle CreateMarker(double width, double height)
        {
            return new Rectangle()
            {
                Width = width,
                Height = height,
                Fill = Brushes.Orange,
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Visibility = Visibility.Hidden
            };
        }

        private Rectangle CreateWheel(double height)
        {
            // Width is a third of the height. The gray fill matches CarWheelStyle.Neutral, the
            // enum's default, so a new wheel's Style and color agree.
            return new Rectangle()
            {
                Width = height / 3,
                Height = height,
                RadiusX = 4,
                RadiusY = 3,
                Fill = Brushes.Gray,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };
        }
    }
}
