using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
	/// <summary>
	/// Mapped to ComboBox XAML element for editing border/frame sizes when rendering PDF documents.
	/// Displays size selection names from a list.
	/// Sets combo control ItemsSource, and looks up frame widths for other processes.
	/// </summary>
	public class ComboFrameSize
	{
		/// <summary>
		/// Frame sizes to choose from.
		/// </summary>
		public enum FrameSize { Narrow, Medium, Wide };

		/// <summary>Localized names to use as item names in ItemsSource/ComboBox.</summary>
		private static readonly Dictionary<FrameSize, string> frameSizeNames =
			new Dictionary<FrameSize, string>()
			{
				{ FrameSize.Narrow, Global.GetLoc("PDF_Settings_Border_Narrow") },
				{ FrameSize.Medium, Global.GetLoc("PDF_Settings_Border_Medium") },
				{ FrameSize.Wide, Global.GetLoc("PDF_Settings_Border_Wide") }
			};

		/// <summary>Frame width in centimetres.  Applied when rendering PDF.</summary>
		private static readonly Dictionary<FrameSize, float> frameSizeCentimeters =
			new Dictionary<FrameSize, float>()
			{
				{ FrameSize.Narrow, 0.7f },
				{ FrameSize.Medium, 1.5f },
				{ FrameSize.Wide, 2.5f }
			};

		/// <summary>Frame size option.  The combo control item's selected value.</summary>
		public FrameSize Size { get; set; }

		/// <summary>Frame size name to display in the combo item.</summary>
		public string Name { get; set; }

		/// <summary>Combo list of frame sizes, when displaying the combo control.</summary>
		private static List<ComboFrameSize> ItemList { get; set; }

		/// <summary>
		/// Assign Size and Name data to a combo item.
		/// </summary>
		/// <param name="size">Frame size</param>
		/// <param name="name">Name of size</param>
		private ComboFrameSize(FrameSize size, string name)
		{
			Size = size;
			Name = name;
		}

		/// <summary>
		/// Executes on Window load, to enter localized labels and data mapping of values to labels.
		/// </summary>
		public static void AddItems(ComboBox combo)
		{
			// Load the list of enumerated FrameSize values.
			ItemList = new List<ComboFrameSize>()
			{
			};
			// Items follow the enum's declaration order, so the list shows Narrow, Medium, Wide.
			// The names were fetched once, on first use of the type, so a later language change
			// does not show here.
			foreach (FrameSize size in Enum.GetValues(typeof(FrameSize)))
			{
				// A FrameSize member added without an entry in frameSizeNames throws
				// KeyNotFoundException here.
				ItemList.Add(new ComboFrameSize(size, frameSizeNames[size]));
			}
			// Load the combo control with the list, and the size/tag values.
			combo.Items.Clear();
			// WPF throws if ItemsSource is set while Items still holds entries, so Items is
			// cleared first.
			combo.ItemsSource = ItemList;
			combo.DisplayMemberPath = "Name";
			// SelectedValue is then a FrameSize, the type GetSize takes. These path strings must
			// match the property names.
			combo.SelectedValuePath = "Size";
		}

		/// <summary>Look up a frame size value in centimetres for rendering the PDF.</summary>
		public static float GetSize(ComboFrameSize.FrameSize size)
		{
			// An undefined FrameSize value, such as a cast integer, throws KeyNotFoundException.
			return frameSizeCentimeters[size];
		}
	}
}
