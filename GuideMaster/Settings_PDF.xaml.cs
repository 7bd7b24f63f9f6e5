using SolteLor;
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for Settings_PDF.xaml
    /// </summary>
    public partial class MenuSettings_PDF : UserControl
    {
        #region Constructor

        // Constructor
        public MenuSettings_PDF()
        {
            // Read before the combo is bound and filled, which can overwrite it.
            string pdfLanguage = Global.settings.Pdf.Language;

            InitializeComponent();

            DataContext = Global.settings;

            // Set resource files for localized comboboxes
            PdfLanguage_ComboBox.ResourceManager = new ResourceManager(typeof(Properties.Resource));

            // Set correct language based on GUI language selection
            var cultureInfoList = Culture.GetAvailableCultures(true);
            CultureInfo ci;
            try
            {
                // First throws when no available culture shares the current culture's two-letter
                // language, and the catch then falls back to English. If English is missing as
                // well, the second First throws out of the constructor.
                ci = cultureInfoList.First(ci => ci.TwoLetterISOLanguageName ==
                                                 CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            }
            catch (Exception)
            {
                ci = cultureInfoList.First(ci => ci.TwoLetterISOLanguageName == @"en");
            }

            // A stored PDF language takes precedence, then a stored GUI language. The culture found
            // above is used only when both settings are null or empty.
            PdfLanguage_ComboBox.SelectedValue = !string.IsNullOrEmpty(pdfLanguage) ? pdfLanguage
                                                 : string.IsNullOrEmpty(Global.settings.GuiLanguage)
                                                     ? ci.TwoLetterISOLanguageName
                                                     : Global.settings.GuiLanguage;
            // A negative index means the value matched no item in the combo box, so English is
            // forced.
            if (PdfLanguage_ComboBox.SelectedIndex < 0)
            {
                MyDebug.MyDbg.WriteLine("unable to set PdfLanguageCombo, using en");
                PdfLanguage_ComboBox.SelectedValue = "en";
            }

            ComboPageFormat.AddItems(PageFormat_ComboBox);
            ComboFrameSize.AddItems(FrameSize_ComboBox);
        }
        #endregion
        #region Event Handler Logo / Signature

        // Event Handler Logo
        private void LogoSelect_Click(object sender, RoutedEventArgs e)
        {
            var filename = FileDialog.GetFileNameFromDialogLoad(Global.GetLoc("PDF_Settings_SelectLogo_TT"),
                FileDialog.StdSuffix.Images, "", null);
            // Null or empty means the dialog returned no file, so the previous logo setting is
            // kept.
            if (!string.IsNullOrEmpty(filename))
            {
                LogoFileName_HintTextBox.Text = filename;
                Global.settings.Pdf.LogoFile = filename;
            }
        }

        // Event Handler Signature
        private void SignatureSelect_Click(object sender, RoutedEventArgs e)
        {
            var filename = FileDialog.GetFileNameFromDialogLoad(Global.GetLoc("PDF_Settings_SelectSignatureMark_TT"),
                FileDialog.StdSuffix.Images, "", null);
            // Null or empty means no file was chosen, so the previous signature mark setting is
            // kept.
            if (!string.IsNullOrEmpty(filename))
            {
                SignatureFileName_HintTextBox.Text = filename;
                Global.settings.Pdf.SignatureMarkFile = filename;
            }
        }        

        #endregion
        private void PdfPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            PDF.DemoPage.CreateAndShow();
        }
    }
}
