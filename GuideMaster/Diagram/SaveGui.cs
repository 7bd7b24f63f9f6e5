/*
 * Renders WPF visuals into 96 dpi bitmaps and writes them to disk. A grid goes as PNG to a chosen
 * file name, while a border or any other visual goes as JPEG to a fixed test file in the user's
 * documents folder. Every method creates its file with File.Create, so an existing file of that
 * name is overwritten.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GuideMaster.Diagram
{
    public static class SaveGui
    {
        public static void CreateImage3(Border border, int width, int height)
        {
            // Forces a layout pass so the border is rendered with current sizes; the bitmap size
            // comes from the arguments, not from the border.
            border.InvalidateMeasure();
            border.UpdateLayout();

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
            bmp.Render(border);

            // Freezing makes the bitmap read-only before it is handed to the encoder.
            bmp.Freeze();

            var jpegEncoder = new JpegBitmapEncoder();

            jpegEncoder.Frames.Add(BitmapFrame.Create(bmp));

            using (var fs = File.Create(GetTestImageFileName()))
            {
                jpegEncoder.Save(fs);
            }
        }

        public static void SaveAsImage(string fileName, System.Windows.Controls.Grid grid)
        {
            // The bitmap takes the grid's current rendered size, truncated to whole pixels, e.g.
            // 640.7 becomes 640.
            int width = (int)grid.ActualWidth;
            int height = (int)grid.ActualHeight;
            grid.InvalidateMeasure();
            grid.UpdateLayout();

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
            bmp.Render(grid);

            bmp.Freeze();

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bmp));

            using (var fs = File.Create(fileName))
            {
                pngEncoder.Save(fs);
            }
        }

        /// <summary>
        /// Renders the visual and saves it as a JPEG at quality 90 to the test file.
        /// </summary>
        public static void CreateImage(Visual visual, int width, int height)
        {
            Image image = new Image();
            RenderTargetBitmap targetBitmap = new RenderTargetBitmap(180,180, 96.0, 96.0, PixelFormats.Pbgra32);
            targetBitmap.Render(visual);
            image.Source = targetBitmap;

            using (FileStream stream = File.Create(GetTestImageFileName()))
            {
                var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
                encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// The test image goes to _GuideMaster in the user's documents, created if missing.
        /// </summary>
        private static string GetTestImageFileName()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "_GuideMaster");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "testimage.jpg");
        }
    }
}
