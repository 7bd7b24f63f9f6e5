/*
 * Shows one image centred on a canvas, with markers layered above it, and converts between canvas
 * coordinates and coordinates relative to that image. Base-class mouse events are sorted into
 * clicks on the image and clicks on markers. These clicks select or clear a single selected
 * marker, and mouse moves are forwarded while a marker is selected. ActiveArea is shared state:
 * Image_SizeChanged sets it to the image rectangle, and clearing the image resets it to the whole
 * canvas. AbsToRel and RelToAbs both depend on it. A canvas resize reloads the current image from
 * its stored path, and marker removal from context menus is handed to caller-supplied callbacks.
 */
using GuideMaster.Graphics;
using Microsoft.Win32;
using MyDebug;
using AlredorBasics;
using SolteLor.ImageGroup;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static GuideMaster.ImageAssistant.MarkerRepository;

namespace GuideMaster.ImageAssistant
{
    public class MarkerRepository : GraphicsBase
    {
        #region enum
        /// <summary>
        /// Selects which entries CreateContextMenu adds; All (0xff) sets every one of the four
        /// defined bits.
        /// </summary>
        [Flags]
        public enum MarkerContextFlags
        {
            HiddenObject = 0x0001,
            RemoveMarker = 0x0002,
            RemoveAllMarkers = 0x0004,
            MarkerVisibility = 0x0008,
            All = 0xff
        }

        /// <summary>
        /// ResetImage applies this mode only while an image is present and falls back to solid
        /// otherwise.
        /// </summary>
        public enum ImageBackgroundMode
        {
            Solid,
            Checkered,
        }
        #endregion

        private Image _currentImage;

        /// <summary>
        /// Raises CurrentImageExistsCanged only when switching between null and non-null; replacing
        /// one image with another only updates the field, through the second check.
        /// </summary>
        private Image CurrentImage
        {
            get => _currentImage;
            set
            {
                if (value == null && _currentImage != null || (value != null && _currentImage == null))
                {
                    _currentImage = value;
                    CurrentImageExistsCanged?.Invoke();
                }

                if (value != _currentImage)
                {
                    _currentImage = value;
                }
            }
        }

        public bool CurrentImageExists => CurrentImage != null;

        public System.Action CurrentImageExistsCanged { get; set; }

        /// <summary>
        /// Kept so ResetImage can reload the same image after the canvas is resized.
        /// </summary>
        private string currentImagePath = null;
        /// <summary>
        /// Z order keeps the image below markers and markers below their text.
        /// </summary>
        private const int zIndexImage = 30;
        internal const int zIndexMarker = 40;
        internal const int zIndexMarkerText = 50;

        /// <summary>
        /// Context-menu items only invoke these callbacks; the actual removal is left to the
        /// subscriber.
        /// </summary>
        public System.Action RemoveAllMarkers { get; set; }
        public System.Action<Marker> RemoveMarker { get; set; }
        public ImageBackgroundMode ImageBackground { get; set; } = ImageBackgroundMode.Checkered;

        // Setting the brushes to be reuse without directly fetching from resource
        // to prevent memory leaks
        private readonly SolidColorBrush baseCanvasBrush = Brushes.Transparent;
        private readonly Brush innerCanvasBrushSolid = Brushes.White;
        /// <summary>
        /// Field initializers run at construction, so Application.Current and its resources must be
        /// available by then.
        /// </summary>
        private readonly Brush innerCanvasBrushCheckered = (Brush)Application.Current.Resources["Checkers_DrawingBrush"];

        public event EventHandler<MouseButtonEventArgs> MouseDownOnMarker;
        public event EventHandler<MouseButtonEventArgs> MouseUpOnMarker;
        public event EventHandler<MyMouseEventArgs> MouseMoveMarker;
        /// <summary>
        /// Raised when a click lands on the image or outside any element, before the selection is
        /// cleared.
        /// </summary>
        private event EventHandler<MouseButtonEventArgs> MouseDownOutsideMarker;
        public event EventHandler<MouseButtonEventArgs> SelectedMarkerChanged;
        public event EventHandler<SizeChangedEventArgs> ImageSizeChanged;

        /// <summary>
        /// While false, SetSelectedMarker treats every request as null, so nothing can stay
        /// selected.
        /// </summary>
        public bool MarkerEditable { get; set; }

