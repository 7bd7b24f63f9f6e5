/*
 * Offers five text colors with localized names and binds a combo box to them. FillCombo sets
 * ItemsSource to one GmComboColors per color, shows LocaleColor and uses Key as the selected
 * value. The names come from GetLocaleColorName, which looks them up for a given language.
 */
namespace GuideMaster
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public static class TextColor
    {
        public enum GmTextColors
        {
            White = 0,
            Yellow,
            Red,
            Green,
            Blue
        }

        public class GmComboColors
        {
            public GmTextColors Key { get; set; }
            public string LocaleColor { get; set; }
        }

        /// <summary>
        /// These must match the GmComboColors property names, which WPF resolves by name.
        /// </summary>
        private const string displayMemberPath = "LocaleColor";
        private const string selectedValuePath = "Key";

        public static void FillCombo(ComboBox combo)
        {
            combo.Items.Clear();
            combo.ItemsSource = GetComboList();
            combo.DisplayMemberPath = displayMemberPath;
            combo.SelectedValuePath = selectedValuePath;
            // Index 0 is White, the first color in enum order.
            combo.SelectedIndex = 0;
        }

        public static string GetLocaleColorName(GmTextColors color, string language)
        {
            return new Dictionary<GmTextColors, string>()
            {
                { GmTextColors.White, Global.GetLocL("Sequences_Text_Color_White", language) },
                { GmTextColors.Yellow, Global.GetLocL("Sequences_Text_Color_Yellow", language) },
                { GmTextColors.Red, Global.GetLocL("Sequences_Text_Color_Red", language) },
                { GmTextColors.Green, Global.GetLocL("Sequences_Text_Color_Green", language) },
                { GmTextColors.Blue, Global.GetLocL("Sequences_Text_Color_Blue", language) }
            }[color];
        }

        private static List<GmComboColors> GetComboList()
        {
            List<GmComboColors> list = new List<GmComboColors>();

            foreach (GmTextColors val in System.Enum.GetValues(typeof(GmTextColors)))
            {
                var item = new GmComboColors();
                item.Key = val;
                // The combo list asks for the names with a null language; GetLocaleColorName
                // builds its lookup table anew on every call.
                item.LocaleColor = GetLocaleColorName(val, null);
                list.Add(item);
            }
            return list;
        }
    }
}
