/*
 * Builds a one-page A4 wheel-change certificate with Spire.Pdf from an order and its tightening
 * results, saves it in the data folder and opens it. The layout is drawn top-down with a running y
 * coordinate: logo and date at the top right, then the heading, lines for plate, worker and target
 * torque, a grid of per-wheel results with rendered wheel images, the comment, a signature line
 * and a fixed footer. The wheel images come from the order's WPF wheel canvases, which GetPdfImage
 * rasterizes to PNG. The logo name and scale and the footer text come from the current skin in
 * Global.
 */
using MsgBoxDialog;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GuideMaster
{
    public class CreatePdf
    {
        public void CreateCertificate(List<EVBEVEL.TighteningResult> tighteningResultList, EVBEVEL.Order order)
        {
            // Create a pdf document.
            PdfDocument doc = new PdfDocument();
            doc.ViewerPreferences.HideToolbar = false;
            doc.ViewerPreferences.FitWindow = true;

            // Create one page
            var converter = new PdfUnitConvertor();
            var margins = new PdfMargins();
            // Converts 1 cm to points (about 28.35) and uses it for all four margins.
            margins.Top = converter.ConvertUnits(1, PdfGraphicsUnit.Centimeter, PdfGraphicsUnit.Point);
            margins.Bottom = margins.Top;
            margins.Left = converter.ConvertUnits(1, PdfGraphicsUnit.Centimeter, PdfGraphicsUnit.Point);
            margins.Right = margins.Left;

            PdfPageBase page = doc.Pages.Add(PdfPageSize.A4, margins);

            var fontHeadLine = new PdfTrueTypeFont(new Font("Arial", 24, FontStyle.Bold), true);
            var fontText = new PdfTrueTypeFont(new Font("Arial", 16, FontStyle.Regular), true);
            var fontSubTitle = new PdfTrueTypeFont(new Font("Arial", 16, FontStyle.Bold), true);
            var fontSmall = new PdfTrueTypeFont(new Font("Arial", 11, FontStyle.Regular), true);

            PdfBrush brushBlack = PdfBrushes.Black;
            PdfBrush brushGray = PdfBrushes.Gray;
            PdfBrush brushRed = PdfBrushes.Red;
            PdfBrush brushDarkGreen = PdfBrushes.DarkGreen;

            // Initialize string format
            PdfStringFormat alignCenter = new PdfStringFormat(PdfTextAlignment.Center);
            PdfStringFormat alignLeft = new PdfStringFormat(PdfTextAlignment.Left);
            PdfStringFormat alignRight = new PdfStringFormat(PdfTextAlignment.Right);

            float x;
            float y = 0;
            // x spacing between two words
            float spaceLeftRightMiddle = 5;
            // additional y spacing between two lines
            float spaceLines = 0;

            // draw logo
            PdfImage logo = GetPdfImageFromResources(Global.currentEvbeVelSkin.PdfLogoName);
            float logoWidth = logo.Width * Global.currentEvbeVelSkin.PdfLogoScale;
            float logoHeight = logo.Height * Global.currentEvbeVelSkin.PdfLogoScale;
            // Right-aligns the logo at the top edge; the date is then centered under it, 5 points
            // below.
            x = page.Canvas.ClientSize.Width - logoWidth;
            page.Canvas.DrawImage(logo, x, y, logoWidth, logoHeight);

            // draw date
            page.Canvas.DrawString(DateTime.Now.ToShortDateString(), fontText, brushBlack,
                x + logoWidth / 2, y + logoHeight + spaceLeftRightMiddle, alignCenter);

            // headline
            float xCenter = (page.Canvas.ClientSize.Width - logoWidth) / 2;

            // xCenter is the middle of the width to the left of the logo, so the heading stays
            // clear of it; with a client width of about 538 and a 100-wide logo it is about 219. y
            // restarts at 10 because the heading sits beside the logo, not under it.
            y = 10;
            page.Canvas.DrawString("Radwechsel - Bescheinigung", fontHeadLine, brushBlack, xCenter, y, alignCenter);
            // Each line advances y by the headline font's height measured on its label; 60 points
            // of extra space follow the heading.
            y += fontHeadLine.MeasureString("Radwechsel - Bescheinigung").Height;
            y += 60;

            // Labels are right-aligned to end at x = 140 and values are left-aligned 5 points
            // after it, giving two columns.
            x = 140;

            // license plate
            page.Canvas.DrawString("Kennzeichen:", fontSubTitle, brushBlack, x, y, alignRight);
            page.Canvas.DrawString(order.licensePlate, fontText, brushBlack, x + spaceLeftRightMiddle, y, alignLeft);
            y += fontHeadLine.MeasureString("Kennzeichen:").Height;

            // spaceLines is 0, so these add no extra gap.
            y += spaceLines; // new line

            // worker name
            page.Canvas.DrawString("Monteur:", fontSubTitle, brushBlack, x, y, alignRight);
            page.Canvas.DrawString(order.workerName, fontText, brushBlack, x + spaceLeftRightMiddle, y, alignLeft);
            y += fontHeadLine.MeasureString("Monteur:").Height;

            y += spaceLines; // new line

            // torque and tolerance
            page.Canvas.DrawString("Soll-Anzugswert:", fontSubTitle, brushBlack, x, y, alignRight);
            page.Canvas.DrawString($"{order.torque}N·m    Toleranz: {order.tolerance}%",
                fontText, brushBlack, x + spaceLeftRightMiddle, y, alignLeft);
            y += fontHeadLine.MeasureString("Soll-Anzugswert:").Height;
            y += 60;

            // Create a grid with 8 columns and set Width
            PdfGrid grid = new PdfGrid();
            // Eight columns: a value and a percent column for each of the four wheels.
            grid.Columns.Add(8);

            //Set Width for columns
            float colWidth = page.Canvas.ClientSize.Width / grid.Columns.Count;
            // Even split; with about 538 points of client width, each column is about 67 wide.
            for (int i = 0; i < grid.Columns.Count; ++i)
            {
                grid.Columns[i].Width = colWidth;
            }

            // Create the header rows
            PdfGridRow header = grid.Rows.Add();
            // Three header rows come before the result rows: wheel names, wheel images and units.
            PdfGridRow headerImage = grid.Rows.Add();
            PdfGridRow header2 = grid.Rows.Add();

            header.Style.Font = fontSubTitle;
            // Text rows are 1.5 times the font height; the image row is a fixed 100 points.
            header.Height = header.Style.Font.Height * 1.5f;
            headerImage.Height = 100f;
            header2.Style.Font = fontText;
            header2.Height = header2.Style.Font.Height * 1.5f;

            // Set string format for centering
            PdfStringFormat centerVert = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle);

            // add texts: 1. header row
            string[] texts = { "vorne links", "vorne rechts", "hinten links", "hinten rechts" };
            // This transparent pen is applied only to the header cells; the result rows keep the
            // grid's default borders.
            PdfBorders borders = new PdfBorders();
            borders.All = new PdfPen(PdfBrushes.Transparent);
            // Wheel i uses columns 2i and 2i+1: the name and image cells span both, and the unit
            // row fills each one separately.
            for (int i = 0; i < texts.Length; i++)
            {
                header.Cells[i * 2].Value = texts[i];
                header.Cells[i * 2].StringFormat = centerVert;
                header.Cells[i * 2].ColumnSpan = 2;
                header.Cells[i * 2].Style.Borders = borders;
                // only higher row for image
                headerImage.Cells[i * 2].ColumnSpan = 2;
                headerImage.Cells[i * 2].Style.Borders = borders;
                // subheader for units
                header2.Cells[i * 2].Value = "[N·m]";
                header2.Cells[i * 2].StringFormat = centerVert;
                header2.Cells[i * 2 + 1].Value = "[∆ %]";
                header2.Cells[i * 2 + 1].StringFormat = centerVert;
                header2.Cells[i * 2].Style.Borders = borders;
                header2.Cells[i * 2 + 1].Style.Borders = borders;
            }

            // canvas to image
            float imgWidth = headerImage.Height - 5;
            // Maps column pair i to an index in order.wheels: the pairs labeled front left, front
            // right, rear left and rear right take wheels 3, 0, 2 and 1, which in Car's
            // AddCarWheels are the left-top, right-top, left-lower and right-lower positions.
            int[] wheelPositions = { 3, 0, 2, 1 };
            for (int i = 0; i < order.wheels.Count; ++i)
            {
                PdfGridCellContentList pl = new PdfGridCellContentList();
                PdfGridCellContent ct = new PdfGridCellContent();
                ct.Image = GetPdfImage(order.wheels[wheelPositions[i]].WheelCanvas);
                ct.ImageSize = new SizeF(imgWidth, imgWidth);
                // Centers the image in the two spanned columns, 2 points from the top: (67 + 67 -
                // 95) / 2 ≈ 20.
                ct.ImageLocation = new PointF((grid.Columns[i * 2].Width + grid.Columns[i * 2 + 1].Width - imgWidth) / 2, 2);
                pl.List.Add(ct);
                headerImage.Cells[i * 2].Value = pl;
            }

            // add texts: further rows
            for (int rowIndex = 0; rowIndex < tighteningResultList.Count; rowIndex++)
            {
                var row = grid.Rows.Add();
                row.Style.Font = fontText;
                row.Height = row.Style.Font.Height * 1.5f;

                foreach (PdfGridCell cell in row.Cells)
                {
                    cell.StringFormat = centerVert;
                }

                string format = "0.0"; // one digit behind comma is enough

                // A wheel's value and percent cells share one color: dark green when its okay flag
                // is set, red otherwise.
                row.Cells[0].Value = tighteningResultList[rowIndex].valueLeftFront.ToString(format);
                row.Cells[0].Style.TextBrush = tighteningResultList[rowIndex].okayLeftFront ? brushDarkGreen : brushRed;
                row.Cells[1].Value = tighteningResultList[rowIndex].percentLeftFront.ToString(format);
                row.Cells[1].Style.TextBrush = tighteningResultList[rowIndex].okayLeftFront ? brushDarkGreen : brushRed;

                row.Cells[2].Value = tighteningResultList[rowIndex].valueRightFront.ToString(format);
                row.Cells[2].Style.TextBrush = tighteningResultList[rowIndex].okayRightFront ? brushDarkGreen : brushRed;
                row.Cells[3].Value = tighteningResultList[rowIndex].percentRightFront.ToString(format);
                row.Cells[3].Style.TextBrush = tighteningResultList[rowIndex].okayRightFront ? brushDarkGreen : brushRed;

                row.Cells[4].Value = tighteningResultList[rowIndex].valueLeftBack.ToString(format);
                row.Cells[4].Style.TextBrush = tighteningResultList[rowIndex].okayLeftBack ? brushDarkGreen : brushRed;
                row.Cells[5].Value = tighteningResultList[rowIndex].percentLeftBack.ToString(format);
                row.Cells[5].Style.TextBrush = tighteningResultList[rowIndex].okayLeftBack ? brushDarkGreen : brushRed;

                row.Cells[6].Value = tighteningResultList[rowIndex].valueRightBack.ToString(format);
                row.Cells[6].Style.TextBrush = tighteningResultList[rowIndex].okayRightBack ? brushDarkGreen : brushRed;
                row.Cells[7].Value = tighteningResultList[rowIndex].percentRightBack.ToString(format);
                row.Cells[7].Style.TextBrush = tighteningResultList[rowIndex].okayRightBack ? brushDarkGreen : brushRed;
            }

            // Draws the grid at the left edge below the order lines; y then moves past its drawn
            // height plus 15.
            PdfLayoutResult result = grid.Draw(page, new PointF(0, y));
            y += result.Bounds.Height + 15;

            // comment
            x = 0;
            page.Canvas.DrawString("Anmerkungen:", fontSubTitle, brushBlack, x, y, alignLeft);
            y += fontHeadLine.MeasureString("Anmerkungen:").Height + spaceLines;
            page.Canvas.DrawString(order.comment, fontText, brushBlack, x, y, alignLeft);

            // horizontal line for signature
            x = 400;
            y += 150;
            page.Canvas.DrawString("Unterschrift", fontSmall, brushGray, x, y, alignLeft);
            float vertOffsetLine = 2;
            // The 150-point gray line is drawn 2 points above the label's top, so it runs just
            // over the word.
            page.Canvas.DrawLine(new PdfPen(brushGray), new PointF(x, y - vertOffsetLine), new PointF(x + 150, y - vertOffsetLine));

            // footer
            x = 0;
            // The footer uses a fixed y of 770, however far the content above reached.
            y = 770;
            page.Canvas.DrawString(Global.currentEvbeVelSkin.PdfFooterText, fontSmall, brushGray, x, y, alignLeft);

            // Same file name each time, so a new certificate replaces the previous one in the data
            // folder.
            string path = Path.Combine(Global.dataFolderName, Constants.pdfCertificateName);
            bool isSaved;
            // Retries saving for as long as the user answers Yes; any exception counts as a
            // failure, and any other answer leaves the loop with isSaved false.
            do
            {
                try
                {
                    doc.SaveToFile(path);
                    isSaved = true;
                }
                catch (Exception)
                {
                    isSaved = false;
                }

                if (!isSaved)
                {
                    MsgBox.ParentWindow = Global.evbevelMainWindow;
                    var res = MsgBox.Show("Das PDF-Dokument konnte nicht angezeigt werden.\nErneut versuchen?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                    if (res != System.Windows.MessageBoxResult.Yes)
                        break;
                }
            }
            while (!isSaved);

            // Closed on both outcomes, after the last save attempt.
            doc.Close();

            // Hands the saved file to explorer, which opens it with the associated application.
            if (isSaved)
                Process.Start("explorer", path);
        }

        private PdfImage GetPdfImage(Canvas canvas)
        {
            // Renders the canvas at 96 DPI into a bitmap of its Width and Height truncated to
            // whole pixels, encodes it as PNG into memory, and loads a PdfImage from that stream.
            // The canvas must have an explicit Width and Height, as the wheel canvases do; at
            // scale 1 a wheel canvas gives a 10 by 30 bitmap.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            MemoryStream ms = new MemoryStream();
            int width = (int)canvas.Width;
            int height = (int)canvas.Height;
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(canvas);
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            encoder.Save(ms);
            PdfImage image = PdfImage.FromStream(ms);
            ms.Close();
            return image;
        }

        private PdfImage GetPdfImageFromResources(string imageName)
        {
            // Pack URI into the GuideMaster assembly's EVBEVEL/Images resources. imageName comes
            // from the current skin.
            return PdfImage.FromStream(System.Windows.Application.GetResourceStream(
                new Uri("/GuideMaster;component/EVBEVEL/Images/" + imageName, UriKind.Relative)).Stream);
        }
    }
}
