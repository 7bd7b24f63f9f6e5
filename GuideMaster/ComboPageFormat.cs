using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Spire.Pdf;
using Spire.Pdf.Graphics;

namespace GuideMaster
{
	/// <summary>
	/// Mapped to ComboBox XAML element for editing page sizes/formats when rendering PDF documents.
	/// 
	/// Displays format selection names with dimensions in centimetres.
	/// Sets combo control ItemsSource, and looks up page sizes for other processes.
	/// </summary>
	public class ComboPageFormat
	{
		/// <summary>
		/// Page formats to choose from.
		/// </summary>
		public enum PageFormat { A4, Letter, Legal };

		/// <summary>Page format names to display as item names in ItemsSource/ComboBox.</summary>
		private static readonly Dictionary<PageFormat, string> pageFormatNames =
			new Dictionary<PageFormat, string>()
			{
				{ PageFormat.A4, "DIN A4" },
				{ PageFormat.Letter, "Letter" },
				{ PageFormat.Legal, "Legal" }
			};

		/// <summary>Page size in points.  Converted to centimetres for the displayed item names.</summary>
		private static readonly Dictionary<PageFormat, SizeF> pageFormatSizes =
			new Dictionary<PageFormat, System.Drawing.SizeF>()
			{
				{ PageFormat.A4, PdfPageSize.A4 },
				{ PageFormat.Letter, PdfPageSize.Letter },
				{ PageFormat.Legal, PdfPageSize.Legal },
			};

		/// <summary>Page format option.</summary>
		public PageFormat Format { get; set; }

		/// <summary>Page format name to display in the combo item.</summary>
		public string Name { get; set; }

		/// <summary>Combo list of page formats, when displaying the combo control.</summary>
		private static List<ComboPageFormat> ItemList { get; set; }

		/// <summary>
		/// Assign Format and Name data to a combo item.
		/// </summary>
		/// <param name="format">Page format type</param>
		/// <param name="name">Name of type</param>
		private ComboPageFormat(PageFormat format, string name)
		{
			Format = format;
			Name = name;
		}

		/// <summary>
		/// Executes on Window load, to enter localized labels and data mapping of values to labels.
		/// </summary>
		public static void AddItems(ComboBox combo)
		{
			// Load the list of enumerated PageFormat values.
			ItemList = new List<ComboPageFormat>()
			{
			};
			// Items follow the enum order A4, Letter, Legal. A member missing from either
			// dictionary throws KeyNotFoundException.
			foreach (PageFormat page in Enum.GetValues(typeof(PageFormat)))
			{
				// Convert the size data from points to centimetres for display.
				SizeF size = GetSize(page);
				// The conversion only feeds the label. SizeF is a struct, so the points stored in
				// pageFormatSizes stay unchanged.
				PdfUnitConvertor converter = new PdfUnitConvertor();
				size.Width = converter.ConvertUnits(size.Width, PdfGraphicsUnit.Point, PdfGraphicsUnit.Centimeter);
				size.Height = converter.ConvertUnits(size.Height, PdfGraphicsUnit.Point, PdfGraphicsUnit.Centimeter);
				// Each side is rounded to one decimal with the current culture's separator. For
				// example, A4 at about 595×842 points shows as 21.0×29.7cm.
				ItemList.Add(new ComboPageFormat(page, string.Format("{0}     {1:0.0}×{2:0.0}cm",
					pageFormatNames[page],  size.Width, size.Height)));
			}
			// Load the combo control with the list, and the size/tag values.
			combo.Items.Clear();
			// Items is cleared first because WPF throws when ItemsSource is set on a non-empty
			// Items collection.
			combo.ItemsSource = ItemList;
			combo.DisplayMemberPath = "Name";
			// SelectedValue is a PageFormat, ready to pass to GetSize.
			combo.SelectedValuePath = "Format";
		}

		/// <summary>Look up a page format size in points for rendering the PDF.</summary>
		public static SizeF GetSize(ComboPageFormat.PageFormat format)
		{
			// Returns points, not centimetres.
			return pageFormatSizes[format];
		}
	}
}
