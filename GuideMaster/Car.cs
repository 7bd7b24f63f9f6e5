/*
 * Builds a WPF canvas with a car image scaled to a requested height, a background rectangle inside
 * the car outline, and four CarWheel controls at fixed positions. The constructor derives one
 * scale factor from the height, and every size and offset is multiplied by it, so the image,
 * background and wheels stay aligned at any size. Callers then recolor wheels, set the background
 * brush, select at most one wheel through SelectedIndex, and hit-test points against the wheel
 * rectangles with GetWheel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GuideMaster
{
    public class Car
    {
        // index of the selected wheel (-1 for none)
        private int selectedIndex;
        /// <summary>
        /// Filled once by AddCarWheels during construction, in order 0 to 3, so a wheel's position
        /// in this list equals its Index and is the number used by SetWheel, GetWheel and
        /// SelectedIndex.
        /// </summary>
        public List<CarWheel> carWheels;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Any value is stored, but only 0 to 3 marks a wheel; every wheel is unselected first,
            // so at most one marker shows and -1 clears the selection.
            set
            {
                selectedIndex = value;
                SelectAllWheels(false);
                if (selectedIndex >= 0 && selectedIndex < 4)
                    carWheels[selectedIndex].IsSelected = true;
            }
        }
        /// <summary>
        /// Sizes at scale 1; the canvas is wider than the image because the wheels reach past both
        /// sides of it.
        /// </summary>
        private const int originalImageWidth = 84;
        private const int originalImageHeight = 188;
        private const int defaultCanvasWidth = 99;
        private const int defaultCanvasHeight = 188;
        private double height;
        private double scale;
        private Rectangle backgroundRect;
        private readonly Brush defaultBackgroundBrush = Brushes.SeaShell;

        public Canvas CarCanvas { get; private set; }
        public Image CarImage { get; private set; }

        public Car(double height)
        {
            // Only exactly zero falls back to the default; for example, height 376 gives scale 2
            // and a canvas 198 wide.
            if (height == 0)
            {
                height = defaultCanvasHeight;
            }
            this.height = height;
            scale = height / defaultCanvasHeight;
            carWheels = new List<CarWheel>();
            CarCanvas = CreateCanvas();
        }

        // reset wheels, background and selected wheel
        public void Clear()
        {
            SetAllWheels(CarWheel.CarWheelStyle.Neutral);
            SetBackground(defaultBackgroundBrush);
            // Going through the property setter also hides every wheel's marker.
            SelectedIndex = -1;
        }

        private Canvas CreateCanvas()
        {
            Canvas canvas = new Canvas
            {
                Margin = new Thickness(0),
                Height = height,
                Width = defaultCanvasWidth * scale
            };

            Image carImage = new Image
            {
                Width = originalImageWidth * scale,
                MaxWidth = originalImageWidth * scale,
                Height = originalImageHeight * scale,
                MaxHeight = originalImageHeight * scale,
                Stretch = Stretch.Fill,
                StretchDirection = StretchDirection.Both
            };
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(@"../Images/evbevel-car-84x188.png", UriKind.Relative);
            bitmap.EndInit();
            carImage.Source = bitmap;
            CarImage = carImage;

            // Centers the image horizontally; at scale 1 this is (99 - 84) / 2 = 7.5.
            double left = (canvas.Width - carImage.Width) / 2;
            Canvas.SetLeft(carImage, left);

            // Layers: background at 4 under the image at 5, wheels at 6 above both.
            Panel.SetZIndex(carImage, 5);
            MyDebug.MyDbg.WriteLine($"Image: {carImage.Source}");
            canvas.Children.Add(carImage);

            // background in car image rectangle
            var rect = new Rectangle
            {
                Fill = defaultBackgroundBrush,
                Width = carImage.Width - 20 * scale,
                Height = carImage.Height - 40 * scale,
            };
            // Inset 10 on each side and starting 35 down, all scaled; at scale 1 the rectangle is
            // 64 by 148 at (17.5, 35).
            Canvas.SetLeft(rect, left + 10 * scale);
            Canvas.SetTop(rect, 35 * scale);
            Panel.SetZIndex(rect, 4);
            canvas.Children.Add(rect);
            backgroundRect = rect;

            // wheels
            AddCarWheels(canvas);

            return canvas;
        }

        public void SetBackground(Brush b)
        {
            backgroundRect.Fill = b;
        }

        public void SetWheel(CarWheel.CarWheelStyle wheelStyle)
        {
            // Acts on the selected wheel; with no selection (-1) the range check in the other
            // overload makes this do nothing.
            SetWheel(SelectedIndex, wheelStyle);
        }

        public void SetWheel(int wheelNum, CarWheel.CarWheelStyle wheelStyle)
        {
            if (wheelNum < 0 || wheelNum >= carWheels.Count)
                return;

            carWheels[wheelNum].Style = wheelStyle;
        }

        public void SetAllWheels(CarWheel.CarWheelStyle style)
        {
            foreach (var wheel in carWheels)
            {
                wheel.Style = style;
            }
        }

        // select or unselect all wheels
        private void SelectAllWheels(bool selected)
        {
            foreach (var wheel in carWheels)
            {
                wheel.IsSelected = selected;
            }
        }

        /// <summary>
        /// Returns the first wheel whose rectangle contains the point, in car canvas coordinates,
        /// with inclusive bounds from left/top to left/top plus size minus one; at scale 1 wheel 0
        /// covers x 88..97 and y 30..59. Returns null when no wheel matches.
        /// </summary>
        public CarWheel GetWheel(double x, double y)
        {
            foreach (CarWheel cw in carWheels)
            {
                double orgX = Canvas.GetLeft(cw.WheelCanvas);
                double orgY = Canvas.GetTop(cw.WheelCanvas);
                double width = cw.Wheel.Width;
                double height = cw.Wheel.Height;
                double endX = orgX + width - 1;
                double endY = orgY + height - 1;

                MyDebug.MyDbg.WriteLine($"wheel: {orgX}, {orgY}   {endX}, {endY}");
                if (x >= orgX && x <= endX && y >= orgY && y <= endY)
                {
                    return cw;
                }
            }
            return null;
        }

        public CarWheel GetWheel(int wheelNum)
        {
            if (wheelNum < 0 || wheelNum >= carWheels.Count)
                return null;

            return carWheels[wheelNum];
        }

        private void AddCarWheels(Canvas canvas)
        {
            // fixed positions of the wheels
            int[,] wheelPositions = { { 88, 30 }, { 88, 140 }, { 0, 140 }, { 0, 30 } };

            // Each wheel is 30 tall and 10 wide at scale 1 and takes the loop index as its Index.
            for (int i = 0; i < wheelPositions.GetLength(0); i++)
            {
                // create CarWheel
                CarWheel cw = new CarWheel(i, 30 * scale);

                Canvas ca = cw.WheelCanvas;
                Canvas.SetLeft(ca, wheelPositions[i, 0] * scale);
                Canvas.SetTop(ca, wheelPositions[i, 1] * scale);
                Panel.SetZIndex(ca, 6);
                canvas.Children.Add(ca);

                carWheels.Add(cw);
            }
        }
    }

}