        private Marker SelectedMarker { get; set; }

        private SolteLor.ImageGroup.ImageGroup imageGroup;

        /// <summary>
        /// The background stays solid until ResetImage runs and picks a brush from ImageBackground.
        /// </summary>
        public MarkerRepository(Canvas canvas, SolteLor.ImageGroup.ImageGroup imgGroup) : base(canvas)
        {
            imageGroup = imgGroup;

            // default background
            innerCanvas.Background = innerCanvasBrushSolid;

            // Any canvas resize reloads the image so it is re-centred and ActiveArea recomputed.
            innerCanvas.SizeChanged += InnerCanvasSizeChanged;

            MouseDownOnElement += MarkerRepository_MouseDownOnElement;
            MouseUp += MarkerRepository_MouseUp;
            MouseMove += MarkerRepository_MouseMove;
            MouseDownOutsideElement += MarkerRepository_MouseDownOutsideElement;
        }

        /// <summary>
        /// Get mouse Position relative to current image
        /// </summary>
        /// <returns>coordinates gives relative values 0 - 1.0</returns>
        public MyPoint5 GetRelMousePositionInImage(MouseEventArgs e)
        {
            MyPoint5 absPos = GetMousePositionInCanvas(e);
            // The result is relative to ActiveArea, not to the whole canvas.
            return AbsToRel(absPos);
        }

        // Beware: rel positions my be >1.0 or <0.0 outside real image, e.g. when grid is larger than image
        public MyPoint5 AbsToRel(MyPoint5 p)
        {
            // Example: ActiveArea (100,50,200,100) and point (200,100) give (0.5,0.5); a
            // zero-sized area yields infinite or NaN values.
            double x = (p.X - ActiveArea.X) / ActiveArea.Width;
            double y = (p.Y - ActiveArea.Y) / ActiveArea.Height;
            return new MyPoint5(x, y);
        }

        public MyPoint5 RelToAbs(MyPoint5 p)
        {
            Rect vp = ActiveArea;
            // Inverse of AbsToRel: with the same area, (0.5,0.5) maps back to (200,100).
            double x = (p.X * vp.Width) + vp.X;
            double y = (p.Y * vp.Height) + vp.Y;
            return new MyPoint5(x, y);
        }

        #region Mouse Click

        /// <summary>
        /// Finds corresponding MarkerElement and raises event
        /// using the mouse position to adress the marker
        /// </summary>
        private Marker GetMarkerFromObject(object o)
        {
            // Only a Path or OutlineTextElement whose Tag is a Marker maps to a marker; anything
            // else returns null.
            Marker res = null;
            Path p = o as Path;
            if (p != null)
                res = p.Tag as Marker;
            SolteLor.OutlineTextElement t = o as SolteLor.OutlineTextElement;
            if (t != null)
                res = t.Tag as Marker;
            return res;
        }

        private void MarkerRepository_MouseDownOnElement(object sender, MouseButtonEventArgs e)
        {
            // if sender is image we press outside marker, else we press on marker
            if (sender.GetType() == typeof(Image))
            {
                MouseDownOutsideMarker?.Invoke(sender, e);
                SetSelectedMarker(null);
                return;
            }

            Marker marker = GetMarkerFromObject(sender);
            // Elements without a Marker tag are ignored and leave the selection unchanged.
            if (marker == null)
                return;

            // else
            MouseDownOnMarker?.Invoke(marker, e);
            SetSelectedMarker(marker);
        }

        private void MarkerRepository_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses OriginalSource rather than sender, so the element actually under the pointer is
            // tested.
            Marker marker = GetMarkerFromObject(e.OriginalSource);
            if (marker == null)
                return;

            MouseUpOnMarker?.Invoke(marker, e);
        }

        private void MarkerRepository_MouseMove(object sender, MyMouseEventArgs e)
        {
            if (SelectedMarker != null)
            {
                // The selected marker is passed as sender so subscribers know what is being moved.
                MouseMoveMarker?.Invoke(SelectedMarker, e);
            }
        }

