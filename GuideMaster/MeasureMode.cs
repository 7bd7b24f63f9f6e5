/*
 * Converts tightening measure modes between four-letter codes, localized display names and combo
 * box items. Parse turns a code into a GmMeasureMode. FillCombo adds one item per mode except
 * Invalid. Each item carries a GmComboMode in its Tag, which Select and Selected use to go from a
 * mode to an item and back.
 */
namespace GuideMaster
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public static class MeasureMode
    {
        public enum GmMeasureMode
        {
            /// <summary>
            /// Invalid is returned for unknown codes and for an empty selection, and it never
            /// appears in the combo box.
            /// </summary>
            Invalid = 0,
            Track,
            Peak,
            Click
        };

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        private static Dictionary<GmMeasureMode, string> measurModeNames =
                                                new Dictionary<GmMeasureMode, string>()
        {
            { GmMeasureMode.Invalid, "invalid" },
            { GmMeasureMode.Track, Global.GetLoc("Tightenings_Mode_Track") },
            { GmMeasureMode.Peak, Global.GetLoc("Tightenings_Mode_Peak") },
            { GmMeasureMode.Click, Global.GetLoc("Tightenings_Mode_Click") },
        };

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        public static string LongText(GmMeasureMode mode)
        {
            // The names are fetched once, when the static dictionary is initialized, so a later
            // language change does not alter them; an undefined numeric value cast to
            // GmMeasureMode throws KeyNotFoundException.
            return measurModeNames[mode];
        }

        public static GmMeasureMode Parse(string s)
        {
            // Matching is exact and case sensitive: "peak" gives Peak, while "Peak", null or any
            // other text gives Invalid.
            switch(s)
            {
                case "clic":  return GmMeasureMode.Click;
                case "peak":  return GmMeasureMode.Peak;
                case "trck":  return GmMeasureMode.Track;
                default:      return GmMeasureMode.Invalid;
            }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        private class GmComboMode
        {
            public ComboBoxItem Item { get; set; }
            public GmMeasureMode Mode { get; set; }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        public static void FillCombo(ComboBox combo)
        {
            combo.Items.Clear();
            foreach (var item in GetMeasureModeComboList())
            {
                combo.Items.Add(item.Item);
            }
            // Index 0 is Track, the first mode after Invalid in enum order.
            combo.SelectedIndex = 0;
        }

        public static void Select(ComboBox comboBox, GmMeasureMode mode)
        {
            // Compares against the mode stored in each item's Tag. Invalid never matches because
            // GetMeasureModeComboList skips it, and when nothing matches the current selection
            // stays as it is.
            var comboItem = comboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(i => mode == (i.Tag as GmComboMode).Mode);
            if (comboItem == null) { return; }

            comboBox.SelectedIndex = comboBox.Items.IndexOf(comboItem);
        }

        public static GmMeasureMode Selected(ComboBox comboBox)
        {
            // A null box or no selection (SelectedIndex -1) yields Invalid.
            if (comboBox == null || comboBox.SelectedIndex < 0 || comboBox.SelectedIndex >= comboBox.Items.Count)
            {
                return GmMeasureMode.Invalid;
            }
            var item = comboBox.Items.GetItemAt(comboBox.SelectedIndex) as ComboBoxItem;
            var mod = item.Tag as GmComboMode;
            return mod.Mode;
        }

        private static List<GmComboMode> GetMeasureModeComboList()
        {
            List<GmComboMode> list = new List<GmComboMode>();

            // Enum.GetValues returns the values sorted by value, so the items appear as Track,
            // Peak, Click.
            foreach (GmMeasureMode val in System.Enum.GetValues(typeof(GmMeasureMode)))
            {
                if (val != GmMeasureMode.Invalid)
                {
                    var item = new GmComboMode();
                    item.Mode = val;

                    var tb = new TextBlock();
                    tb.Text = measurModeNames[val];
                    var cbi = new ComboBoxItem();
                    cbi.Style = Global.styleComboBoxItemWithEllipsis;
                    cbi.Content = tb;
                    // The item and its wrapper point at each other: the Tag lets Select and
                    // Selected read the mode from an item, and Item lets FillCombo add the
                    // ComboBoxItem.
                    cbi.Tag = item;

                    item.Item = cbi;
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
