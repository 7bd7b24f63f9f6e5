namespace BelriRia.Properties {
  /// <summary>
  ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
  /// </summary>
  // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
  // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
  // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die ResX-Datei und führen Sie dann ResGen
  // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public class Resource {
    #region accessor
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resource() {
    }

    /// <summary>
    ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
      get {
        if (object.ReferenceEquals(resourceMan, null)) {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelriRia.Properties.Resource", typeof(Resource).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    /// <summary>
    ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen
    ///   Threads für alle Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture {
      get {
        return resourceCulture;
      }
      set {
        resourceCulture = value;
      }
    }
    #endregion
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die SEL ähnelt.
    ///   (Identifier für SELECTED im Barcode)
    /// </summary>
    public static string Barcode_Cmd_SEL {
      get {
        return ResourceManager.GetString("Barcode_Cmd_SEL", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Copy ähnelt.
    /// </summary>
    public static string Context_Copy {
      get {
        return ResourceManager.GetString("Context_Copy", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Create ähnelt.
    /// </summary>
    public static string Context_Create {
      get {
        return ResourceManager.GetString("Context_Create", resourceCulture);
      }
    }

    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Add ähnelt.
    /// </summary>
    public static string Context_Seq_Add {
      get {
        return ResourceManager.GetString("Context_Seq_Add", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Go back to the barcode called by the delegate function ähnelt.
    /// </summary>
    public static string Context_Seq_Back_TT {
      get {
        return ResourceManager.GetString("Context_Seq_Back_TT", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Clear all barcodes of the actually created sequence ähnelt.
    /// </summary>
    public static string Context_Seq_Clear_TT {
      get {
        return ResourceManager.GetString("Context_Seq_Clear_TT", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Copy the actually created sequence to the clipboard ähnelt.
    /// </summary>
    public static string Context_Seq_Copy {
      get {
        return ResourceManager.GetString("Context_Seq_Copy", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Create ähnelt.
    /// </summary>
    public static string Context_Seq_Create {
      get {
        return ResourceManager.GetString("Context_Seq_Create", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Sequence ähnelt.
    /// </summary>
    public static string Context_Seq_Title {
      get {
        return ResourceManager.GetString("Context_Seq_Title", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Barcode ähnelt.
    /// </summary>
    public static string Context_Title {
      get {
        return ResourceManager.GetString("Context_Title", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Click for creating, double-click to check ähnelt.
    /// </summary>
    public static string MiniImage_TT {
      get {
        return ResourceManager.GetString("MiniImage_TT", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Format ähnelt.
    /// </summary>
    public static string Req_BarcodeFormat {
      get {
        return ResourceManager.GetString("Req_BarcodeFormat", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die List of barcode commands ähnelt.
    /// </summary>
    public static string Req_BarcodeList {
      get {
        return ResourceManager.GetString("Req_BarcodeList", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Barcode commands ähnelt.
    /// </summary>
    public static string Req_Commands {
      get {
        return ResourceManager.GetString("Req_Commands", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Generation of a barcode
    ///for the command ähnelt.
    /// </summary>
    public static string Req_CreateBarcode_Text {
      get {
        return ResourceManager.GetString("Req_CreateBarcode_Text", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Open barcode project ähnelt.
    /// </summary>
    public static string Req_CreateBarcode_Title {
      get {
        return ResourceManager.GetString("Req_CreateBarcode_Title", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Description ähnelt.
    /// </summary>
    public static string Req_Description {
      get {
        return ResourceManager.GetString("Req_Description", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Selection ähnelt.
    /// </summary>
    public static string Req_Select {
      get {
        return ResourceManager.GetString("Req_Select", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Sucht eine lokalisierte Zeichenfolge, die Get argument from ähnelt.
    /// </summary>
    public static string Req_Select_TT {
      get {
        return ResourceManager.GetString("Req_Select_TT", resourceCulture);
      }
    }
  }
}
