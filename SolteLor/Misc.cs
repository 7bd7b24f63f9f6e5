/*
 * Static helpers with no fields of their own, used by the library's WPF controls and by
 * application code. They cover symbol-font checks, image and brush lookup, the pointer and window
 * frame, merging XAML dictionaries, localized text, restarting, text measurement, colour mixing
 * and converting between System.Drawing and WPF images. Localized texts come from the library's
 * resource manager through GetLoc, which CheckFonts, RestartApp and MultiStart use for their
 * message boxes. The image and brush helpers read Application.Current.Resources, so they need a
 * running Application whose dictionaries, as merged by EnableStyle, hold the requested keys.
 */
using MsgBoxDialog;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolteLor
{
  public class Misc
  {
    /// <summary>
    /// Bit flags, so several symbol fonts can be combined; Wingdings123 is 2|4|8 = 14 and selects
    /// all three Wingdings fonts at once.
    /// </summary>
    [Flags]
    public enum Fonts
    {
      Webdings = 1 << 0,
      Wingdings = 1 << 1,
      Wingdings2 = 1 << 2,
      Wingdings3 = 1 << 3,
      Wingdings123 = Wingdings | Wingdings2 | Wingdings3
    }

    /// <summary>
    /// Builds the list of wanted family names from the flags plus moreFonts, then looks each one up
    /// among the installed families by exact, case-sensitive FontFamily.Name. Missing names are
    /// sorted and listed in a warning box.
    /// </summary>
    public static bool CheckFonts(Fonts fonts, IEnumerable<string> moreFonts, bool showDialog)
    {
      System.Drawing.Text.InstalledFontCollection installedFonts = new System.Drawing.Text.InstalledFontCollection();
      System.Drawing.FontFamily[] fontFamilies = installedFonts.Families;

      List<string> missedFonts = new List<string>();
      List<string> usedFonts = new List<string>();
      // user given fonts
      if (fonts.HasFlag(Fonts.Webdings))
      {
        usedFonts.Add("Webdings");
      }
      if (fonts.HasFlag(Fonts.Wingdings))
      {
        usedFonts.Add("Wingdings");
      }
      if (fonts.HasFlag(Fonts.Wingdings2))
      {
        // The flag name has no space but the installed family name does, so Wingdings2 maps to
        // "Wingdings 2"; the same holds for Wingdings 3.
        usedFonts.Add("Wingdings 2");
      }
      if (fonts.HasFlag(Fonts.Wingdings3))
      {
        usedFonts.Add("Wingdings 3");
      }
      // A null moreFonts adds nothing; a name given twice is checked twice and is listed twice if
      // missing.
      if (moreFonts != null)
      {
        usedFonts.AddRange(moreFonts);
      }
      foreach (string used in usedFonts)
      {
        if (fontFamilies.FirstOrDefault(f => f.Name == used) == null)
        {
          missedFonts.Add(used);
        }
      }
      if (showDialog && missedFonts.Count > 0)
      {
        MsgBox mb = new MsgBox(GetLoc("Misc_FontsMissing"), MessageBoxButton.OK, MessageBoxImage.Warning);
        missedFonts.Sort();
        mb.AddListing(missedFonts);
        mb.Show();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Checks the symbol fonts the LookButtons use and shows a dialog if some are missing.
    /// </summary>
    public static bool CheckFonts()
    {
      return CheckFonts(Fonts.Webdings | Fonts.Wingdings123, null, true);
    }

    public static bool AppRunsAsAdmin()
    {
      WindowsIdentity identity = WindowsIdentity.GetCurrent();
      WindowsPrincipal principal = new WindowsPrincipal(identity);
      return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static Image GetImage(string name)
    {
      // A missing key gives null from the resource indexer, and the callers below pass that on as
      // null; a resource of another type throws InvalidCastException.
      return (Image)Application.Current.Resources[name];
    }

    public static ImageBrush GetImageBrush(string name)
    {
      Image image = GetImage(name);
      if (image == null)
      {
        return null;
      }
      // A new brush built from the resource Image's Source, with its Opacity and Stretch copied so
      // it paints like the Image.
      ImageBrush imageBrush = new ImageBrush(image.Source);
      imageBrush.Opacity = image.Opacity;
      imageBrush.Stretch = image.Stretch;
      return imageBrush;
    }

    public static ImageSource GetImageSource(string name)
    {
      Image image = GetImage(name);
      if (image == null)
      {
        return null;
      }
      return image.Source;
    }

    public static void ShowBusyPointer()
    {
      // OverrideCursor applies to the whole application until it is reset, so each ShowBusyPointer
      // needs a matching ShowNormalPointer.
      Mouse.OverrideCursor = Cursors.Wait;
    }

    public static void ShowNormalPointer()
    {
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Blocks the calling thread for 250 ms and then clears the override, which also removes a busy
    /// pointer set by ShowBusyPointer.
    /// </summary>
    public static void BeepPointer()
    {
      Mouse.OverrideCursor = Cursors.No;
      Thread.Sleep(250);
      Mouse.OverrideCursor = null;
    }

    public static void EnableFullFrame(Window window, bool enable)
    {
      if (enable)
      {
        window.Hide();
        window.WindowState = WindowState.Maximized;
        window.WindowStyle = WindowStyle.None;
        window.ResizeMode = ResizeMode.NoResize;
        window.Show();
      }
      else
      {
        // Leaving full frame restores a bordered, resizable window and shrinks it to MinWidth by
        // MinHeight rather than to its earlier size.
        window.WindowState = WindowState.Normal;
        window.WindowStyle = WindowStyle.SingleBorderWindow;
        window.ResizeMode = ResizeMode.CanResize;
        window.Width = window.MinWidth;
        window.Height = window.MinHeight;
      }
    }

    public static void EnableStyle(string fileName)
    {
      // The relative URI points into this library's own assembly, so fileName must be a XAML
      // resource compiled into SolteLor.
      Uri uri = new Uri("SolteLor;component/" + fileName, UriKind.Relative);
      ResourceDictionary resourceDictionary = new ResourceDictionary();
      resourceDictionary.Source = uri;
      // Compares by Source, so a repeated call does not merge the same file again.
      if (!Application.Current.Resources.MergedDictionaries.Any(d => d.Source == uri))
      {
        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
      }
    }

    #region Localization

    internal static string GetLoc(string name, params object[] args)
    {
      CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
      return GetLoc(Properties.Resource.ResourceManager, cultureInfo, name, args);
    }

    internal static string GetLocLang(string name, string language, params object[] args)
    {
      // A null or empty language uses the current UI culture; any other value is parsed as a
      // culture name with user overrides, and an unknown name throws CultureNotFoundException.
      CultureInfo cultureInfo = string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture : new CultureInfo(language, true);
      return GetLoc(Properties.Resource.ResourceManager, cultureInfo, name, args);
    }

    /// <summary>
    /// Looks the name up in the given culture, falls back to English for a null or blank text, and
    /// returns "#####" if that is blank too. Example: the text "Open %1", then a backslash and n,
    /// then "now", called with "a.txt", gives "Open a.txt" and "now" on two lines.
    /// </summary>
    public static string GetLoc(ResourceManager resourceManager, CultureInfo cultureInfo, string name, params object[] args)
    {
      string locString = resourceManager.GetString(name, cultureInfo);
      if (locString == null || locString.Trim() == "")
      {
        CultureInfo ci = new CultureInfo("en", true);
        locString = resourceManager.GetString(name, ci);
        if (locString == null || locString.Trim() == "")
        {
          return "#####";
        }
        // Logged only when the English fallback was used, naming the key that lacks a translation.
        MyDebug.MyDbg.WriteLine("missing translation for " + name + " '" + locString + "'");
      }
      locString = locString.Replace("\\n", Environment.NewLine);//	"\\n" --> Environment.NewLine
      for (int i = 0; i < args.Length; i++)
      {
        // Placeholders are 1-based: "%1" takes args[0]. The highest index is replaced first, so
        // "%1" never matches the start of "%10".
        int j = args.Length - 1 - i;
        locString = locString.Replace(String.Format("%{0}", j + 1), args[j].ToString());
      }
      return locString;
    }

    #endregion

    #region program management

    public static void RestartApp(string programName)
    {
      // A null or empty name is replaced by a localized default before it fills %1 of the restart
      // message.
      if (string.IsNullOrEmpty(programName))
      {
        programName = GetLoc("Message_RestartProgramDefaultName");
      }
      MsgBox mb = new MsgBox(GetLoc("Message_RestartProgram", programName), MessageBoxImage.Information, true);
      mb.Show();
      // Sleeps 2 s on the calling thread so the message can be read before the new process starts
      // and this one shuts down.
      Thread.Sleep(2000);
      RestartApp();
    }

    public static void RestartApp()
    {
      // The single-start guard is released first, so the new copy, started before this one has
      // shut down, does not find this copy still running.
      MultiStart.Current?.Allow();
      Process.Start(Basics.ProgramPathAndName);
      Application.Current.Shutdown();
    }

    #endregion

    #region wpf stuff

    private static double MeasureString(Button b, string text)
    {
      // Forwards to the Control overload, which uses the button's font settings and returns 0 for
      // null text.
      return MeasureString(b as Control, text);
    }

    public static double MeasureString(TextBlock tb, string text = null)
    {
      return MeasureStringExt(tb, text).Width;
    }

    public static System.Windows.Media.FormattedText MeasureStringExt(TextBlock tb, string text = null)
    {
      // A null text measures the TextBlock's current Text instead.
      return MeasureStringExt(tb.FlowDirection, tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch, tb.FontSize, tb.Foreground, text ?? tb.Text);
    }

    public static double MeasureString(TabItem tabItem)
    {
      // Only string headers are measured; a header of any other type, such as a content element,
      // gives 0.
      if (tabItem.Header is string sHeader)
      {
        return MeasureString(tabItem, sHeader);
      }
      return 0;
    }

    public static double MeasureString(Control control, string text)
    {
      if (control == null || text == null)
      {
        return 0;
      }
      return MeasureStringExt(control.FlowDirection, control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch, control.FontSize, control.Foreground, text).Width;
    }

    /// <summary>
    /// Builds a FormattedText in the current culture with pixelsPerDip 1.0; the MeasureString
    /// overloads use its Width as the text width. A null text is measured as empty, giving width 0.
    /// </summary>
    public static System.Windows.Media.FormattedText MeasureStringExt(FlowDirection flowDirection, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize, Brush foreground, string text)
    {
      if (text == null)
      {
        text = "";
      }
      Typeface typeFace = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
      return new System.Windows.Media.FormattedText(text,
        CultureInfo.CurrentCulture, flowDirection, typeFace, fontSize, foreground, new NumberSubstitution(),
        1.0);
    }

    public static SolidColorBrush SaturationBrush(SolidColorBrush mainBrush, double saturation)
    {
      // Saturation 1 mixes in 0 percent white and keeps the colour, and saturation 0 gives pure
      // white. Example: 0.5 gives mixPercent 50, so a red channel of 100 becomes
      // (255*50+100*50)/100 = 177 after integer division.
      return MixBrushes(mainBrush, Brushes.White, (int)((1.0 - saturation) * 100.0));
    }

    public static SolidColorBrush TransparentBrush(SolidColorBrush brush, double opacity)
    {
      SolidColorBrush newBrush = new SolidColorBrush(brush.Color);
      newBrush.Opacity = opacity;
      return newBrush;
    }

    /// <summary>
    /// Blends each ARGB channel by integer percentage, and a mixPercent within 0 to 100 keeps every
    /// channel in byte range. Example: mixPercent 25, main A=255 and mix A=0 give (0*25+255*75)/100
    /// = 191.
    /// </summary>
    public static SolidColorBrush MixBrushes(SolidColorBrush mainBrush, SolidColorBrush mixBrush, int mixPercent)
    {
      int mainPercent = 100 - mixPercent;
      byte a = (byte)((mixBrush.Color.A * mixPercent + mainBrush.Color.A * mainPercent) / 100);
      byte r = (byte)((mixBrush.Color.R * mixPercent + mainBrush.Color.R * mainPercent) / 100);
      byte g = (byte)((mixBrush.Color.G * mixPercent + mainBrush.Color.G * mainPercent) / 100);
      byte b = (byte)((mixBrush.Color.B * mixPercent + mainBrush.Color.B * mainPercent) / 100);
      return new SolidColorBrush(Color.FromArgb(a, r, g, b));
    }

    #endregion

    #region System.Drawing stuff

    /// System.Drawing.Image to WPF image
    /// https://stackoverflow.com/a/58232811/8133067
    public static Image ConvertImageToWpfImage(System.Drawing.Image image)
    {
      if (image == null)
      {
        throw new ArgumentNullException("image", "Image darf nicht null sein.");
      }
      System.Windows.Controls.Image wpfImage;
      using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image))
      {
        using (MemoryStream ms = new MemoryStream())
        {
          bitmap.Save(ms, ImageFormat.Bmp);
          BitmapImage bmpImg = new BitmapImage();
          bmpImg.BeginInit();
          // The decoder gets its own MemoryStream over a copied array that is never closed, so
          // disposing ms and bitmap after EndInit does not take the pixel data away from bmpImg.
          bmpImg.StreamSource = new MemoryStream(ms.ToArray());
          bmpImg.EndInit();
          wpfImage = new System.Windows.Controls.Image { Source = bmpImg };
        }
      }
      return wpfImage;
    }

    /// WPF image to System.Drawing.Image
    /// https://www.c-sharpcorner.com/UploadFile/ef3a99/how-to-convert-images-from-wpf-to-windows-forms-and-vice-v/
    public static System.Drawing.Image ConvertControlsImageToDrawingImage(System.Windows.Controls.Image image)
    {
      MemoryStream memstream = new MemoryStream();
      BmpBitmapEncoder encoder = new BmpBitmapEncoder();
      // The frame is reloaded from the string form of image.Source, so this works only when that
      // string is a URI the decoder can open, such as a file or pack URI.
      encoder.Frames.Add(BitmapFrame.Create(new Uri(image.Source.ToString(), UriKind.RelativeOrAbsolute)));
      encoder.Save(memstream);
      // Rewound so FromStream reads the BMP from its start; the stream is left open because a GDI+
      // Image made from a stream needs it for its whole lifetime.
      memstream.Position = 0;
      return System.Drawing.Image.FromStream(memstream);
    }

    #endregion
  }
}
