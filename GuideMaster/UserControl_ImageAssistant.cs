/*
 * Runs the image-assistant panel: it shows the picture and numbered markers of whichever
 * tightening the supplied delegate reports as selected, and lets the user load an image, add, fill
 * up or remove markers, and edit a marker's name and info. The owning AssistControl constructs it,
 * receives its shrink, expand and hide requests, and reports visibility changes back through an
 * event. A MarkerRepository bound to the image canvas calls back into this control on size
 * changes, marker selection, removals and image presence. AddMarkerEnabled is re-raised after each
 * change to a marker list, because its getter recomputes from the current tightening.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

using SolteLor;
using AlredorBasics;
using MyDebug;

using GuideMaster.ImageAssistant;

namespace GuideMaster
{
  /// <summary>
  /// Interaction logic for UserControl_ImageAssistant.xaml
  /// </summary>
  public partial class UserControl_ImageAssistant : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Supplied by the owner; every marker and image action reads the current tightening through
    /// it, and it may return null when nothing is selected, so callers check for that.
    /// </summary>
    private Func<GmTightening> GetSelectedTightening { get; set; }

    // ############# Members #################
    bool _assistIsExpanded;
    /// <summary>
    /// True while the constructor runs; Shrink_Click and Expand_Click do nothing while it is set.
    /// </summary>
    bool initActive = true;

    // ############# New Members at 30.09.2019 ##############
    #region Marker

    public ImageAssistant.MarkerRepository MarkerRepository { get; set; }
    public ImageAssistant.AssistControl AssistCtrl { get; set; }
    #endregion

    // ################ Notify-Schnittstelle ############# 
    #region Notify Interface

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Defaults to the caller's member name; computed properties such as AddMarkerEnabled are
    /// passed by name when their inputs change.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    /// <summary>
    /// Notifies only on an actual change; ImageAssistVisibilityCanged raises the notification
    /// without setting the field so the binding re-reads it.
    /// </summary>
    public bool AssistIsExpanded
    {
      get { return this._assistIsExpanded; }
      set
      {
        if (value != this._assistIsExpanded)
        {
          _assistIsExpanded = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Backed by the shared settings, so the value is common to all assistants; on change, the
    /// controls listed in the static AssistControlList are sent a notification so their bindings
    /// re-read the shared value.
    /// </summary>
    public bool AssistAutoExpand
    {
      get { return Global.settings.ImageAssistantAutoExpand; }
      set
      {
        if (value != Global.settings.ImageAssistantAutoExpand)
        {
          Global.settings.ImageAssistantAutoExpand = value;
          foreach (AssistControl assist in AssistControl.AssistControlList)
          {
            if (!assist.AssistantUserControl.AssistAutoExpand.Equals(this))
            {
              assist.AssistantUserControl.NotifyPropertyChanged("AssistAutoExpand");
            }
          }
        }
      }
    }

    /// <summary>
    /// Recomputed on each read: false without a selected tightening, true while there is no entry
    /// or fewer markers than the batch size, where a batch size of 0 or less counts as 1. Example:
    /// BatchSize 3 with two markers gives true, with three gives false.
    /// </summary>
    public bool AddMarkerEnabled
    {
      get 
      {
        GmTightening tightening = GetSelectedTightening();
        if (tightening is null)
        {
          return false;
        }

        int batchSize = tightening.BatchSize > 0 ? tightening.BatchSize : 1;
        if (tightening.ImageAssist is null || tightening.ImageAssist.MarkerList.Count < batchSize)
        {
          return true;
        }
        return false;
      }
    }

    #endregion ///////// Notify Interface

    /// <summary>
    /// Constructor for the UserControl_ImageAssistant.
    /// Must be called by the AssistControl.
    /// </summary>
    /// <param name="assistControl"></param>
    /// <param name="getSelectedTightening"></param>
    public UserControl_ImageAssistant(ImageAssistant.AssistControl assistControl, Func<GmTightening> getSelectedTightening)
    {
      initActive = true;
      AssistCtrl = assistControl;
      GetSelectedTightening = getSelectedTightening;

      // Set before InitializeComponent so the XAML bindings resolve against this control's own
      // properties.
      DataContext = this;
      InitializeComponent();

      // #### Wenn wir im Designer sind bitte returnen ####
      if (DesignerProperties.GetIsInDesignMode(this))
      {
        // In the designer no repository or event wiring is created, so MarkerRepository stays null
        // there.
        return;
      }

      // The repository draws on ImageArea_Canvas using the global image group; the delegates
      // assigned below are how it asks this control to remove markers and to react to image
      // presence.
      MarkerRepository = new MarkerRepository(ImageArea_Canvas, Global.imageAssistantImageGroup);

      MarkerRepository.ImageSizeChanged += ImageSizeChanged;
      MarkerRepository.SelectedMarkerChanged += MarkerRepository_SelectedMarkerChanged;
      MarkerRepository.RemoveMarker = RemoveMarkerAction;
      MarkerRepository.RemoveAllMarkers = RemoveAllMarkersAction;
      MarkerRepository.CurrentImageExistsCanged = CurrentImageExistsCanged;

      assistControl.VisibilityChanged_EventHandler += ImageAssistVisibilityCanged;

      // Both groups start disabled; TighteningSelectionChangedForImageAssistant and
      // UpdateMarkerGroup enable them once a tightening or a marker is selected.
      ImageAssistanceEdit_Grid.IsEnabled = false;
      Marker_GroupBox.IsEnabled = false;

      // With auto-expand on and options hidden, the panel starts collapsed until
      // CurrentImageExistsCanged expands it for an image.
      if (AssistAutoExpand)
      {
        if (!assistControl.OptionsVisible)
        {
          AssistIsExpanded = false;
        }
      }

      initActive = false;
    }

    /// <summary>
    /// Called by the repository when the image appears or disappears; with auto-expand on and
    /// options hidden, the expanded state follows whether an image exists.
    /// </summary>
    private void CurrentImageExistsCanged()
    {
      if (AssistAutoExpand)
      {
        if (!AssistCtrl.OptionsVisible)
        {
          AssistIsExpanded = MarkerRepository.CurrentImageExists;
        }
      }
    }

    // ############################################
    // ################## Marker  #################
    // ############################################
    internal AssistEntry GetSelectedAssistEntry()
    {
      // Null when no tightening is selected or it has no entry, so callers use null-conditional
      // access.
      return GetSelectedTightening()?.ImageAssist;
    }

    /// <summary>
    /// Redraws the selected entry's markers for the new image size; without an entry nothing
    /// happens.
    /// </summary>
    private void ImageSizeChanged(object sender, SizeChangedEventArgs e)
    {
      GetSelectedAssistEntry()?.ReDrawMarker();
    }

    private void MarkerRepository_SelectedMarkerChanged(object sender, MouseButtonEventArgs e)
    {
      // The sender is the clicked marker; a sender that is not a Marker gives null, which clears
      // and disables the marker group.
      Marker marker = sender as Marker;
      UpdateMarkerGroup(marker);
    }

    /// <summary>
    /// Undraw, then remove from the list, then re-raise AddMarkerEnabled because a slot became
    /// free.
    /// </summary>
    private void RemoveMarkerAction(Marker marker)
    {
      marker?.UnDraw();
      GetSelectedAssistEntry()?.MarkerList.Remove(marker);
      NotifyPropertyChanged("AddMarkerEnabled");
    }

    private void RemoveAllMarkersAction()
    {
      AssistEntry assist = GetSelectedAssistEntry();
      if (assist != null)
      {
        // Each marker is undrawn before the list is cleared, since afterwards there is no entry
        // left to undraw it from.
        assist.MarkerList.ForEach(m => { m.UnDraw(); });
        assist.MarkerList.Clear();
      }
      NotifyPropertyChanged("AddMarkerEnabled");
    }

    private void UpdateMarkerGroup(Marker marker)
    {
      if (marker != null)
      {
        Marker_GroupBox.IsEnabled = true;
        Marker_GroupBox.Header = Global.GetLoc("ImgAss_Marker") + $" {marker.Number}";
        MarkerName_HintTextBox.HintText = marker.Number.ToString();
        // Info stores line breaks as a literal backslash-n, turned into real newlines for display,
        // the reverse of MarkerInfo_TextBox_TextChanged.
        MarkerName_HintTextBox.SetTextSave(marker.Text,MarkerName_TextBox_TextChanged);
        MarkerInfo_TextBox.SetTextSave(marker.Info?.Replace(@"\n", Environment.NewLine), MarkerInfo_TextBox_TextChanged);
      }
      else
      {
        // With no marker, the header shows only the localized label and both boxes are emptied.
        Marker_GroupBox.IsEnabled = false;
        Marker_GroupBox.Header = Global.GetLoc("ImgAss_Marker");
        MarkerName_HintTextBox.HintText = null;
        MarkerName_HintTextBox.SetTextSave(null, MarkerName_TextBox_TextChanged);
        MarkerInfo_TextBox.SetTextSave(null, MarkerInfo_TextBox_TextChanged);
      }
    }

    // ######################################################
    // ################## Helper Functions ##################
    // ######################################################

    internal void TighteningSelectionChangedForImageAssistant(GmTightening newTightening, bool isEditable)
    {
      // With the assistant switched off globally nothing is updated, so the canvas keeps what it
      // showed before.
      if(AssistControl.IsEnabled is false)
      {
        return;
      }
      // The canvas is cleared before the new entry draws, so markers of the previous tightening
      // never remain.
      MarkerRepository.SetImage(null);
      MarkerRepository.RemoveAllElements();
      // The Add marker button follows the new tightening's marker count.
      NotifyPropertyChanged("AddMarkerEnabled");

      AssistEntry assist = newTightening?.ImageAssist;
      if (assist != null)
      {
        ImageName_TextBlock.Text = assist.ImageName;
        ImageName_TextBlock.ToolTip = assist.ImageName;

        UseMarker_CheckBox.IsChecked = assist.IsUsed;

        // Only an entry marked as used is drawn; an unused entry still shows its image name.
        if (assist.IsUsed)
        {
          assist.InitialDrawAll();
        }
      }
      else
      {
        ImageName_TextBlock.Text = null;
        ImageName_TextBlock.ToolTip = null;
        UseMarker_CheckBox.IsChecked = false;
      }

      // Editing requires an editable view and a selected tightening; a negative batch size keeps
      // it disabled.
      if (isEditable && newTightening != null && newTightening.BatchSize >= 0)
      {
        ImageAssistanceEdit_Grid.IsEnabled = true;

        // optional, wenn nicht passiert das trotzdem, nur zu anderem Zeitpunkt
        newTightening.RefreshAssistStatus();
      }
      else
      {
        ImageAssistanceEdit_Grid.IsEnabled = false;
      }
      // No marker is selected after a switch, so the marker group is reset.
      UpdateMarkerGroup(null);
    }

    private void ImageAssistVisibilityCanged(object sender, AssistControl.VisibilityChangedEventArgs e)
    {
      // Hidden and Shrunk both collapse the expander and Expanded opens it; afterwards
      // AssistIsExpanded is re-announced.
      switch (e.To)
      {
        case AssistControl.ImageAssistantVisibilities.Hidden:
          ImagePanelBigSmall_Expander.IsExpandedNoEvents = false;
          break;
        case AssistControl.ImageAssistantVisibilities.Shrunk:
          ImagePanelBigSmall_Expander.IsExpandedNoEvents = false;
          break;
        case AssistControl.ImageAssistantVisibilities.Expanded:
          ImagePanelBigSmall_Expander.IsExpandedNoEvents = true;
          break;
      }
      NotifyPropertyChanged("AssistIsExpanded");
    }

    #region AssistControlButtons
    private void Shrink_Click(object sender, RoutedEventArgs e)
    {
      if (initActive || AssistCtrl.InitActive)
      {
        return;
      }

      AssistCtrl.Shrink();
    }

    private void Expand_Click(object sender, RoutedEventArgs e)
    {
      if (initActive || AssistCtrl.InitActive)
      {
        return;
      }

      AssistCtrl.Expand();
    }
    /// <summary>
    /// Unlike Shrink and Expand, hiding is not blocked while initialization runs.
    /// </summary>
    private void Hide_Click(object sender, RoutedEventArgs e)
    {
      AssistCtrl.Hide();
    }

    /// <summary>
    /// The *All handlers act on every assistant through static AssistControl methods.
    /// </summary>
    private void HideAll_Click(object sender, RoutedEventArgs e)
    {
      AssistControl.HideAll();
    }

    private void ShrinkAll_Click(object sender, RoutedEventArgs e)
    {
      AssistControl.ShrinkAll();
    }

    private void ExpandAll_Click(object sender, RoutedEventArgs e)
    {
      AssistControl.ExpandAll();
    }
    #endregion


    // ##############################################
    // ############### Events #######################
    // ##############################################

    #region Events

    private void UseMarker_Click(object sender, RoutedEventArgs e)
    {
      GmTightening tightening = GetSelectedTightening();
      if (tightening is null)
      {
        return;
      }

      AssistEntry assist;

      // Checking creates an empty entry or redraws an existing one and marks it used; unchecking
      // undraws a used entry and decides whether to discard it.
      if ((sender as CheckBox).IsChecked == true)
      {
        if (tightening.ImageAssist is null)
        {
          tightening.ImageAssist = new AssistEntry();
          assist = tightening.ImageAssist;
        }
        else
        {
          assist = tightening.ImageAssist;
          assist?.DrawImage();
          assist?.ReDrawMarker();
        }
        if (assist != null)
        {
          assist.IsUsed = true;
        }
        
      }
      else
      {
        assist = tightening.ImageAssist;
        if (assist != null && assist.IsUsed)
        {
          assist.IsUsed = false;
          assist.UndrawAll();

          // The inner test reads as (VisualMode is Untouched) is false, so the entry, its image
          // and markers are deleted when there is no image reference or no marker is in a mode
          // other than Untouched. Example: three markers all Untouched delete everything; one
          // marker in another mode keeps the entry, only unused.
          if (string.IsNullOrEmpty(assist.ImageReferenceName) ||
              assist.MarkerList.FirstOrDefault(m => m.VisualMode is Marker.MarkerMode.Untouched is false) is null)
          // Falls der Klick darauf hinweist das gar kein Bild hinterlegt werden soll, 
          // dann nehmen wir an das alle Marker vorher verifiziert waren.
          // Wir löschen also das Tightening-Assist-Objekt und damit das Bild.
          // D.h wir löschen die Marker ebenfalls. 
          // Die Marker würden wir also eh nicht wiederfinden, da es das Objekt nicht mehr gibt
          // Wir räumen auf.
          {
            assist.DeleteImage();
            tightening.ImageAssist = null;
            ImageName_TextBlock.Text = null;
          }
          else
          {
            assist = null;
          }
        }
      }
      // Runs on every path past the null check, so status displays follow the IsUsed change.
      tightening.RefreshAssistStatus();
    }

    private void RemoveImageAndMarker_Click(object sender, RoutedEventArgs e)
    {
      GmTightening tightening = GetSelectedTightening();
      AssistEntry assist = GetSelectedAssistEntry();
      // Both a tightening and an entry are needed; otherwise the click is ignored.
      if (tightening is null || assist is null)
      {
        return;
      }
      assist.UndrawAll();
      assist.DeleteImage();
      tightening.ImageAssist = null;
      NotifyPropertyChanged("AddMarkerEnabled");

      UseMarker_CheckBox.IsChecked = false;
      ImageName_TextBlock.Text = null;
    }


    private void SelectNewImage_Click(object sender, RoutedEventArgs e)
    {
      string fileName = SelectImage(Global.settings.LastImageAssistPath);

      // Only a successful pick from a free folder updates the remembered folder;
      // SelectUsedImage_Click leaves it unchanged.
      if (string.IsNullOrEmpty(fileName) is false)
      {
        Global.settings.LastImageAssistPath = Path.GetDirectoryName(fileName);
      }
    }

    private void SelectUsedImage_Click(object sender, RoutedEventArgs e)
    {
      SelectImage(Global.imageAssistantImageGroup.GroupFolderPath);
    }

    private string SelectImage(string path)
    {
      // Returns null when the dialog is cancelled or no tightening is selected, and then nothing
      // changes.
      string fileName = FileDialog.GetFileNameFromDialogLoad(Global.GetLoc("ImgAss_LoadImage"),
        FileDialog.StdSuffix.Images, directory: path);
      MyDbg.WriteLine($"Result: '{fileName}'");

      if (string.IsNullOrEmpty(fileName))
      {
        return null;
      }

      GmTightening tightening = GetSelectedTightening();
      if (tightening is null)
      {
        return null;
      }

      // Captured before the new image draws; if the area differs afterwards, all markers are set
      // back to Untouched.
      Rect oldActiveArea = Global.currentMarkerRepository.ActiveArea;

      Misc.ShowBusyPointer();
      UseMarker_CheckBox.IsChecked = true;
      AssistEntry assist;
      if (tightening.ImageAssist is null)
      {
        assist = new AssistEntry();
        assist.IsUsed = true;
        tightening.ImageAssist = assist;
      }
      else
      {
        assist = tightening.ImageAssist;
        assist.IsUsed = true;
      }
      // IsUsed of an existing entry changes outside the ImageAssist setter, so the grids' Ref
      // column is told here.
      tightening.RefreshAssistStatus();

      // A file outside the group folder always replaces the old reference through RemoveImage and
      // AddImage; a file already in that folder does so only when its name differs, so reselecting
      // the current image keeps it.
      if (Path.GetDirectoryName(fileName).Equals(Global.imageAssistantImageGroup.GroupFolderPath) is false)
      {
        Global.imageAssistantImageGroup.RemoveImage(assist.ImageReferenceName);
        assist.ImageReferenceName = Global.imageAssistantImageGroup.AddImage(fileName);
      }
      else
      {
        if (Path.GetFileName(fileName) != assist.ImageReferenceName)
        {
          Global.imageAssistantImageGroup.RemoveImage(assist.ImageReferenceName);
          assist.ImageReferenceName = Global.imageAssistantImageGroup.AddImage(fileName);
        }
      }

      // Drawn only after the reference is set, so the new image is the one shown.
      assist.InitialDrawAll();
      ImageName_TextBlock.Text = assist.ImageName;
      ImageName_TextBlock.ToolTip = assist.ImageName;
      if (Global.currentMarkerRepository.ActiveArea.Equals(oldActiveArea) is false)
      {
        assist.SetVisualModeForAll(Marker.MarkerMode.Untouched);
      }

      Misc.ShowNormalPointer();
      return fileName;
    }

    public void MarkerName_TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox textBox = sender as TextBox;
      // Edits go to the entry's selected marker; with none selected the text is not stored.
      Marker marker = GetSelectedAssistEntry()?.GetSelectedMarker();
      if (marker != null)
      {
        marker.Text = textBox.Text;
      }
    }

    public void MarkerInfo_TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox textBox = sender as TextBox;
      Marker marker = GetSelectedAssistEntry()?.GetSelectedMarker();
      if (marker != null)
      {
        // Example: lines typed as a, Enter, b are saved as a\nb with a literal backslash.
        marker.Info = textBox.Text.Replace(Environment.NewLine, @"\n");
      }
    }

    private void ImageAssistShrunk_Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      MyDbg.WriteLine(e.ClickCount);
      // Only a double click on the shrunk grid expands it; the click count is logged for every
      // press.
      if (e.ClickCount == 2)
      {
        AssistCtrl.Expand();
      }
    }

    private void AddMarker_Click(object sender, RoutedEventArgs e)
    {
      GmTightening tightening = GetSelectedTightening();
      if (tightening is null || tightening.ImageAssist is null || string.IsNullOrEmpty(tightening.ImageAssist.ImageName))
      {
        Misc.BeepPointer();
        return;
      }
      // A batch size of 0 or less allows one marker, and the list must still have room.
      int batchSize = tightening.BatchSize > 0 ? tightening.BatchSize : 1;
      if (tightening.ImageAssist.MarkerList.Count >= batchSize)
      {
        Misc.BeepPointer();
        return;
      }

      // Takes the lowest number from 1 to batchSize not yet used, e.g. markers 1 and 3 with batch
      // size 4 give 2; 0 means none is free.
      int number = 0;
      for (int i = 1; i <= batchSize; i++)
      {
        if (tightening.ImageAssist.MarkerList.Exists(m=>m.Number == i) is false)
        {
          number = i;
          break;
        }
      }

      if (number == 0)
      {
        Misc.BeepPointer();
        return;
      }

      // New markers start at fixed positions, marker at (0.2, 0.2) and object at (0.8, 0.2), in
      // Untouched mode.
      Marker marker = new Marker(number)
      {
        MarkerPosition = new MyPoint5(0.2, 0.2),
        ObjectPosition = new MyPoint5(0.8, 0.2),
        VisualMode = Marker.MarkerMode.Untouched
      };

      marker.InitialDraw();
      tightening.ImageAssist.AddMarker(marker);
      NotifyPropertyChanged("AddMarkerEnabled");
    }

    private void AddMissingMarkers_Click(object sender, RoutedEventArgs e)
    {
      GmTightening tightening = GetSelectedTightening();
      if (tightening?.ImageAssist is null)
      {
        return;
      }
      // Missing numbers are filled in columns: each marker reaches lineOffset to the right of its
      // start, and the loop stops once that end would reach 1.
      int batchSize = tightening.BatchSize > 0 ? tightening.BatchSize : 1;
      // Leerer rand vom Bild aus
      double xPosUsed = 0.1; 
      double yPosUsed = 0.1;
      double incrementX = 0.13;  // X-Abstand, der verwendet wird, um beim nächsten freien Marker zu springen
      double incrementY = 0.2; // Y-Abstand, der verwendet wird, um beim nächsten freien Marker zu springen
      double lineOffset = 0.3; // X-Ausdehnung des Markers
      int allIterations = 0; // Wird für yPosUsed verwendet, damit die verschiedenen Stellen im Bild wahrscheinlicher verwendet
                    // die Y-Ausdehnung bleibt bei incrementY ungefähr gleich, das wollen wir nicht

      for (int i = 1; i <= batchSize && xPosUsed + lineOffset < 1; i++)
      {
        // Only gaps are filled; existing numbers are skipped.
        if (tightening.ImageAssist.MarkerList.Exists(m => m.Number == i) is false)
        {
          Marker marker = new Marker(i)
          {
            MarkerPosition = new MyPoint5(xPosUsed, yPosUsed),
            ObjectPosition = new MyPoint5(xPosUsed + lineOffset, yPosUsed),
            VisualMode = Marker.MarkerMode.Untouched
          };
          marker.InitialDraw();

          // A marker outside the active area is removed, the column moves right by 0.13, y
          // restarts at 0.2 or 0.1 alternately, and i-- retries the same number. Example: first
          // shift gives x 0.23, y 0.2; second gives x 0.36, y 0.1. A marker inside is kept and the
          // next goes 0.2 lower.
          if (MarkerRepository.IsInsideActiveArea(marker) is false)
          {
            marker.UnDraw();
            xPosUsed += incrementX;
            allIterations++;
            yPosUsed = (allIterations & 1) == 0 ? 0.1 : 0.2;
            i--;
          }
          else
          {
            tightening.ImageAssist.AddMarker(marker);            
            yPosUsed += incrementY;
          }
        }
      }
      // Re-raised once after the loop, covering all markers added.
      NotifyPropertyChanged("AddMarkerEnabled");
    }

    private void RemoveAllMarkers_Click(object sender, RoutedEventArgs e)
    {
      RemoveAllMarkersAction();
    }

    #endregion ///////// Events


    private void ImagePanelBigSmall_Expander_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Any size change of the expander resets the image through the repository reached via
      // AssistCtrl.
      AssistCtrl.AssistantUserControl.MarkerRepository.ResetImage();
    }
  }
}