        private void MarkerRepository_MouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            MouseDownOutsideMarker?.Invoke(sender, e);
            SetSelectedMarker(null);
        }

        /// <summary>
        /// Deselects the old marker, then selects the new one, and raises SelectedMarkerChanged
        /// only if they differ. Selecting the already selected marker sets it Neutral and then
        /// Selected again, with no event.
        /// </summary>
        public void SetSelectedMarker(Marker marker)
        {
            Marker oldSelectedMarker = SelectedMarker;

            if (!MarkerEditable)
            {
                marker = null;
            }

            if (SelectedMarker != null)
            {
                MyDbg.WriteLine($"  deselect marker {SelectedMarker.Number}");
                SelectedMarker.VisualMode = Marker.MarkerMode.Neutral;
                SelectedMarker.IsSelected = false;
            }

            SelectedMarker = marker;

            if (SelectedMarker != null)
            {
                MyDbg.WriteLine($"  select marker {SelectedMarker.Number}");
                SelectedMarker.VisualMode = Marker.MarkerMode.Selected;
                SelectedMarker.IsSelected = true;
            }

            if (SelectedMarker != oldSelectedMarker)
            {
                // Sender is the new selection, which is null when cleared; event args are always
                // null.
                SelectedMarkerChanged?.Invoke(SelectedMarker, null);
            }
        }

        #endregion

        #region Image
        // Note: by clearing the Source of an image also its width and height is cleared because in XAml Width/Height is not explicitly set to "NaN" but is overridden

        public void DeleteImage(string referenceName)
        {
            // Clears the canvas first, so the image disappears even when no reference name is
            // given.
            SetImage(null);

            if (string.IsNullOrEmpty(referenceName))
                return;

            imageGroup.RemoveImage(referenceName);
        }

        /// <summary>
        /// setting the source image. Removes the previous one.
        /// </summary>
        public void SetImage(string referenceName, [CallerMemberName] string propertyName = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            // An empty name removes the image and widens ActiveArea to the whole canvas, so
            // relative coordinates then span the canvas.
            if (string.IsNullOrEmpty(referenceName))
            {
                RemoveElement(CurrentImage);
                CurrentImage = null;
                currentImagePath = null;
                ActiveArea = new Rect(0, 0, innerCanvas.ActualWidth, innerCanvas.ActualHeight);
                return;
            }

            // Load size is limited by the canvas's set Width/Height, not its
            // ActualWidth/ActualHeight.
            imageGroup.MaxWidth = innerCanvas.Width;
            imageGroup.MaxHeight = innerCanvas.Height;

            // source image already loaded?
            Image image = imageGroup.LoadImage(referenceName);

            // On a failed load, the previous image and path stay in place.
            if (image == null)
            {
                return;
            }

            // Image_SizeChanged centres the image and sets ActiveArea whenever the image's
            // rendered size changes.
            image.SizeChanged += Image_SizeChanged;

            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;

            // The old image is removed before the new one is added, so at most one image from this
            // method sits on the canvas.
            RemoveElement(CurrentImage);
            Panel.SetZIndex(image, zIndexImage);

            AddElement(image);
            currentImagePath = referenceName;

            // Assigned after AddElement, so the image is already on the canvas when the existence
            // callback fires.
            CurrentImage = image;

            // Forces a synchronous layout pass so the new image is measured right away.
            image.UpdateLayout();
        }

        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;

            // image is set in the center
            double left = (innerCanvas.ActualWidth - width) / 2;
            double top = (innerCanvas.ActualHeight - height) / 2;
            Canvas.SetLeft(CurrentImage, left);
            Canvas.SetTop(CurrentImage, top);

            ActiveArea = new Rect(left, top, width, height);

            ImageSizeChanged?.Invoke(sender, e);
        }

        public void InnerCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetImage();
        }

        /// <summary>
        /// Reloads through SetImage using the stored path, and picks the background only after the
        /// image is restored.
        /// </summary>
        public void ResetImage()
        {
            if (CurrentImage != null)
            {
                RemoveElement(CurrentImage);
                SetImage(currentImagePath);
                innerCanvas.Background = ImageBackground == ImageBackgroundMode.Checkered ? innerCanvasBrushCheckered : innerCanvasBrushSolid;
            }
            else
            {
                innerCanvas.Background = innerCanvasBrushSolid;
            }

        }

        #endregion Image

        #region Context menu

        /// <summary>
        /// Always starts with a bold header that cannot be clicked. Every entry carries the marker
        /// in Tag for the click handlers and is enabled by marker.IsEditable. marker must be
        /// non-null because its members are read here.
        /// </summary>
        public ContextMenu CreateContextMenu(Marker marker, MarkerContextFlags flags = MarkerContextFlags.All)
        {
            MenuItem menuItem;
            ContextMenu menu = new ContextMenu();

            menuItem = new MenuItem();
            menuItem.Tag = marker;
            menuItem.Header = Global.GetLoc("ImgAss_MarkerOptions");
            menuItem.FontWeight = FontWeights.Bold;
            menuItem.IsHitTestVisible = false;
            menuItem.Margin = new Thickness(0, 0, 0, 8);
            menu.Items.Add(menuItem);

            if (flags.HasFlag(MarkerContextFlags.HiddenObject))
            {
                menuItem = new MenuItem();
                menuItem.Tag = marker;
                menuItem.Header = Global.GetLoc("ImgAss_HiddenScrew");
                menuItem.IsCheckable = true;
                menuItem.IsEnabled = marker.IsEditable;
                menuItem.Margin = new Thickness(0, 2, 0, 2);
                menuItem.IsChecked = marker.HiddenObject;
                menuItem.Click += HiddenTarget_Click;
                menu.Items.Add(menuItem);

            }

            if (flags.HasFlag(MarkerContextFlags.MarkerVisibility))
            {
                menuItem = new MenuItem();
                menuItem.Tag = marker;
                menuItem.Header = Global.GetLoc("ImgAss_MarkerVisible");
                menuItem.IsCheckable = true;
                menuItem.IsEnabled = marker.IsEditable;
                menuItem.Margin = new Thickness(0, 2, 0, 2);
                menuItem.IsChecked = marker.IsVisible;
                menuItem.Click += MarkerVisibility_Click;
                menu.Items.Add(menuItem);
            }

            // The separator is added only when at least one remove entry follows it.
            if (flags.HasFlag(MarkerContextFlags.RemoveMarker) || flags.HasFlag(MarkerContextFlags.RemoveAllMarkers))
            {
                Separator sep = new Separator();
                menu.Items.Add(sep);
            }

            if (flags.HasFlag(MarkerContextFlags.RemoveMarker))
            {
                menuItem = new MenuItem();
                menuItem.Tag = marker;
                // The marker's displayed text is passed to the localised header.
                menuItem.Header = Global.GetLoc("ImgAss_RemoveMarker", marker.DisplayedText);
                menuItem.IsEnabled = marker.IsEditable;
                menuItem.Margin = new Thickness(0, 2, 0, 2);
                menuItem.Click += RemoveMarker_Click;
                menu.Items.Add(menuItem);
            }

            if (flags.HasFlag(MarkerContextFlags.RemoveAllMarkers))
            {
                menuItem = new MenuItem();
                menuItem.Tag = marker;
                menuItem.Header = Global.GetLoc("ImgAss_RemoveAllMarkers");
                menuItem.IsEnabled = marker.IsEditable;
                menuItem.Margin = new Thickness(0, 2, 0, 2);
                menuItem.Click += RemoveAllMarker_Click;
                menu.Items.Add(menuItem);
            }
            return menu;
        }

        /// <summary>
        /// The item is checkable, so IsChecked is already toggled when Click fires; the new state
        /// is copied to the marker, which is then redrawn.
        /// </summary>
        private void HiddenTarget_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Marker marker = menuItem.Tag as Marker;
            marker.HiddenObject = menuItem.IsChecked;

            marker.ReDraw();
        }

        private void MarkerVisibility_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            Marker marker = menuItem.Tag as Marker;
            // Same pattern as HiddenTarget_Click, applied to the marker's visibility.
            marker.IsVisible = menuItem.IsChecked;

            marker.ReDraw();
        }

        private void RemoveMarker_Click(object sender, RoutedEventArgs e)
        {
            Marker marker = (sender as MenuItem).Tag as Marker;
            RemoveMarker?.Invoke(marker);
        }

        private void RemoveAllMarker_Click(object sender, RoutedEventArgs e)
        {
            // The clicked marker is not passed on; the callback takes no argument.
            RemoveAllMarkers?.Invoke();
        }

        #endregion
    }
}
