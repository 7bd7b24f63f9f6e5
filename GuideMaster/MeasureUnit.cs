/*
 * Gives each measurement unit a display symbol, offers only the torque units in a combo box and
 * reads a unit back from free text such as one of those symbols.
 */
namespace GuideMaster
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// This static class offers the measurement units as enumeration values.
    /// The torque combo box is filled with objects holding the unit and its
    /// display name.
    /// </summary>
    public static class MeasureUnit
    {

        public enum GmUnit
        {
            Nm = 0,
            lbf_in,
            lbf_ft,
            Degree,
            Second
        };

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        private class GmComboMode
        {
            public GmUnit Unit { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// These strings must equal the GmComboMode property names, because WPF finds the displayed
        /// text and the selected value by those names.
        /// </summary>
        private static string displayMemberPath = "Name";
        private static string selectedValuePath = "Unit";

        /// <summary>
        /// https://docs.microsoft.com/en-gb/dotnet/framework/wpf/controls/combobox-styles-and-templates
        /// </summary>
        public static void FillTorqueCombo(ComboBox combo)
        {
            // Items is cleared first because WPF does not allow setting ItemsSource while Items
            // holds entries.
            combo.Items.Clear();
            combo.ItemsSource = GetTorqueComboList();
            combo.DisplayMemberPath = displayMemberPath;
            combo.SelectedValuePath = selectedValuePath;
            combo.SelectedIndex = 0;
        }

        public static GmUnit GetSelectedUnit(ComboBox combo)
        {
            // Valid only after FillTorqueCombo, when SelectedItem is a GmComboMode; with no
            // selection the cast yields null.
            return (combo.SelectedItem as GmComboMode).Unit;
        }

        public static string GetUnitName(GmUnit unit)
        {
            return new Dictionary<GmUnit, string>()
            {
                { GmUnit.Nm, "N·m" },
                { GmUnit.lbf_in, "in·lb" },
                { GmUnit.lbf_ft, "ft·lb" },
                { GmUnit.Degree, "°" },
                { GmUnit.Second, "s" }
            }[unit];
        }

        private static List<GmComboMode> GetTorqueComboList()
        {
            List<GmComboMode> list = new List<GmComboMode>();

            foreach (GmUnit val in System.Enum.GetValues(typeof(GmUnit)))
            {
                // Degree and Second are not torque units, so the list is Nm, lbf_in, lbf_ft and
                // index 0 selects Nm.
                if (val != GmUnit.Degree && val != GmUnit.Second)
                {
                    var item = new GmComboMode();
                    item.Unit = val;
                    item.Name = GetUnitName(val);
                    list.Add(item);
                }
            }
            return list;
        }


        /// <summary>
        /// Paramater string contains a number
        /// </summary>
        public static GmUnit GetUnit(string s)
        {
            GmUnit unit = GmUnit.Nm;

            // The checks run in order and a later match wins: "ft·lb" gives lbf_ft, "in·lb" gives
            // lbf_in, any text with "°" gives Degree, and anything else, including "s", stays Nm.
            // Only the lb, in and ft checks ignore case.
            if (string.IsNullOrEmpty(s) || s.Length == 0) { return unit; }

            if (s.ToLower().Contains("lb") && s.ToLower().Contains("in"))
            {
                unit = GmUnit.lbf_in;
            }
            if (s.ToLower().Contains("lb") && s.ToLower().Contains("ft"))
            {
                unit = GmUnit.lbf_ft;
            }
            if (s.Contains("°"))
            {
                unit = GmUnit.Degree;
            }

            return unit;
        }
    }
}
