/*
 * Holds the serializable data behind one image-assistant entry, which is an image reference plus
 * its list of markers, and draws those markers on the current marker repository. AssistEntry holds
 * the entry's state and passes drawing, undrawing and visual-mode changes to each Marker and to
 * Global.currentMarkerRepository; mode changes and info text go through the main menu's
 * dispatcher. Each Marker keeps two relative positions, the base and the object, and builds an
 * arrow-shaped WPF Path between them that is rotated to the angle between the two points. While
 * drawn, each marker subscribes to the repository's mouse events, so it can be dragged by its
 * base, line or arrow. Drawing with ReDraw and removing with UnDraw must be paired, because UnDraw
 * takes the marker's shapes off the canvas and drops its mouse subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Shapes;
using System.Windows.Controls;
using GuideMaster.Graphics;
using SolteLor.Anims;
using System.Collections.Generic;
using System.Windows.Documents;
using SolteLor;

namespace GuideMaster.ImageAssistant
{
  ///////////////////////////////////////////////////////////////////////////////////////////////////

  // base structure for image assistant image entries containing image and markers (to be serialized)
  [Serializable]
  public class AssistEntry : INotifyPropertyChanged
  {
    #region properties and fields

    // data fields

    public string ImageReferenceName { get; set; }

    /// <summary>
    /// Gives an empty string instead of null when no image is referenced, so callers such as
    /// DeepClone can pass it on directly.
    /// </summary>
    public string ImageName
    {
      get
      {
        if (!string.IsNullOrEmpty(ImageReferenceName))
          return ImageReferenceName;
        else
          return "";
      }
    }

        /// <summary>
        /// Markers are found by Number with FirstOrDefault, so when numbers repeat only the first
        /// match is reached by number-based calls.
        /// </summary>
        public List<Marker> MarkerList { get; set; }

    private bool _isUsed = false;

    public bool IsUsed
    {
      get
      {
        return _isUsed;
      }
      set
      {
        // Raises events only on a real change, so setting the same value twice notifies nobody.
        if (value != _isUsed)
        {
          _isUsed = value;
          // IsUsedString is derived from IsUsed, so both names are raised to keep bindings on
          // either in step.
          NotifyPropertyChanged("IsUsed");
          NotifyPropertyChanged("IsUsedString");
        }
      }
    }

    public string IsUsedString
    {
      get
      {
        // An unused entry shows the plus sign in parentheses, for example false gives "(+)".
        return (IsUsed) ? "+" : "(+)";
      }
    }

    // property changed notification

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Callers in this class pass the name explicitly; CallerMemberName only fills it in when the
    /// argument is left out.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region constructors

    public AssistEntry()
    {
      // Starts with an empty list so AddMarker and the ForEach loops never meet a null list on a
      // new entry.
      MarkerList = new List<Marker>();
    }

    #endregion

    #region methods

    /// <summary>
    /// Each marker's change is dispatched separately through SetVisualMode(Marker, MarkerMode).
    /// </summary>
    public void SetVisualModeForAll(Marker.MarkerMode mode)
    {
      MarkerList.ForEach(m => SetVisualMode(m, mode));
    }

    public void SetVisualMode(int markerNumber, Marker.MarkerMode mode)
    {
      // A number with no matching marker is ignored without error.
      Marker marker = MarkerList.FirstOrDefault(m => m.Number == markerNumber);
      if (marker == null)
        return;

      SetVisualMode(marker, mode);
    }

    public void ShowInfo(int markerNumber)
    {
      Marker marker = MarkerList.FirstOrDefault(m => m.Number == markerNumber);

      if (marker == null)
        return;

      // Runs synchronously on the UI thread's dispatcher, because the assist control belongs to
      // that thread. An unknown number does nothing, and with duplicate numbers the first marker
      // wins. Info stores line breaks as a literal backslash-n, shown as real breaks.
      Global.menuMain.Dispatcher.Invoke(new Action(() => Global.currentAssistControl?.InfoText = marker.Info?.Replace("\\n", Environment.NewLine)), DispatcherPriority.Background);
    }

    public void HideInfo()
    {
      // Clears the text on the UI thread; if no assist control is current, nothing happens.
      Global.menuMain.Dispatcher.Invoke(new Action(() =>
      {
        if (Global.currentAssistControl != null)
        {
          Global.currentAssistControl.InfoText = null;
        }
      }
      ), DispatcherPriority.Background);
    }

    public void SetVisualMode(Marker marker, Marker.MarkerMode mode)
    {
      if (marker == null)
        return;

      // VisualMode updates the brushes of a drawn Path, so the change has to run on the UI
      // dispatcher; Invoke blocks until it is done.
      Global.menuMain.Dispatcher.Invoke(new Action(() => marker.VisualMode = mode), DispatcherPriority.Background);
    }

    public AssistEntry DeepClone()
    {
      // MemberwiseClone copies fields shallowly, so the PropertyChanged delegate list is shared
      // with the original until it is replaced.
      AssistEntry clone = (AssistEntry)MemberwiseClone();
      clone.MarkerList = new List<Marker>();
      MarkerList.ForEach(m => clone.MarkerList.Add(m.DeepClone()));
      // The clone registers the image again with the image group and keeps the reference name it
      // returns, instead of sharing the original's name.
      clone.ImageReferenceName = Global.imageAssistantImageGroup.AddImage(ImageName);
      return clone;
    }

    public Marker GetSelectedMarker()
    {
      // Returns the first selected marker, or null when none is selected.
      return MarkerList.FirstOrDefault(m => m.IsSelected == true);
    }

    public void UndrawAll()
    {
      // Markers are removed before the image, and the repository's selection is cleared along the
      // way.
      UndrawAllMarker();
      UndrawImage();
    }

    private void UndrawAllMarker()
    {
      MarkerList.ForEach(m => m.UnDraw());
      // Clears the repository's selection so it no longer points at a marker that was just
      // removed.
      Global.currentMarkerRepository?.SetSelectedMarker(null);
    }

    private void UndrawImage()
    {
      // Passing null as the image clears the displayed image; the string names the calling step.
      Global.currentMarkerRepository?.SetImage(null, "UndrawImage");
    }

    public void InitialDrawAll()
    {
      DrawImage();
      // A Selected marker is set back to Neutral before the first draw, so an earlier selection
      // does not carry into a new display.
      MarkerList.ForEach(m => { if (m.VisualMode == Marker.MarkerMode.Selected) m.VisualMode = Marker.MarkerMode.Neutral; });
      MarkerList.ForEach(m => m.InitialDraw());
    }

    public void ReDrawAll(bool resetActive)
    {
      DrawImage();
      // With resetActive, every Active marker goes back to Neutral before redrawing, so no info
      // text follows.
      if (resetActive)
        MarkerList.ForEach(m => { if (m.VisualMode == Marker.MarkerMode.Active) m.VisualMode = Marker.MarkerMode.Neutral; });
      MarkerList.ForEach(m => m.ReDraw());
      // After redrawing, the info text of the first Active marker is shown again; ShowInfo looks
      // it up by number once more.
      Marker active = MarkerList.FirstOrDefault(m => m.VisualMode == Marker.MarkerMode.Active);
      if (active != null)
      {
        HideInfo();
        ShowInfo(active.Number);
      }
    }

    public void DeleteImage()
    {
      // The repository deletes by the stored reference name.
      Global.currentMarkerRepository?.DeleteImage(ImageReferenceName);
      // After this, ImageName yields "" and DrawImage passes null to the repository.
      ImageReferenceName = null;
    }

    public void DrawImage()
    {
      // Uses the raw reference name, which may be null.
      Global.currentMarkerRepository?.SetImage(ImageReferenceName, "DrawImage");
    }

    public void ReDrawMarker()
    {
      MarkerList.ForEach(m => m.ReDraw());
    }

    public void AddMarker(Marker marker)
    {
      MarkerList.Add(marker);
    }

    #endregion


  } // AssistEntry

  /////////////////////////////////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// markerstyle definition
  /// </summary>
  public class StyleDef
  {
    /// <summary>
    /// Fill colour for one marker mode; Flash makes VisualMode use a blinking stroke and the
    /// thicker outline.
    /// </summary>
    public SolidColorBrush Brush { get; set; }
    public bool Flash { get; set; }
    public StyleDef(SolidColorBrush brush, bool flash = false)
    {
      this.Brush = brush;
      this.Flash = flash;
    }
  }

  /// <summary>
  /// Visible marker in the image assistant image which indicates the position to put something on the screw / workpiece.
  /// </summary>
  [Serializable]
  public class Marker
  {

    #region markerschwarz for visual display

    /// <summary>
    /// Outline widths: 1 normally, 3 while the mode flashes.
    /// </summary>
    private const int NormalStrokeThickness = 1;
    private const int FlashStrokeThickness = 3;


    /// <summary>
    /// Null until ReDraw first builds a path, which is why the brush setters check it before use.
    /// </summary>
    internal System.Windows.Shapes.Path MarkerPath { get; private set; }  // currently drawn path

    private OutlineTextElement MarkerOutlineTextElement { get; set; }  // Label

    #endregion

    #region properties and fields

    public int Number { get; set; }

    /// <summary>
    /// Relative image position of the marker's base and label; CreateMarkerPath converts it with
    /// RelToAbs.
    /// </summary>
    private MyPoint5 _markerPosition;
    public MyPoint5 MarkerPosition
    {
      get
      {
        return _markerPosition;
      }
      set
      {
        _markerPosition = value;
        NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// Relative position of the object the arrow points at, which is the tip end of the path.
    /// </summary>
    private MyPoint5 _objectPosition;
    public MyPoint5 ObjectPosition
    {
      get
      {
        return _objectPosition;
      }
      set
      {
        _objectPosition = value;
        NotifyPropertyChanged();
      }
    }

    private bool hiddenObject;
    public bool HiddenObject
    {
      get { return hiddenObject; }
      // Redraws right away, because HiddenObject changes the arrow-head shape built in
      // CreateTriangle.
      set { hiddenObject = value; ReDraw(); NotifyPropertyChanged(); }
    }


    private string text;
    public string Text
    {
      get { return text; }
      set { text = value; ReDraw(); NotifyPropertyChanged(); }
    }

    /// <summary>
    /// Returns the marker number if Text is null and a regular string otherwise
    /// </summary>
    public string DisplayedText
    {
      // For example, Text null and Number 3 gives "3", Number 0 gives "", and Text "A" gives "A".
      get => string.IsNullOrEmpty(Text) ? Number <= 0 ? "" : Number.ToString() : Text;
    }

    private string info;
    public string Info
    {
      get => info;
      set
      {
        info = value;
        UpdateToolTip();
        NotifyPropertyChanged();
      }
    }

    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// False whenever no assist control is current.
    /// </summary>
    [XmlIgnore]
    public bool IsEditable => AssistCtrl == null ? false : AssistCtrl.MarkerEditable;

    /// <summary>
    /// Both flags are runtime state; XmlIgnore keeps them out of the serialized entry.
    /// </summary>
    [XmlIgnore]
    public bool IsUsed { get; set; } = true;
    [XmlIgnore]
    public bool IsSelected { get; set; }

    private MarkerMode _mode;
    [XmlIgnore]
    public MarkerMode VisualMode
    {
      get => _mode;
      set
      {
        _mode = value;
        // markerStyles must hold every MarkerMode value, or this lookup throws
        // KeyNotFoundException.
        FillBrush = markerStyles[value].Brush;

        if (markerStyles[value].Flash)
        {
          // Each time a flashing mode is set, a new Blink is created and its animated brush
          // becomes the stroke.
          Blink blink = new Blink(Brushes.Black, Brushes.White, 1000);
          StrokeBrush = blink.AnimBrush;
          blink.Start();
          if (MarkerPath != null)
            MarkerPath.StrokeThickness = FlashStrokeThickness;
        }
        else
        {
          StrokeBrush = Brushes.Black;
          if (MarkerPath != null)
            MarkerPath.StrokeThickness = NormalStrokeThickness;
        }
      }
    }

    private SolidColorBrush fillBrush;
    [XmlIgnore]
    public SolidColorBrush FillBrush
    {
      get => fillBrush;
      set
      {
        fillBrush = value;
        if (MarkerPath != null)
          MarkerPath.Fill = value;
      }
    }

    private SolidColorBrush strokeBrush;
    [XmlIgnore]
    public SolidColorBrush StrokeBrush
    {
      get => strokeBrush;
      set
      {
        strokeBrush = value;
        if (MarkerPath != null)
          MarkerPath.Stroke = value;
      }
    }

    [XmlIgnore]
    public System.Windows.Controls.ContextMenu ContextMenu { get; set; }

    /// <summary>
    /// Both read Global each time, so a marker always works with whichever repository and control
    /// are current.
    /// </summary>
    private MarkerRepository GfxBase => Global.currentMarkerRepository;
    private AssistControl AssistCtrl => Global.currentAssistControl;

    #endregion

    #region methods

    #region constructors

    /// <summary>
    /// The SkyBlue fill is replaced straight away, because setting VisualMode to Neutral applies
    /// that mode's LightBlue.
    /// </summary>
    public Marker()
    {
      // set default values
      FillBrush = Brushes.SkyBlue;
      StrokeBrush = Brushes.Black;
      VisualMode = MarkerMode.Neutral;
    }

    public Marker(int number) : this()
    {
      Number = number;
    }

    public Marker(int number, double x1, double y1, double x2, double y2)
      : this(number)
    {
      MarkerPosition = new MyPoint5(x1, y1);
      ObjectPosition = new MyPoint5(x2, y2);
    }


    public Marker DeepClone()
    {
      // Shallow copy: MarkerPath, ContextMenu, geometry fields, drag state and the PropertyChanged
      // delegate are shared with the original, and only the two positions get new point objects.
      Marker clone = (Marker)MemberwiseClone();
      clone.MarkerPosition = new MyPoint5(MarkerPosition);
      clone.ObjectPosition = new MyPoint5(ObjectPosition);
      return clone;
    }

    #endregion

    public event EventHandler<EventArgs> PropertyChanged;

    /// <summary>
    /// Sends plain EventArgs with no property name, so listeners only learn that something changed.
    /// </summary>
    private void NotifyPropertyChanged()
    {
      if (PropertyChanged != null)
      {
        EventArgs e = new EventArgs();
        PropertyChanged(this, e);
      }
    }

    #region moving marker / mouse on marker
    /// <summary>
    /// Set on mouse down from GetHitPart and set back to None on mouse up; with None, mouse moves
    /// change nothing.
    /// </summary>
    private HitPart dragMode = HitPart.None;
    /// <summary>
    /// Offsets from the grab point to the base and to the object, in relative image units, kept for
    /// the whole drag.
    /// </summary>
    double dxMarker, dyMarker, dxObject, dyObject;
    /// <summary>
    /// Makes sure this marker subscribes to the repository's mouse events only once between UnDraw
    /// calls.
    /// </summary>
    bool mouseHandlerSet = false;

    private void Marker_MouseUp(object sender, MouseButtonEventArgs e)
    {
      dragMode = HitPart.None;
    }

    /// <summary>
    /// Marker verschieben - Startpoint erfassen
    /// </summary>
    private void Marker_MouseDownOnMarker(object sender, MouseButtonEventArgs e)
    {
      Marker currentMarker = (sender as Marker);
      // Every drawn marker hears the same repository event, so each acts only when it is the
      // sender, and only when editable.
      if (currentMarker != null && currentMarker.Equals(this) && currentMarker.IsEditable)
      {
        HitPart hitPart = currentMarker.GetHitPart(e);
        dragMode = hitPart;
        // Koordinaten im Image (0..1)
        MyPoint5 mousePoint = Global.currentMarkerRepository.GetRelMousePositionInImage(e);

        //Position des Markers relativ zum mausklick
        // negativ wenn der maus rechts vom Marker ist
        dxMarker = currentMarker.MarkerPosition.X - mousePoint.X;
        // For example, a base at X 0.40 clicked at 0.45 gives dxMarker -0.05; when the mouse
        // reaches 0.60 the base moves to 0.55 and the grab point stays under the cursor.
        dyMarker = currentMarker.MarkerPosition.Y - mousePoint.Y;

        //Position des Objektes relativ zum Mausklick
        // negativ wenn der maus rechts vom Marker ist
        dxObject = currentMarker.ObjectPosition.X - mousePoint.X;
        dyObject = currentMarker.ObjectPosition.Y - mousePoint.Y;
      }


    }

    /// <summary>
    /// Last mouse position seen, so repeated move events at the same point are skipped.
    /// </summary>
    MyPoint5 oldMousePos;
    /// <summary>
    /// Marker, Objekt oder Linie verschieben
    /// </summary>
    internal void Marker_MouseMove(object sender, MyMouseEventArgs e)
    {
      Marker marker = sender as Marker;
      if (marker == null) return;
      if (!marker.Equals(this)) return;

      MyPoint5 mousePoint = Global.currentMarkerRepository.GetRelMousePositionInImage(e.e);
      if (mousePoint == oldMousePos) return;
      // Stored before the button check, so moves without a pressed button still update it.
      oldMousePos = mousePoint;

      if (e.e.LeftButton != MouseButtonState.Pressed)
        return;

      // Line moves both ends by the same amount; Base moves only the marker end; Arrow moves only
      // the object end.
      switch (dragMode)
      {
        case HitPart.Line:
          {
            MyPoint5 mp = new MyPoint5(mousePoint.X + dxMarker, mousePoint.Y + dyMarker);
            MyPoint5 op = new MyPoint5(mousePoint.X + dxObject, mousePoint.Y + dyObject);
            // check is true, so a move that would leave the active area is undone inside ReDraw.
            ReDraw(mp, op, true);
            break;
          }
        case HitPart.Base:
          {
            MyPoint5 mp = new MyPoint5(mousePoint.X + dxMarker, mousePoint.Y + dyMarker);
            ReDraw(mp, marker.ObjectPosition, true);
            break;
          }
        case HitPart.Arrow:
          {
            MyPoint5 op = new MyPoint5(mousePoint.X + dxObject, mousePoint.Y + dyObject);
            ReDraw(marker.MarkerPosition, op, true);
            break;
          }
      }
    }
    #endregion

    public void InitialDraw()
    {
      // Only an editable marker gets a context menu; ReDraw then puts it on both the path and the
      // label.
      if (IsEditable)
        ContextMenu = Global.currentMarkerRepository?.CreateContextMenu(this, MarkerRepository.MarkerContextFlags.HiddenObject | MarkerRepository.MarkerContextFlags.RemoveMarker | MarkerRepository.MarkerContextFlags.MarkerVisibility);
      ReDraw(MarkerPosition, ObjectPosition);
    }

    public void ReDraw()
    {
      ReDraw(MarkerPosition, ObjectPosition);
    }

    public void ReDraw(MyPoint5 start, MyPoint5 end, bool check = false)
    {
      // Nothing is drawn while the tightening repository is loading.
      if (Global.gmTighteningRepository.IsLoading)
        return;
      Path markerPath = CreateMarkerPath(start, end);
      if (markerPath == null) return;
      // If the dragged shape leaves the repository's active area, the path is rebuilt from the
      // stored positions, so the marker stays where it was.
      if (check && !GfxBase.IsInsideActiveArea(markerPath))
      {
        start = MarkerPosition;
        end = ObjectPosition;
        markerPath = CreateMarkerPath(start, end);
        if (markerPath == null) return;
      }

      // Removes the previous path and label before adding new ones, so each marker has one copy on
      // the canvas.
      UnDraw();

      MarkerPath = markerPath;
      MarkerPath.ContextMenu = ContextMenu;
      UpdateToolTip();
      MarkerPath.Tag = this;
      MarkerPath.ToolTip = Info?.Replace("\\n", Environment.NewLine);

      // The path and the label use separate z-indexes from MarkerRepository so the label can sit
      // above the shape.
      Panel.SetZIndex(MarkerPath, MarkerRepository.zIndexMarker);

      GfxBase.AddElement(MarkerPath);

      // The positions are stored only after the check, so a rejected drag leaves them unchanged;
      // each setter raises PropertyChanged.
      MarkerPosition = start;
      ObjectPosition = end;

      // The label is a separate element tagged with this marker, sharing the path's tooltip and
      // menu.
      OutlineTextElement outlineTE = new OutlineTextElement();
      outlineTE.ContextMenu = ContextMenu;
      outlineTE.ToolTip = MarkerPath.ToolTip;
      outlineTE.Tag = this;
      outlineTE.Text = DisplayedText;
      outlineTE.Foreground = Brushes.White;
      outlineTE.Stroke = 1;
      outlineTE.BorderBrush = Brushes.Black;


      outlineTE.FontSize = GetFontSize(DisplayedText);
      outlineTE.FontWeight = FontWeights.Bold;

      FormattedText text = SolteLor.Misc.MeasureStringExt(outlineTE.FlowDirection, outlineTE.FontFamily,
      outlineTE.FontStyle, outlineTE.FontWeight, outlineTE.FontStretch, outlineTE.FontSize, outlineTE.Foreground,
      outlineTE.Text);

      MyPoint5 point = Global.currentMarkerRepository.RelToAbs(MarkerPosition);
      // Centres the measured text on the base point, moved one pixel right and one pixel up.
      Canvas.SetLeft(outlineTE, point.X - text.Width / 2 + 1);

      Canvas.SetTop(outlineTE, point.Y - text.Height / 2 - 1);

      Panel.SetZIndex(outlineTE, MarkerRepository.zIndexMarkerText);

      GfxBase.AddElement(outlineTE);

      MarkerOutlineTextElement = outlineTE;

      // A hidden marker is still shown at 0.6 opacity while editable, so it can be found and
      // edited, and is fully transparent otherwise.
      double opacity = 1;
      if (!IsVisible)
        opacity = IsEditable ? 0.6 : 0;
      MarkerPath.Opacity = opacity;
      MarkerOutlineTextElement.Opacity = opacity;

      // Subscribes again here because the UnDraw call above dropped the handlers.
      if (!mouseHandlerSet)
      {
        Global.currentMarkerRepository.MouseDownOnMarker += Marker_MouseDownOnMarker;
        Global.currentMarkerRepository.MouseUpOnMarker += Marker_MouseUp;
        Global.currentMarkerRepository.MouseMoveMarker += Marker_MouseMove;
        mouseHandlerSet = true;
      }
    }

    public void UnDraw()
    {
      if (mouseHandlerSet)
      {
        Global.currentMarkerRepository.MouseDownOnMarker -= Marker_MouseDownOnMarker;
        Global.currentMarkerRepository.MouseUpOnMarker -= Marker_MouseUp;
        Global.currentMarkerRepository.MouseMoveMarker -= Marker_MouseMove;
        mouseHandlerSet = false;
      }
      // The null-conditional calls let UnDraw run when no repository is current; the handler
      // removal above has no such guard.
      GfxBase?.RemoveElement(MarkerPath);
      GfxBase?.RemoveElement(MarkerOutlineTextElement);
    }

    private int GetFontSize(string text)
    {
      // Longer text gets a smaller font: "7" gives 28, "12" gives 24, "123" gives 20, "1234" gives
      // 16; empty text and five or more characters fall back to 28.
      int length = string.IsNullOrEmpty(text) ? 1 : text.Length;
      switch (length)
      {
        case 1:
          return 28;
        case 2:
          return 24;
        case 3:
          return 20;
        case 4:
          return 16;
        default:
          return 28;
      }
    }

    private void UpdateToolTip()
    {
      if (MarkerPath != null)
      {
        // Empty Info clears the tooltip; stored "\n" sequences become real line breaks.
        MarkerPath.ToolTip = string.IsNullOrEmpty(Info) ? null : Info.Replace("\\n", Environment.NewLine);
      }
    }


    // helpers

    #region helper methods (marker geometry)

    private const double DefaultBaseRadius = 20.0;
    private const double DefaultBaseDiameter = 40.0;
    private const double DefaultLineLength = 50.0;
    private const double MinLineLength = DefaultBaseRadius / 5;
    private const double DefaultLineWidth = 8.0;
    private const double DefaultArrowLength = 30.0;
    private const double DefaultArrowWidth = 24.0;

    //die teile
    private EllipseGeometry ellipseGeometry;
    private RectangleGeometry rectangleGeometry;
    private PathGeometry triangleGeometry;

    /// <summary>
    /// One style for each MarkerMode; Active is the only flashing mode.
    /// </summary>
    private static Dictionary<MarkerMode, StyleDef> markerStyles = new Dictionary<MarkerMode, StyleDef>() {
      { MarkerMode.Neutral, new StyleDef(Brushes.LightBlue, false) },
      { MarkerMode.Untouched, new StyleDef(Brushes.LightSalmon, false) },
      { MarkerMode.Selected, new StyleDef(Brushes.LightYellow, false) },
      { MarkerMode.Active, new StyleDef(Brushes.Yellow, true) },
      { MarkerMode.IO, new StyleDef(Brushes.Lime, false) },
      { MarkerMode.NIO, new StyleDef(Brushes.Red, false) }
    };
    public enum MarkerMode
    {
      Neutral,
      Untouched,
      Selected,
      Active,
      IO,
      NIO
    }

    /// <summary>
    /// erstellt den Marker (schwarz Kreis gelb Rechteck) mit dem Winkel des Drehmomentes
    /// </summary>
    private Path CreateMarkerPath(MyPoint5 startPos, MyPoint5 endPos)
    {
      // Returns null when either point is missing or cannot be converted, and ReDraw then draws
      // nothing.
      if (startPos == null || endPos == null)
        return null;

      // From here on, the geometry uses absolute canvas coordinates.
      startPos = Global.currentMarkerRepository?.RelToAbs(startPos);
      endPos = Global.currentMarkerRepository?.RelToAbs(endPos);

      if (startPos == null || endPos == null)
        return null;


      // The shape is built pointing along +X from startPos and then rotated by this angle around
      // startPos.
      double angle = GetAngle(startPos, endPos);

      Path arrow = new Path();
      arrow.Fill = FillBrush;
      arrow.Stroke = StrokeBrush;
      arrow.StrokeThickness = markerStyles[VisualMode].Flash ? FlashStrokeThickness : NormalStrokeThickness;

      RotateTransform rotation = new RotateTransform();
      rotation.Angle = angle;
      rotation.CenterX = startPos.X;
      rotation.CenterY = startPos.Y;

      // wie lang ist der marker
      double myLineLength = GetLength(startPos, endPos);
      // wenn er länger ist als wir mindestens brauchen dann wirds komplizierter weil wir den linedurchmesser brauchen - sonsts machen wir nur ein balken
      double lineLength = myLineLength - DefaultBaseRadius - DefaultArrowLength;

      // MinLineLength is 4. A 100-pixel distance leaves 100-20-30 = 50 for the line, so it becomes
      // an arrow; a 50-pixel distance leaves 0, so it becomes a plain bar.
      if (lineLength < MinLineLength)  // draw a rectangle
      {
        // In the bar case the ellipse and triangle fields keep their previous values, and only the
        // rectangle is replaced.
        rectangleGeometry = new RectangleGeometry(new Rect(startPos.X, startPos.Y, myLineLength, DefaultLineWidth));
        rectangleGeometry.Transform = rotation;

        arrow.Data = rectangleGeometry;
      }
      else  // draw an arrow
      {
        //Base fängt an wo das Objekt sein sollte
        ellipseGeometry = new EllipseGeometry(new Point(startPos.X, startPos.Y), DefaultBaseRadius, DefaultBaseRadius);
        // Starts one pixel inside the circle, and the triangle below ends two pixels early, so the
        // three parts overlap into one outline.
        rectangleGeometry = new RectangleGeometry(new Rect(startPos.X + DefaultBaseRadius - 1, startPos.Y - DefaultLineWidth / 2, lineLength, DefaultLineWidth));
        // For a 100-pixel distance the tip sits at startX + 20 + 50 + 30 - 2 = startX + 98.
        triangleGeometry = CreateTriangle(new Point(startPos.X + DefaultBaseRadius + lineLength + DefaultArrowLength - 2, startPos.Y));

        CombinedGeometry finalGeometry = CombineGeometries(ellipseGeometry, rectangleGeometry, new Geometry[] { triangleGeometry });

        // The circle gets no rotation because it is centred on the rotation centre.
        rectangleGeometry.Transform = rotation;
        triangleGeometry.Transform = rotation;
        arrow.Data = finalGeometry;
      }

      return arrow;
    }

    public enum HitPart { None, Base, Line, Arrow }

    /// <summary>
    /// Stellt fest was man angerissen hat - base - Ziel oder Linie
    /// </summary>
    public HitPart GetHitPart(MouseButtonEventArgs e)
    {
      // Tested in the path's coordinates against the geometries from the latest CreateMarkerPath
      // call; where the circle and line overlap, Base wins because it is checked first.
      var position = e.GetPosition(MarkerPath);
      if (ellipseGeometry?.FillContains(position) == true)
        return HitPart.Base;
      if (rectangleGeometry.FillContains(position))
        return HitPart.Line;
      if (triangleGeometry?.FillContains(position) == true)
        return HitPart.Arrow;
      return HitPart.None;
    }

    private CombinedGeometry CombineGeometries(Geometry g0, Geometry g1, params Geometry[] geometries)
    {
      // Pairs the geometries one after another; CombinedGeometry's default mode is Union, so the
      // result is one outline.
      CombinedGeometry combie = new CombinedGeometry(g0, g1);
      for (int index = 0; index < geometries.Length; index++)
      {
        combie = new CombinedGeometry(combie, geometries[index]);
      }
      return combie;
    }

    private PathGeometry CreateTriangle(Point tipPoint)
    {
      List<Point> points = new List<Point>();
      PathFigure pathFigure = new PathFigure();

      // A hidden object blunts the arrow: the tip is replaced by two points 15 pixels back, half
      // the arrow width apart, giving a four-cornered head.
      if (HiddenObject)
      {
        points.Add(new Point(tipPoint.X - 15, tipPoint.Y + DefaultArrowWidth / 4));
        points.Add(new Point(tipPoint.X - 15, tipPoint.Y - DefaultArrowWidth / 4));
      }
      else
      {
        points.Add(tipPoint);
      }

      points.Add(new Point(tipPoint.X - DefaultArrowLength, tipPoint.Y - DefaultArrowWidth / 2));
      points.Add(new Point(tipPoint.X - DefaultArrowLength, tipPoint.Y + DefaultArrowWidth / 2));

      // The first point starts the figure and the rest are joined by line segments; Fill still
      // covers the open figure.
      pathFigure.StartPoint = points[0];
      points.RemoveAt(0);
      foreach (Point point in points)
        pathFigure.Segments.Add(new LineSegment(point, true));
      PathGeometry pathGeometry = new PathGeometry();
      pathGeometry.Figures.Add(pathFigure);
      return pathGeometry;
    }

    private double GetAngle(MyPoint5 p1, MyPoint5 p2)
    {
      if (p1 == null || p2 == null) return 0;
      // In degrees, with screen Y pointing down, so from (0,0) to (0,10) gives 90 and the arrow
      // points down.
      return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) * 180 / Math.PI;
    }

    private double GetLength(MyPoint5 p1, MyPoint5 p2)
    {
      if (p1 == null || p2 == null) return 0;
      double dx = p2.X - p1.X;
      double dy = p2.Y - p1.Y;
      // Plain Euclidean distance, for example (0,0) to (60,80) gives 100.
      return Math.Sqrt(dx * dx + dy * dy);
    }

    #endregion

    #endregion
  }

}
