/*
 * Picks one of three looks, either from a "look" command-line argument or from a given default. It
 * then merges the library's colour, image and gadget XAML dictionaries into the application
 * resources and sets the look's brushes from them. The logo, icon and row brushes are computed on
 * each access, so they depend on those dictionaries staying merged.
 */
using AlredorBasics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor
{
  /// <summary>
  /// Chooses the brand look; Solrirel has its own logo, icon and contact text, while Obbetix and
  /// Pink share the Alredor ones.
  /// </summary>
  public class ProgramVariants
  {
    public enum Variants
    {
      Obbetix,
      Solrirel,
      Pink
    }

    public Variants Variant { get; private set; }
    public SolidColorBrush MajorBrush { get; private set; }
    /// <summary>
    /// Computed on each access; saturation 0.2 mixes the major colour with roughly 80 percent
    /// white, giving a pale tint for selected rows.
    /// </summary>
    public SolidColorBrush SelectedDataGridRowBackgroundBrush { get { return Misc.SaturationBrush(MajorBrush, 0.2); } }
    public SolidColorBrush SelectedDataGridRowTextBrush { get { return Brushes.Black; } }
    public Image CompanyLogo { get { return Variant == Variants.Solrirel ? GetImage("SolrirelLogo") : GetImage("AlredorLogo"); } }
    public Image ProgramIcon { get { return Variant == Variants.Solrirel ? GetImage("SolrirelIcon") : GetImage("AlredorIcon32"); } }
    public string InfoText
    {
      get
      {
        return
          Variant != Variants.Solrirel ? "© Example Instruments AG\n" +
          "    Sample Street 1, 12345 Sampletown, Germany\n" +
          "    +49 000 0000 0\n" +
          "    info@instruments.example\n" +
          "    www.instruments.example" :
          "© Sample Precision Company\n" +
          "    100 Main St. Sampleville, CA 00000\n" +
          "    Tel: 555-0100\n" +
          "    Fax: 555-0101\n" +
          "    contact@precision.example\n" +
          "    www.precision.example";
      }
    }
    public SolidColorBrush TextBrush { get; private set; }
    public SolidColorBrush OkayBrush { get; private set; }
    public SolidColorBrush ErrorBrush { get; private set; }

    /// <summary>
    /// Chains to the other constructor, so the arguments are parsed before any style is merged.
    /// </summary>
    public ProgramVariants(string[] arg, Variants defaultVariant)
      : this(GetVariantFromArgs(arg, defaultVariant))
    {
    }

    public ProgramVariants(Variants variant)
    {
      Variant = variant;
      // The dictionaries must be merged before SetColors, because its brush lookups would
      // otherwise read null for the missing keys.
      Misc.EnableStyle(@"Styles/Colors.xaml");
      Misc.EnableStyle(@"Styles/Images.xaml");
      Misc.EnableStyle(@"Styles/Gadgets.xaml");
      SetColors();
    }

    private static Variants GetVariantFromArgs(string[] args, Variants defaultVariant)
    {
      string look = Basics.GetArgument(args, "look");
      if (string.IsNullOrEmpty(look))
      {
        return defaultVariant;
      }
      // Matching ignores case; any unknown value falls back to Obbetix, not to defaultVariant.
      switch (look.ToUpper())
      {
        case "SOLRIREL":
          return Variants.Solrirel;

        case "PINK":
          return Variants.Pink;

        default:
          return Variants.Obbetix;
      }
    }

    public static string[] GetArgs()
    {
      // Lists the accepted "look" values except Obbetix, which is the fallback anyway.
      return new string[] { "SOLRIREL", "PINK" };
    }

    private void SetColors()
    {
      OkayBrush = Brushes.Green;
      ErrorBrush = Brushes.Red;
      if (Variant == Variants.Solrirel)
      {
        MajorBrush = GetBrush("Solrirel_MainBrush");
        TextBrush = GetBrush("Solrirel_TextBlockOkayBrush");
      }
      else if (Variant == Variants.Pink)
      {
        MajorBrush = Brushes.HotPink;
        // Pink reuses the Solrirel text brush.
        TextBrush = GetBrush("Solrirel_TextBlockOkayBrush");
      }
      else
      {
        MajorBrush = GetBrush("Alredor_MainBrush");
        TextBrush = GetBrush("Alredor_TextBlockOkayBrush");
        // Only the Obbetix look uses its main colour as the okay colour; the others keep green.
        OkayBrush = MajorBrush;
      }
    }

    #region wpf helpers

    private SolidColorBrush GetBrush(string name)
    {
      // A missing key yields null; a resource of another type throws InvalidCastException.
      return (SolidColorBrush)Application.Current.Resources[name];
    }

    private Image GetImage(string name)
    {
      return (Image)Application.Current.Resources[name];
    }

    #endregion wpf helpers
  }
}
