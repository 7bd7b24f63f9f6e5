// Replaces Spire.Barcode's BarCodeGenerator, which no package registry serves. ZXing.Net encodes the
// code (Code 128, GS1-128 for EAN128, QR); the bars, the top text and the readable data line are
// drawn with WPF and the result is written as PNG.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace Spire.Barcode
{
    /// <summary>
    /// Creates the barcode image described by a BarcodeSettings
    /// </summary>
    public class BarCodeGenerator
    {
        private const double Dpi = 96;
        private readonly BarcodeSettings settings;

        public BarCodeGenerator(BarcodeSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Encodes the data and draws the code with its texts
        /// </summary>
        /// <returns>The image, to be saved as PNG</returns>
        public BarcodeImage GenerateImage()
        {
            bool is2D = settings.Type == BarCodeType.QRCode;
            string data = is2D && !string.IsNullOrEmpty(settings.Data2D) ? settings.Data2D : settings.Data;
            BitMatrix matrix = Encode(data);

            double module = ToPixels(settings.X);
            double codeWidth = matrix.Width * module;
            double codeHeight = is2D ? matrix.Height * module : ToPixels(settings.BarHeight);

            FormattedText topText = null;
            if (settings.ShowTopText && !string.IsNullOrEmpty(settings.TopText))
            {
                var font = settings.TopTextFont ?? new System.Drawing.Font("Arial", 12);
                topText = CreateText(settings.TopText, font);
            }
            FormattedText dataText = null;
            if (settings.ShowText)
                dataText = CreateText(data, new System.Drawing.Font("Arial", 12));

            double width = codeWidth;
            double height = codeHeight;
            if (topText != null)
            {
                width = Math.Max(width, topText.Width);
                height += topText.Height;
            }
            if (dataText != null)
            {
                width = Math.Max(width, dataText.Width);
                height += dataText.Height;
            }

            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, Math.Ceiling(width), Math.Ceiling(height)));
                double y = 0;
                if (topText != null)
                {
                    dc.DrawText(topText, new Point((width - topText.Width) / 2, y));
                    y += topText.Height;
                }
                double x0 = (width - codeWidth) / 2;
                // A linear code has one row; each row of a 2D code is one module high.
                int rows = is2D ? matrix.Height : 1;
                double rowHeight = is2D ? module : codeHeight;
                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < matrix.Width; col++)
                    {
                        if (!matrix[col, row])
                            continue;
                        // Adjacent dark modules become one rectangle, so no seams show between them.
                        int start = col;
                        while (col + 1 < matrix.Width && matrix[col + 1, row])
                            col++;
                        dc.DrawRectangle(Brushes.Black, null,
                            new Rect(x0 + start * module, y + row * rowHeight, (col - start + 1) * module, rowHeight));
                    }
                }
                y += codeHeight;
                if (dataText != null)
                    dc.DrawText(dataText, new Point((width - dataText.Width) / 2, y));
            }

            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), Dpi, Dpi, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return new BarcodeImage(bitmap);
        }

        /// <summary>
        /// ZXing encodes the data with one pixel per module and its default quiet zone
        /// </summary>
        private BitMatrix Encode(string data)
        {
            var hints = new Dictionary<EncodeHintType, object>();
            BarcodeFormat format;
            switch (settings.Type)
            {
                case BarCodeType.EAN128:
                    // GS1-128: Code 128 starting with FNC1
                    format = BarcodeFormat.CODE_128;
                    hints[EncodeHintType.GS1_FORMAT] = true;
                    break;
                case BarCodeType.QRCode:
                    format = BarcodeFormat.QR_CODE;
                    // QRCodeECL.L; ZXing picks the data mode from the data (byte mode for any text
                    // beyond digits and upper-case letters), which the reader decodes the same way.
                    hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.L;
                    break;
                default:
                    // Code128SetMode.Auto: ZXing chooses the code sets itself
                    format = BarcodeFormat.CODE_128;
                    break;
            }
            return new MultiFormatWriter().encode(data, format, 0, 0, hints);
        }

        /// <summary>
        /// Converts a length in the settings' unit to pixels at 96 dpi
        /// </summary>
        private double ToPixels(float value)
        {
            switch (settings.Unit)
            {
                case System.Drawing.GraphicsUnit.Point:
                    return value * Dpi / 72;
                case System.Drawing.GraphicsUnit.Inch:
                    return value * Dpi;
                case System.Drawing.GraphicsUnit.Millimeter:
                    return value * Dpi / 25.4;
                case System.Drawing.GraphicsUnit.Document:
                    return value * Dpi / 300;
                default:
                    return value;
            }
        }

        private static FormattedText CreateText(string text, System.Drawing.Font font)
        {
            var typeface = new Typeface(new FontFamily(font.FontFamily.Name),
                font.Italic ? FontStyles.Italic : FontStyles.Normal,
                font.Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, font.SizeInPoints * Dpi / 72, Brushes.Black, 1.0);
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A generated barcode image
    /// </summary>
    public class BarcodeImage
    {
        private readonly BitmapSource bitmap;

        internal BarcodeImage(BitmapSource bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>
        /// Writes the image as PNG file
        /// </summary>
        public void Save(string fileName)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
                encoder.Save(stream);
        }
    }
}
