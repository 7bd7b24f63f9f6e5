/*
 * Builds a sequence certificate as a PDF with Spire.PDF from a SequenceHeader and a Sequence, then
 * optionally prints it, saves it and opens it. Create sets up the document metadata and a
 * zero-margin page whose frame and footer come from template elements. It then draws a header
 * block: logo, date and user on the right, and title and label/value rows on the left. Next it
 * walks the sequence elements, drawing one step row per element with one reusable grid and, for
 * tightenings, a result table with another. The current page and a running y coordinate are passed
 * by ref to AddPageIfRequired, which appends pages up to Defs.MaxPages. Pass and fail counts
 * gathered in the loop decide the overall symbol, which is drawn on the first page after the
 * signature block.
 */
using GuideMaster.Database;
using MsgBoxDialog;
using MyDebug;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;
using Spire.Pdf.Print;
using SolteLor;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GuideMaster.PDF {

	public class CreateSequencePdf {

		#region Variables

		/// <summary>
		/// Outcome of the last save attempt in Create. The save loop sets it, and the file is
		/// opened only when it is true. Inside the element loop a local bool? of the same name
		/// shadows it.
		/// </summary>
		private bool success;

		#endregion

		#region Test

		/// <summary>
		/// Looks up a localised string in the PDF language setting, which can differ from the
		/// language Global.GetLoc uses for the station label and the message boxes. The args are
		/// passed through for formatting.
		/// </summary>
		internal static string GetLocPdf(string name, params object[] args) {
			return Global.GetLocL(name, Global.settings.Pdf.Language, args);
		}

		/// <summary>
		/// https://www.e-iceblue.com/Tutorials/Spire.PDF/Spire.PDF-Program-Guide/Page/Add-Pages-to-PDF-Document-in-C-VB.Net.html
		/// </summary>
		public void Create(SequenceHeader header, Sequence sequence, bool showDocument,
			string filePathName = null, bool printDocument = false
		) {

			// Every layout switch below is read from this settings object; defs supplies the
			// fonts, brushes and string formats.
			PdfSettings settings = Global.settings.Pdf;
			Defs defs = new Defs();
			PdfDocument doc = new PdfDocument();
			// Menu bar and tool bar visibility in the viewer follow the settings; the window fits
			// the page and shows the document title.
			doc.ViewerPreferences.HideMenubar = !settings.ShowDocumentMenuBar;
			doc.ViewerPreferences.HideToolbar = !settings.ShowDocumentToolBar;
			doc.ViewerPreferences.FitWindow = true;
			doc.ViewerPreferences.DisplayTitle = true;
			doc.ViewerPreferences.HideWindowUI = false;
			doc.DocumentInformation.Title = GetLocPdf("PDF_Doc_GuideMasterCertificate");
			doc.DocumentInformation.Author = "Example Tools GmbH & Co.KG";
			doc.DocumentInformation.Subject = GetLocPdf("PDF_Doc_Certificate");
			doc.DocumentInformation.Creator = "GuideMaster";
			doc.DocumentInformation.Producer = "FreeSpire.PDF";
			// The custom properties store sequence data as strings in the file's information
			// dictionary; overall_result is added later only when a result symbol is drawn.
			doc.DocumentInformation.SetCustomProperty("sequence_name", sequence.Name);
			doc.DocumentInformation.SetCustomProperty("sequence_steps", sequence.Entries.ToString());
			doc.DocumentInformation.SetCustomProperty("sequence_start", header.StartTime.ToString());
			doc.DocumentInformation.SetCustomProperty("sequence_end", header.EndTime.ToString());

			doc.PageSettings.Size = ComboPageFormat.GetSize(settings.PageFormat);
			// Page margins are zero. The frame comes from the template elements below, whose size
			// is the frame size in centimetres converted to points. For example, 1.5 cm becomes about 42.5 pt.
			doc.PageSettings.Margins = new PdfMargins(0);

			PdfUnitConvertor unitCvtr = new PdfUnitConvertor();
			float size = ComboFrameSize.GetSize(settings.FrameSize);
			// One converted value is used for all four sides of the frame.
			PdfMargins margin = new PdfMargins(
				unitCvtr.ConvertUnits(size, PdfGraphicsUnit.Centimeter, PdfGraphicsUnit.Point)
			);

			// When the footer is disabled the text is empty. When it is enabled but no text is
			// set, a built-in multi-line default is used. Otherwise the user's footer text is
			// used.
			string footerText = settings.EnableFooter
				? (string.IsNullOrEmpty(settings.FooterText)
					? "Example Tools GmbH & Co. KG\n" +
						"Musterweg 1\n" +
						"00000 Musterstadt" : settings.FooterText) : "";
			// Turns a literal backslash-n typed in the settings into a real line break, so "A\nB"
			// prints as two lines.
			footerText = footerText.Replace(@"\n", Environment.NewLine);

			// Left and right frame strips span the full page height, and the top strip spans the
			// full width; the drawing below positions content by page.Canvas.ClientSize.
			doc.Template.Left = new PdfPageTemplateElement(margin.Left, doc.PageSettings.Size.Height);
			doc.Template.Right = new PdfPageTemplateElement(margin.Right, doc.PageSettings.Size.Height);
			doc.Template.Top = new PdfPageTemplateElement(doc.PageSettings.Size.Width, margin.Top);
			doc.Template.Bottom = Footer.CreateFooterTemplate(doc, margin, defs, footerText, settings.ShowPageNumbers);

			PdfPageBase page = doc.Pages.Add();

			// y is the running vertical position on the current page. sx is the gap between a
			// label that is right-aligned to end at x and its value, which is left-aligned at x +
			// sx.
			float x;
			float y = 0;
			float sx = 5;

			#region Header

			// LogoFile that overrides the resource image
			if(settings.EnableLogo) {
				// The logo is scaled to fit a 200 × 100 box while keeping its aspect ratio. For
				// example, a 400 × 100 image gives scaleW 0.5 and scaleH 1.0, so it is drawn at
				// 200 × 50.
				float desiredWidth = 200;
				float desiredHeight = 100;
				PdfImage image;
				// With no logo file set, a bundled resource image is used instead.
				if (string.IsNullOrEmpty(settings.LogoFile)) image = GetPdfImageFromResources("obbetix-logo-1248x221.png");
				else image = PdfImage.FromFile(settings.LogoFile);
				if (image != null) {
					float scaleW = desiredWidth / image.Width;
					float scaleH = desiredHeight / image.Height;
					float scale = Math.Min(scaleW, scaleH);

					float scaledWidth = image.Width * scale;
					float scaledHeight = image.Height * scale;

					// Places the logo so that its right edge meets the right edge of the client
					// area.
					x = page.Canvas.ClientSize.Width - scaledWidth;

					if (settings.EnableLogo) {
						page.Canvas.DrawImage(image, x, y, scaledWidth, scaledHeight);
						y += scaledHeight + 5;
					}
				}
				
			}

			// Date
			if (settings.EnableDate) {
				// This is the date the PDF is generated, not the date the sequence ran.
				string date = DateTime.Now.ToShortDateString();
				x = page.Canvas.ClientSize.Width;
				page.Canvas.DrawString(
					date,
					defs.FontDocumentHeader,
					defs.BrushBlack,
					x, y, defs.FormatRight
				);
				y += defs.FontDocumentHeader.MeasureString(date).Height;
			}

			// User
			if (settings.EnableUserName) {
				string username = Environment.UserName;
				x = page.Canvas.ClientSize.Width;
				page.Canvas.DrawString(
					username,
					defs.FontDocumentHeader,
					defs.BrushBlack,
					x, y, defs.FormatRight
				);
				y += defs.FontDocumentHeader.MeasureString(username).Height;
			}

			// y1 marks where the right-hand column ends, plus 10. The overall result symbol is
			// drawn there later on the first page. Its height is measured over both possible
			// symbols so the same space is reserved either way.
			float y1 = y + 10;
			float finalSymbolHeight = defs.FontFinalSymbol.MeasureString("√X").Height;

			// The left-hand column starts again at the top and shares vertical space with the
			// right-hand column.
			x = y = 0;

			string text;

			if (settings.EnableTitle) {
				text = !string.IsNullOrEmpty(settings.TitleText)
					? settings.TitleText : GetLocPdf("PDF_Doc_Certificate");
				page.Canvas.DrawString(
					text,
					defs.FontDocumentTitle,
					defs.BrushBlack,
					x, y, defs.FormatLeft
				);
				y += defs.FontDocumentTitle.MeasureString(text).Height;
				y += 20;
			}

			// Labels end at x = 140 and values start at 145.
			x = 140;

			text = sequence.Origin == Sequence.SequenceOrigin.Tightening
				? GetLocPdf("PDF_Doc_Tightening") : GetLocPdf("PDF_Doc_Sequence");

			page.Canvas.DrawString(
				text,
				defs.FontDocumentHeaderBold,
				defs.BrushBlack,
				x, y, defs.FormatRight
			);

			page.Canvas.DrawString(
				header.Name,
				defs.FontDocumentHeader,
				defs.BrushBlack,
				x + sx, y, defs.FormatLeft
			);

			// Each label row advances by the height of the larger title font, which keeps the row
			// spacing even.
			y += defs.FontDocumentTitle.MeasureString(text).Height;

			text = GetLocPdf("PDF_Doc_Execution");
			string text1 = "-";
			page.Canvas.DrawString(
				text,
				defs.FontDocumentHeaderBold,
				defs.BrushBlack,
				x, y, defs.FormatRight
			);
			// The execution time shows "-" unless both times are set. When start and end fall on
			// the same day, the end is shown as a time only, e.g. start - 14:05:10; otherwise the
			// full end timestamp is shown.
			if(header.StartTime != DateTime.MinValue && header.EndTime != DateTime.MinValue) {
				if(header.StartTime.Date == header.EndTime.Date)
					text1 = string.Format("{0} - {1}", header.StartTime, header.EndTime.ToLongTimeString());
				else
					text1 = string.Format("{0} - {1}", header.StartTime, header.EndTime);
			}
			page.Canvas.DrawString(
				text1,
				defs.FontDocumentHeader,
				defs.BrushBlack,
				x + sx, y, defs.FormatLeft
			);

			y += defs.FontDocumentTitle.MeasureString(text).Height;

			// This label is looked up in the UI language through Global.GetLoc, not in the PDF
			// language.
			if(settings.ShowStationId && Global.settings.StationId != null) {
				text = Global.GetLoc("Settings_Storage_StationId");
				page.Canvas.DrawString(
					text,
					defs.FontDocumentHeaderBold,
					defs.BrushBlack,
					x, y, defs.FormatRight
				);
				page.Canvas.DrawString(
					Global.settings.StationId,
					defs.FontDocumentHeader,
					defs.BrushBlack,
					x + sx, y, defs.FormatLeft
				);

				y += defs.FontDocumentTitle.MeasureString(text).Height;
			}

			if(settings.ShowCustomParams) {
				foreach(ParamInfo info in header.ParamInfoList) {
					// Parameters with empty content are skipped unless ShowUnusedCustomParams is
					// set.
					if(!settings.ShowUnusedCustomParams && string.IsNullOrEmpty(info.Content)) {
						continue;
					}
					text = info.Name + ":";
					page.Canvas.DrawString(
						text,
						defs.FontDocumentHeaderBold,
						defs.BrushBlack,
						x, y, defs.FormatRight
					);
					page.Canvas.DrawString(
						info.Content,
						defs.FontDocumentHeader,
						defs.BrushBlack,
						x + sx, y, defs.FormatLeft
					);
					y += defs.FontDocumentTitle.MeasureString(text).Height;
				}
			}

			// The tables start below whichever column reaches lower. For example, with a left
			// column at y = 120, y1 = 95 and a symbol height of 40, they start at max(120, 135) +
			// 20 = 155.
			y = Math.Max(y, y1 + finalSymbolHeight);
			y += 20;

			#endregion

			#region Tables

			// grid1 is the per-tightening result table, with one row per result value. Its columns
			// are built once and reused for every tightening element. SetVisibility decides which
			// columns appear from the settings and the element list, and CreatePdfGrid sizes the
			// table to the client width.
			UniversalGrid grid1 = new UniversalGrid();
			grid1.AddColumn(new PDF.Columns.CountColumn(PDF.Columns.Columns.ColumnType.TighteningNumber,
				"", ""));
			grid1.AddColumn(new PDF.Columns.TorqueColumn(PDF.Columns.Columns.ColumnType.MinTorque,
				GetLocPdf("PDF_Doc_Minimum"), MeasureUnit.GmUnit.Nm));
			grid1.AddColumn(new PDF.Columns.TorqueColumn(PDF.Columns.Columns.ColumnType.TargetTorque,
				GetLocPdf("PDF_Doc_Target"), MeasureUnit.GmUnit.Nm));
			grid1.AddColumn(new PDF.Columns.TorqueColumn(PDF.Columns.Columns.ColumnType.MaxTorque,
				GetLocPdf("PDF_Doc_Maximum"), MeasureUnit.GmUnit.Nm));
			grid1.AddColumn(new PDF.Columns.TorqueColumn(PDF.Columns.Columns.ColumnType.FinalTorque,
				GetLocPdf("PDF_Doc_Torque"), MeasureUnit.GmUnit.Nm));
			// The unit of this column is overwritten for each tightening, together with the four
			// torque columns.
			grid1.AddColumn(new PDF.Columns.AngleColumn(PDF.Columns.Columns.ColumnType.StartTorque,
				GetLocPdf("PDF_Doc_SnugPoint"), MeasureUnit.GmUnit.Nm));
			grid1.AddColumn(new PDF.Columns.AngleColumn(PDF.Columns.Columns.ColumnType.MinAngle,
				GetLocPdf("PDF_Doc_Minimum")));
			grid1.AddColumn(new PDF.Columns.AngleColumn(PDF.Columns.Columns.ColumnType.TargetAngle,
				GetLocPdf("PDF_Doc_Target")));
			grid1.AddColumn(new PDF.Columns.AngleColumn(PDF.Columns.Columns.ColumnType.MaxAngle,
				GetLocPdf("PDF_Doc_Maximum")));
			grid1.AddColumn(new PDF.Columns.AngleColumn(PDF.Columns.Columns.ColumnType.FinalAngle,
				GetLocPdf("PDF_Doc_Angle")));
			grid1.AddColumn(new PDF.Columns.TimeColumn(PDF.Columns.Columns.ColumnType.Time,
				GetLocPdf("PDF_Doc_Time")));
			grid1.AddColumn(new PDF.Columns.TimeSpanColumn(PDF.Columns.Columns.ColumnType.TimeSpan,
				GetLocPdf("PDF_Doc_Duration")));
			grid1.AddColumn(new PDF.Columns.ValidColumn(PDF.Columns.Columns.ColumnType.Valid,
				""));
			grid1.SetVisibility(settings, sequence.ElementList);
			grid1.CreatePdfGrid(defs, page.Canvas.ClientSize.Width);

			// grid2 holds a single step row. Its data rows are removed and refilled for each
			// element, and the title row is kept.
			UniversalGrid grid2 = new UniversalGrid();
			grid2.AddColumn(new PDF.Columns.CountColumn(PDF.Columns.Columns.ColumnType.SeqNumber,
				"", GetLocPdf("PDF_Doc_Step")));
			grid2.AddColumn(new PDF.Columns.SeqTypeColumn(PDF.Columns.Columns.ColumnType.SeqElement,
				""));
			grid2.AddColumn(new PDF.Columns.TextColumn(PDF.Columns.Columns.ColumnType.SeqText, ""));
			grid2.AddColumn(new PDF.Columns.TimeSpanColumn(PDF.Columns.Columns.ColumnType.TimeSpan,
				""));
			// MaxChars limits the result text in this column to 10 characters.
			grid2.AddColumn(new PDF.Columns.TextColumn(PDF.Columns.Columns.ColumnType.Result,
				"") { MaxChars = 10 });
			grid2.AddColumn(new PDF.Columns.ValidColumn(PDF.Columns.Columns.ColumnType.Valid,
				""));
			grid2.SetVisibility(settings, sequence.ElementList);
			grid2.CreatePdfGrid(defs, page.Canvas.ClientSize.Width);

			// These count only elements that are drawn. A null success counts as neither pass nor
			// fail.
			int pass_count = 0, fail_count = 0;

			PdfGridRow row;
			PdfLayoutResult result;

			// The height of the last drawn step row is used as an estimate of the space the next
			// drawing needs. It is 0 for the first element, so the first check only fails if y is
			// already past the page.
			float prevSubWidgetHeight = 0;

			foreach(SequenceElement element in sequence.ElementList) {

				// Hidden element types are not drawn, but the step counter still advances, so the
				// steps that are shown keep their sequence numbers.
				if(
					(element is SE_Tightening && !settings.ShowElementsTightening) ||
					(element is SE_Action && !settings.ShowElementsAction) ||
					(element is SE_Text && !settings.ShowElementsText) ||
					(element is SE_Wait && !settings.ShowElementsWait) ||
					(element is SE_Condition && !settings.ShowElementsCondition) ||
					(element is SE_Dialog && !settings.ShowElementsDialog)
					) {
					((PDF.Columns.CountColumn)
						grid2.ElementColumns[PDF.Columns.Columns.ColumnType.SeqNumber])
						.Counter++;
					continue;
				}
				// A tightening needs room for its step row plus its result table, estimated as
				// three step rows; for example, a previous row height of 20 gives 60.
				float requiredHeight1 = (element is SE_Tightening)
					? 3 * prevSubWidgetHeight
					: prevSubWidgetHeight;
				// When no page can be added, the rest of the elements is dropped. The signature,
				// the overall result and saving still run.
				if(!AddPageIfRequired(doc, requiredHeight1, ref page, ref y)) break;

				grid2.RemoveRowsExceptTitle();
				row = grid2.Grid.Rows.Add();
				row.Style.Font = defs.FontTableData;
				foreach(PdfGridCell cell in row.Cells) {
					cell.StringFormat = defs.FormatCenterHV;
					cell.Style.BackgroundBrush = PdfBrushes.WhiteSmoke;
				}
				grid2.SetValue(row, PDF.Columns.Columns.ColumnType.SeqNumber, null);
				grid2.SetValue(row, PDF.Columns.Columns.ColumnType.SeqElement, element.ElementType);
				grid2.SetValue(row, PDF.Columns.Columns.ColumnType.SeqText,
					element.GetDescription(Global.settings.Pdf.Language));
				grid2.SetValue(row, PDF.Columns.Columns.ColumnType.TimeSpan,
					(element.ExecutionTimeEnd - element.ExecutionTimeStart));

				// Starts as false, so a tightening with a null or empty result list counts as a
				// failure.
				bool? success = false;
				if(element.ElementType == SequenceElementType.Tightening) {
					SE_Tightening tightening = element as SE_Tightening;
					if(
						tightening.TighteningResultList != null &&
						tightening.TighteningResultList.Count > 0
					) {
						// A tightening passes only when none of its results has TighteningPassed
						// false.
						success = tightening.TighteningResultList.FirstOrDefault(
							r => !r.TighteningPassed) == null;
					}
					grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Result,
						success == true ? Synonym.PassValue : Synonym.FailValue,
						success);
					grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Valid, success);
				}
				else {
					// Other element types take ExecutionSuccess directly, which may be null.
					success = element.ExecutionSuccess;
					if(element is SE_Wait) {
						string text2 = "";
						// A wait step shows which condition ended it. Timeout is localised, and
						// any other unlisted value is shown by its enum name.
						switch(element.ResultConditionSubType) {
							case SequenceElement.ConditionSubType.Unset:
								text2 = "";
								break;
							case SequenceElement.ConditionSubType.Ok:
								text2 = "OK";
								break;
							case SequenceElement.ConditionSubType.Home:
								text2 = "HOME";
								break;
							case SequenceElement.ConditionSubType.Menu:
								text2 = "MENU";
								break;
							case SequenceElement.ConditionSubType.Tare:
								text2 = "TARE";
								break;
							case SequenceElement.ConditionSubType.Timeout:
								text2 = GetLocPdf("Sequences_Condition_Timeout");
								break;
							default:
								text2 = element.ResultConditionSubType.ToString();
								break;
						}
						grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Result,
							text2,
							success
						);
						grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Valid,
							success);
					}
					else {
						// For other element types the result shows the enum name, or stays blank
						// when the condition is Unset.
						grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Result,
							element.ResultConditionSubType == SequenceElement.ConditionSubType.Unset
								? "" : element.ResultConditionSubType.ToString(),
							success
						);
						grid2.SetValue(row, PDF.Columns.Columns.ColumnType.Valid,
							success
						);
					}
				}

				if(success == true) pass_count++;
				if(success == false) fail_count++;

				// Draws the step row at the current y on the current page.
				result = grid2.Grid.Draw(page, new PointF(0, y));
				// The step row may flow onto a new page; y then continues there.
				if(page.Equals(result.Page)) y += result.Bounds.Height;
				else {
					page = result.Page;
					y = result.Bounds.Height;
				}
				// The height is recorded before any sub-table is drawn, so it measures the step
				// row only.
				prevSubWidgetHeight = result.Bounds.Height;

				if(element.ElementType == SequenceElementType.Tightening) {

					SE_Tightening tightening = element as SE_Tightening;
					// The setpoints belong to the tightening, so every result row repeats the same
					// minimum, target and maximum values.
					GmTightening values = tightening.Tightening;

					grid1.RemoveRowsExceptTitle();
					// The torque cells carry the unit of this tightening.
					foreach(PDF.Columns.Columns.ColumnType torqueType in new[] { PDF.Columns.Columns.ColumnType.MinTorque, PDF.Columns.Columns.ColumnType.TargetTorque, PDF.Columns.Columns.ColumnType.MaxTorque, PDF.Columns.Columns.ColumnType.FinalTorque })
						((PDF.Columns.TorqueColumn)grid1.ElementColumns[torqueType]).Unit = values.Unit;
					((PDF.Columns.AngleColumn)grid1.ElementColumns[PDF.Columns.Columns.ColumnType.StartTorque]).Unit = values.Unit;
					// Adds one row per result value to the freshly cleared grid1.
					foreach(GmResultValues resultValues in tightening.TighteningResultList) {

						row = grid1.Grid.Rows.Add();
						row.Style.Font = defs.FontTableData;
						foreach(PdfGridCell cell in row.Cells) {
							cell.StringFormat = defs.FormatCenterHV;
						}
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.TighteningNumber, null);
						// A nonzero setpoint is written as a number; a setpoint of 0 falls back to
						// its string form.
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.MinTorque,
							values.TorqueMin != 0 ? (object)values.TorqueMin : values.TorqueMinString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.TargetTorque,
							values.TorqueTarget != 0 ? (object)values.TorqueTarget : values.TorqueTargetString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.MaxTorque,
							values.TorqueMax != 0 ? (object)values.TorqueMax : values.TorqueMaxString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.MinAngle,
							values.AngleMin != 0 ? (object)values.AngleMin : values.AngleMinString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.TargetAngle,
							values.AngleTarget != 0 ? (object)values.AngleTarget : values.AngleTargetString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.MaxAngle,
							values.AngleMax != 0 ? (object)values.AngleMax : values.AngleMaxString);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.StartTorque,
							values.TorqueSnug);
						// The final torque and final angle are passed along with that result's
						// TighteningPassed flag.
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.FinalTorque,
							resultValues.FinalTorque, resultValues.TighteningPassed);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.FinalAngle,
							resultValues.FinalAngle, resultValues.TighteningPassed);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.Time,
							resultValues.ExecutionTimeEnd);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.TimeSpan,
							resultValues.ExecutionTimeEnd - resultValues.ExecutionTimeStart);
						grid1.SetValue(row, PDF.Columns.Columns.ColumnType.Valid,
							resultValues.TighteningPassed);
					}

					// The space check uses the step row height as its estimate. A break here ends
					// the whole element loop.
					if(!AddPageIfRequired(doc, prevSubWidgetHeight, ref page, ref y)) break;
					result = grid1.Grid.Draw(page, new PointF(0, y));
					// A long result table flows onto a new page; y then continues there.
					if(page.Equals(result.Page)) y += result.Bounds.Height;
					else {
						page = result.Page;
						y = result.Bounds.Height;
					}
				}

				// For a dialog, grid2 is drawn a second time below the step row. It holds only its
				// title row, plus one row with the result text when the dialog has a result text
				// box and the text is not empty.
				if(element.ElementType == SequenceElementType.Dialog) {

					SE_Dialog dialog = element as SE_Dialog;

					grid2.RemoveRowsExceptTitle();
					if(dialog.ShowResultTextBox && !string.IsNullOrEmpty(dialog.ResultText)) {
						row = grid2.Grid.Rows.Add();
						row.Style.Font = defs.FontTableData;
						foreach(PdfGridCell cell in row.Cells) {
							cell.StringFormat = defs.FormatCenterHV;
						}
						grid2.SetValue(row, PDF.Columns.Columns.ColumnType.SeqText,
							dialog.ResultText);
					}

					if(!AddPageIfRequired(doc, prevSubWidgetHeight, ref page, ref y)) break;
					result = grid2.Grid.Draw(page, new PointF(0, y));
					if(page.Equals(result.Page)) y += result.Bounds.Height;
					else {
						page = result.Page;
						y = result.Bounds.Height;
					}
				}

				// Leaves a 15-point gap before the next element.
				y += 15;
			}

			#endregion

			#region Signature

			// The signature block needs 50 points of height. The line ends at the right edge of
			// the client area, and the mark sits to its left.
			if(settings.EnableSignature || settings.EnableSignatureMark) {

				float signatureLineLength = 150;
				float stringDistance = 50;
				float markHeight = 50;
				float markWidth = 200;

				// When no page can be added, the signature block is skipped and the error has
				// already been shown.
				if(AddPageIfRequired(doc, stringDistance, ref page, ref y)) {

					x = page.Canvas.ClientSize.Width;

					// Signature image
					if(settings.EnableSignature) {
						// The caption sits 2 points below the signature line, right-aligned at the
						// edge.
						float sy = 2;
						page.Canvas.DrawString(GetLocPdf("PDF_Doc_Signature"),
							defs.FontSmall,
							defs.BrushGray,
							x, y + stringDistance + sy, defs.FormatRight
						);
						// The signature line is 150 pt long and ends at the right edge.
						page.Canvas.DrawLine(
							new PdfPen(defs.BrushGray),
							new PointF(x - signatureLineLength, y + stringDistance),
							new PointF(x, y + stringDistance)
						);
						// Moves x to the start of the line so that the mark is placed further
						// left.
						x -= signatureLineLength;
					}

					// Signature mark image
					if(settings.EnableSignatureMark) {
						PdfImage image;
						if (string.IsNullOrEmpty(settings.SignatureMarkFile))
							image = GetPdfImageFromResources("obbetix-logo-1248x221.png");
						else image = PdfImage.FromFile(settings.SignatureMarkFile);
						if (image != null) {
							// A 20-point gap separates the mark from the signature line.
							if (settings.EnableSignature) x -= 20;

							// The mark is fitted into a 200 × 50 box. For example, a 100 × 100
							// image gives scaleW 2 and scaleH 0.5, so it is drawn at 50 × 50.
							float scaleW = markWidth / image.Width;
							float scaleH = markHeight / image.Height;
							float scale = Math.Min(scaleW, scaleH);

							float scaledWidth = image.Width * scale;
							float scaledHeight = image.Height * scale;

							x -= scaledWidth;

							// The mark is drawn from the top of the block; its height is at most
							// 50, so it ends at the signature line.
							page.Canvas.DrawImage(image, x, y, scaledWidth, scaledHeight);
						}
					}

					// Advances y past the signature block.
					y += stringDistance;
				}
			}

			#endregion

			#region Overall result

			// Appears only when at least one element was counted. Any failure gives a red X;
			// otherwise a green check is drawn. The symbol always goes on the first page at y1,
			// the space reserved beside the header.
			if(settings.ShowOverallResult) {
				if(pass_count > 0 || fail_count > 0) {
					PdfBrush brush;
					if(fail_count == 0) {
						doc.DocumentInformation.SetCustomProperty("overall_result", "success");
						text = "√";
						brush = defs.BrushGreen;
					}
					else {
						doc.DocumentInformation.SetCustomProperty("overall_result", "fail");
						text = "X";
						brush = defs.BrushRed;
					}
					x = doc.Pages[0].Canvas.ClientSize.Width;
					y = y1;
					doc.Pages[0].Canvas.DrawString(text,
						defs.FontFinalSymbol,
						brush,
						x, y, defs.FormatRight
					);
				}
			}

			#endregion

			#region Print document

			if(printDocument) {

				PrintDialog dialog = new PrintDialog();
				// Only the whole document can be printed; page and range selection are disabled.
				dialog.CurrentPageEnabled = false;
				dialog.SelectedPagesEnabled = false;
				dialog.UserPageRangeEnabled = false;
				// Cancelling the dialog returns from Create, so nothing is saved or opened.
				if(dialog.ShowDialog() == true) {
					string printerName = dialog.PrintQueue.FullName;
					if(string.IsNullOrEmpty(printerName)) {
						MsgBox.ShowError(Global.GetLoc("PDF_NoPrinterSelected"));
						return;
					}

					doc.PrintSettings.PrinterName = printerName;
					// The copy count defaults to 1 when the print ticket leaves it unset.
					doc.PrintSettings.Copies = (short)(dialog.PrintTicket.CopyCount.HasValue
						? dialog.PrintTicket.CopyCount : 1);
					doc.PrintSettings.Color = dialog.PrintTicket.OutputColor == System.Printing.OutputColor.Color;
					// Maps the WPF duplex setting to System.Drawing: one-sided becomes Simplex,
					// short edge becomes Horizontal, long edge becomes Vertical, and anything else
					// becomes Default.
					doc.PrintSettings.Duplex = dialog.PrintTicket.Duplexing == System.Printing.Duplexing.OneSided
						? System.Drawing.Printing.Duplex.Simplex
						: dialog.PrintTicket.Duplexing == System.Printing.Duplexing.TwoSidedShortEdge
							? System.Drawing.Printing.Duplex.Horizontal
							: dialog.PrintTicket.Duplexing == System.Printing.Duplexing.TwoSidedLongEdge
								? System.Drawing.Printing.Duplex.Vertical : System.Drawing.Printing.Duplex.Default;
					doc.PrintSettings.DocumentName = string.IsNullOrEmpty(settings.TitleText)
						? GetLocPdf("PDF_Doc_Certificate") : settings.TitleText;

					// A print failure is logged, reported and returns without saving.
					try {
						doc.Print();
					}
					catch(Exception ex) {
						MyDbg.WriteLine(string.Format("Druck nicht möglich:\n{0}", ex));
						MsgBox.ShowError(Global.GetLoc("PDF_UnableToPrint"));
						return;
					}
				}
				else {
					return;
				}
			}

			#endregion

			#region Save and show document

			// An explicit path wins. When showing without a path, a unique temp file is used;
			// otherwise a fixed file name in the data folder is used.
			if(showDocument && string.IsNullOrEmpty(filePathName)) {
				filePathName = Global.tempDirPdf.GetUniqueFilePathName();
			}

			if(string.IsNullOrEmpty(filePathName)) {
				filePathName = Path.Combine(Global.dataFolderName, Constants.pdfCertificateName);
			}

			// Repeats the save until it succeeds or the user does not answer Yes.
			do {
				// Any exception from SaveToFile counts as a failed save.
				try {
					doc.SaveToFile(filePathName);
					success = true;
				}
				catch(Exception) {
					success = false;
				}

				if(!success) {
					MsgBox.ParentWindow = Global.menuMain;
					// Answering Yes tries the same path again.
					if(MsgBox.ShowQuestion(Global.GetLoc("PDF_Doc_UnableToShowDocument")) != MessageBoxResult.Yes) {
						break;
					}
				}
			} while(!success);

			// Closes the document whether or not saving succeeded.
			doc.Close();

			if(showDocument && success) {
				// The path is quoted so that spaces survive, and explorer opens the file with its
				// associated program.
				Process.Start("explorer", "\"" + filePathName + "\"");
			}

			#endregion
		}

		/// <summary>
		/// Renders a WPF Canvas at 96 dpi into a bitmap sized from its Width and Height, encodes it
		/// as PNG in memory and loads that as a PdfImage.
		/// </summary>
		private PdfImage GetPdfImage(Canvas canvas) {

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			MemoryStream stream = new MemoryStream();

			RenderTargetBitmap image = new RenderTargetBitmap(
				(int)canvas.Width, (int)canvas.Height, 96, 96, PixelFormats.Pbgra32
			);
			image.Render(canvas);
			encoder.Frames.Add(BitmapFrame.Create(image));
			encoder.Save(stream);

			PdfImage retval = PdfImage.FromStream(stream);

			stream.Close();
			return retval;
		}

		/// <summary>
		/// Loads an image built into the assembly as a WPF resource from the PDF/Images folder,
		/// using a relative pack URI.
		/// </summary>
		private PdfImage GetPdfImageFromResources(string imageName) {
			return PdfImage.FromStream(
				Application.GetResourceStream(new Uri(
					@"/GuideMaster;component/PDF/Images/" + imageName,
					UriKind.Relative
				)).Stream
			);
		}

		/// <summary>
		/// Returns true when requiredHeight fits below y on the current page. Otherwise, while the
		/// page count is below Defs.MaxPages, it appends a page and resets y to 0. For example, a
		/// client height of 800 with y = 760 and 60 points needed leaves 40, so a page is added. At
		/// the limit, or when adding throws, it shows an error and returns false with page and y
		/// unchanged.
		/// </summary>
		private bool AddPageIfRequired(PdfDocument doc, float requiredHeight,
			ref PdfPageBase page, ref float y) {
			bool success = false;
			// Verbleibende Seitenhöhe
			float remainingHeight = page.Canvas.ClientSize.Height - y;
			// Wenn der Platz reicht, sofortiger Rückgabewert
			if(requiredHeight <= remainingHeight) return true;
			// Bis 9 Seiten neue Seiten erzeugen
			if(doc.Pages.Count < Defs.MaxPages) {
				try {
					page = doc.Pages.Add();
					y = 0;
					// Jetzt muss alles passen
					success = true;
				}
				catch(Exception) {
				}
			}
			if(!success) {
				MsgBox.ShowError(Global.GetLoc("PDF_Doc_UnableToShowDocument"));
			}
			return success;
		}

		#endregion

	}
}
