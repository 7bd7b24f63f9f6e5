using System;
using System.Globalization;
using System.Resources;
using System.Windows.Markup;

// {Loc key} without prefix: the extension is registered into the WPF presentation namespace. WPF
// honours this only from a referenced assembly, which is why it lives here and not in the program.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "SolteLor.Translations")]

namespace SolteLor.Translations
{
  /// <summary>
  /// Markup extension {Loc key}: the localized text of key (Misc.GetLoc, current UI culture) from
  /// the program's resources. The program sets ResourceManager before its first window is built.
  /// </summary>
  [MarkupExtensionReturnType(typeof(string))]
  public class LocExtension : MarkupExtension
  {
    /// <summary>
    /// Resources the keys are looked up in (the program's Properties.Resource.ResourceManager).
    /// </summary>
    public static ResourceManager ResourceManager { get; set; }

    [ConstructorArgument("key")]
    public string Key { get; set; }

    public LocExtension()
    {
    }

    public LocExtension(string key)
    {
      Key = key;
    }

    /// <summary>
    /// Without a ResourceManager (e.g. in the designer) the key itself is shown.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (ResourceManager == null)
      {
        return Key;
      }
      return Misc.GetLoc(ResourceManager, CultureInfo.CurrentUICulture, Key);
    }
  }
}
