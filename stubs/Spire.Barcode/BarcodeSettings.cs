// Replaces Spire.Barcode's BarcodeSettings and its enums (BarCodeType, Code128SetMode, QRCodeDataMode,
// QRCodeECL), which no package registry serves. Only the members BelriRia's Barcode calls; the
// barcode itself is made by ZXing.Net in BarCodeGenerator.

namespace Spire.Barcode
{
    /// <summary>
    /// Barcode symbologies
    /// </summary>
    public enum BarCodeType
    {
        EAN128,
        Code128,
        QRCode,
    }

    /// <summary>
    /// Code 128 code set choice
    /// </summary>
    public enum Code128SetMode
    {
        /// <summary>The encoder chooses and switches the code sets</summary>
        Auto,
    }

    /// <summary>
    /// QR code data mode
    /// </summary>
    public enum QRCodeDataMode
    {
        Byte,
    }

    /// <summary>
    /// QR code error correction level
    /// </summary>
    public enum QRCodeECL
    {
        /// <summary>About 7 % of the code words can be restored</summary>
        L,
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// What the barcode image shows and how large it is
    /// </summary>
    public class BarcodeSettings
    {
        /// <summary>
        /// Takes the library's licence key. The replacement needs none, so the key is not used.
        /// </summary>
        public static void ApplyKey(string key)
        {
        }

        /// <summary>Unit of X and BarHeight</summary>
        public System.Drawing.GraphicsUnit Unit { get; set; } = System.Drawing.GraphicsUnit.Pixel;
        public BarCodeType Type { get; set; } = BarCodeType.Code128;
        /// <summary>Width of the narrowest bar, or of one QR module</summary>
        public float X { get; set; } = 1f;
        /// <summary>Height of the bars of a linear code</summary>
        public float BarHeight { get; set; } = 50f;
        public Code128SetMode Code128SetMode { get; set; } = Code128SetMode.Auto;
        public QRCodeDataMode QRCodeDataMode { get; set; } = QRCodeDataMode.Byte;
        public QRCodeECL QRCodeECL { get; set; } = QRCodeECL.L;
        /// <summary>Text above the code, shown when ShowTopText is set</summary>
        public string TopText { get; set; }
        public bool ShowTopText { get; set; }
        public System.Drawing.Font TopTextFont { get; set; }
        /// <summary>Shows the data as readable text below the code</summary>
        public bool ShowText { get; set; }
        /// <summary>Data of a linear code</summary>
        public string Data { get; set; }
        /// <summary>Data of a two-dimensional code (QR)</summary>
        public string Data2D { get; set; }
    }
}
