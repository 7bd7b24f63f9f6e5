/*
 * Converts the four joint measure types between text codes, localized names and combo box items.
 * Parse reads a code, and FillCombo adds one item per type showing its localized name. The
 * GmComboMode kept in each item's Tag lets Select and Selected convert between items and types.
 * JNT also serves as the fallback for unknown codes and for no selection.
 */
namespace GuideMaster
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public static class MeasureType
    {
        public enum GmMeasureType
        {
            JNT = 0,// = torque,
            JNA,    // = angle,
            JTA,    // = torque-angle,
            JAT     // = angle-torque
        };

        private static Dictionary<GmMeasureType, string> measureTypeNames =
                                                 new Dictionary<GmMeasureType, string>()
        {
            { GmMeasureType.JNT, Global.GetLoc("Tightenings_Type_JNT") },
            { GmMeasureType.JNA, Global.GetLoc("Tightenings_Type_JNA") },
            { GmMeasureType.JTA, Global.GetLoc("Tightenings_Type_JTA") },
            { GmMeasureType.JAT, Global.GetLoc("Tightenings_Type_JAT") },
        };

        public static GmMeasureType Parse(string s)
        {
            // Matches are exact and case sensitive. Any other string, null included, gives JNT, so
            // unknown input can't be told apart from "torque".
            switch (s)
            {
                case "torque":       return GmMeasureType.JNT;
                case "angle":        return GmMeasureType.JNA;
                case "torque-angle": return GmMeasureType.JTA;
                case "angle-torque": return GmMeasureType.JAT;
                default:             return GmMeasureType.JNT; //sollte nie angezeigt werden
            }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        private class GmComboMode
        {
            public ComboBoxItem Item { get; set; }
            public GmMeasureType Type { get; set; }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        public static void FillCombo(ComboBox combo)
        {
            combo.Items.Clear();
            foreach (var item in GetComboList())
            {
                combo.Items.Add(item.Item);
            }
            // Index 0 is JNT, the first value in enum order.
            combo.SelectedIndex = 0;
        }

        public static void Select(ComboBox comboBox, GmMeasureType type)
        {
            // Compares the Type in each item's Tag; if no item matches, the selection is left as
            // it was.
            var comboItem = comboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(i => type == (i.Tag as GmComboMode).Type);
            if (comboItem == null) { return; }

            comboBox.SelectedIndex = comboBox.Items.IndexOf(comboItem);
        }

        public static GmMeasureType Selected(ComboBox comboBox)
        {
            // With a null box or no selection (-1) the result is JNT, the same as a real torque
            // selection.
            if (comboBox == null || comboBox.SelectedIndex<0 || comboBox.SelectedIndex >= comboBox.Items.Count)
            {
                return GmMeasureType.JNT;
            }
            var item = comboBox.Items.GetItemAt(comboBox.SelectedIndex) as ComboBoxItem;
            var mod = item.Tag as GmComboMode;
            return mod.Type;
        }

        public static string LongText(GmMeasureType type)
        {
            return measureTypeNames[type];
        }

        private static List<GmComboMode> GetComboList()
        {
            List<GmComboMode> list = new List<GmComboMode>();

            // Unlike the measure modes, no value is skipped, so the four items appear in enum
            // order JNT, JNA, JTA, JAT.
            foreach (GmMeasureType val in System.Enum.GetValues(typeof(GmMeasureType)))
            {
                var item = new GmComboMode();
                item.Type = val;

                var tb = new TextBlock();
                tb.Text = LongText(val);
                // WordEllipsis cuts a long localized name at a word boundary and adds an ellipsis
                // when the item is too narrow.
                tb.TextTrimming = TextTrimming.WordEllipsis;
                var cbi = new ComboBoxItem();
                cbi.Style = Global.styleComboBoxItemWithEllipsis;
                cbi.Content = tb;
                cbi.Tag = item;

                item.Item = cbi;
                list.Add(item);
            }
            return list;
        }
    }
}
