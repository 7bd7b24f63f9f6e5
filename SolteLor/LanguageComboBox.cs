/*
 * Provides a ComboBox of languages for which a resource manager has resources, showing the native
 * name and using the culture name as the value. The list is built in the constructor with a
 * default resource manager and rebuilt whenever ResourceManager is assigned. OnInitialized binds
 * the list, and on Loaded an unset selection falls back to the current culture's language, then
 * "en", then the first entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor {
    public class ComboLanguage {
        public String Id { get; set; }
        public String Name { get; set; }
    }
    public class LanguageComboBox : ComboBox {
        private ResourceManager _resourceManager = null;
        private List<ComboLanguage> languageList;
        /// <summary>
        /// Read only while the list is being built, so it must be set before ResourceManager is
        /// assigned to have any effect.
        /// </summary>
        public Boolean NeutralCulturesOnly { get; set; }
        public ResourceManager ResourceManager {
            get {
                return _resourceManager;
            }
            set {
                _resourceManager = value;
                languageList = new List<ComboLanguage>();
                FillList(languageList);
                ItemsSource = null;
                ItemsSource = languageList;
            }
        }
        public LanguageComboBox() : base() {
            languageList = new List<ComboLanguage>();
            FillList(languageList);
        }
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // it would be possible to fill the combo here
            // but then it only gets refreshed the first time!!!
            Items.Clear();
            ItemsSource = languageList;
            DisplayMemberPath = "Name";
            SelectedValuePath = "Id";
            Loaded += LanguageComboBox_Loaded;
        }
        private void LanguageComboBox_Loaded(object sender, RoutedEventArgs e) {
            MyDebug.MyDbg.WriteLine("LanguageComboBox_Loaded()...");
            
            if (SelectedIndex < 0) {
                // not explicitly set, so we initialise once
                if (languageList.Exists(a => a.Id == CultureInfo.CurrentCulture.TwoLetterISOLanguageName)) {
                    SelectedValue = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                } else if (languageList.Exists(b => b.Id == "en")) {
                    SelectedValue = "en";//EN
                } else {
                    SelectedIndex = 0;
                }
            }
            MyDebug.MyDbg.WriteLine("LanguageComboBox_Loaded() done");

        }
        private void FillList(List<ComboLanguage> languageList) {
            ComboLanguage comboLanguage;
            foreach (var culture in GetAvailableCultures()) {
                comboLanguage = new ComboLanguage();
                comboLanguage.Id = culture.Name;
                var nativeName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(culture.NativeName);
                // For example, "Deutsch" with display name "German" becomes "Deutsch  (German)";
                // when the two names match, no suffix is added.
                var displayNameSuffix = (culture.DisplayName == nativeName ? "" : "  (" + culture.DisplayName + ")");
                comboLanguage.Name = nativeName + displayNameSuffix;
                languageList.Add(comboLanguage);
            }
            // The sort is by the shown text, not by Id.
            languageList.Sort((a, b) => String.Compare(a.Name, b.Name));
        }
        private IEnumerable<CultureInfo> GetAvailableCultures() {
            var cultures = new List<CultureInfo>();
            // Without an assigned manager, the resources of SolteLor.Properties.Resource are
            // probed.
            var rm = ResourceManager ?? new ResourceManager(typeof(SolteLor.Properties.Resource));
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures)) {
                if (NeutralCulturesOnly && !culture.IsNeutralCulture) { continue; }
                try {
                    // The invariant culture is skipped because its resource set would always be
                    // found.
                    if (culture.Equals(CultureInfo.InvariantCulture)) { continue; } // do not use "==", won't work
                    // With tryParents false, the result is null unless resources exist for this
                    // exact culture.
                    var rs = rm.GetResourceSet(culture, true, false);
                    if (rs != null) {
                        cultures.Add(culture);
                    }
                } catch (CultureNotFoundException) {
                    //NOP
                }
            }
            // "en" is appended whatever NeutralCulturesOnly says and whatever resources exist.
            CultureInfo englishCulture = CultureInfo.GetCultureInfo("en");
            if (englishCulture != null) {
                cultures.Add(englishCulture);
            }
            return cultures;
        }
    }
}
