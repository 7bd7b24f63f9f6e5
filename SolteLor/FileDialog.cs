/*
 * Shows a Win32 open or save dialog and returns the chosen path or null. Callers combine StdSuffix
 * flags, GetSuffix turns the set flags into a Filter string from localized description and pattern
 * pairs, and GetFileNameFromDialog applies file name, directory, filter and title before showing
 * the dialog.
 */
using Microsoft.Win32;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteLor
{
    public class FileDialog
    {
        /// <summary>
        /// Each text is a localized description, '|', then semicolon-separated patterns, the pair
        /// form the dialog Filter expects. The table is built once on first use of the class, so it
        /// keeps the language current at that time, and every distinct StdSuffix value needs an
        /// entry or GetSuffix throws KeyNotFoundException.
        /// </summary>
        static Dictionary<StdSuffix, string> suffixTexts = new()
        {
            { StdSuffix.Zip,        Misc.GetLoc("FileDialog_Suffix_ZipFiles", Array.Empty<object>()) + "|*.zip" },
            { StdSuffix.Archives,   Misc.GetLoc("FileDialog_Suffix_Archives", Array.Empty<object>()) + "|*.zip;*.7z" },
            { StdSuffix.Licenses,   Misc.GetLoc("FileDialog_Suffix_Licenses", Array.Empty<object>()) + "|*.alredor" },
            { StdSuffix.Jpg,        Misc.GetLoc("FileDialog_Suffix_JpgImage", Array.Empty<object>()) + "|*.jpg;*.jpeg" },
            { StdSuffix.Png,        Misc.GetLoc("FileDialog_Suffix_PngImage", Array.Empty<object>()) + "|*.png" },
            { StdSuffix.Images,     Misc.GetLoc("FileDialog_Suffix_Images", Array.Empty<object>()) + "|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.svg" },
            { StdSuffix.Xml,        Misc.GetLoc("FileDialog_Suffix_XmlFiles", Array.Empty<object>()) + "|*.xml" },
            { StdSuffix.Csv,        Misc.GetLoc("FileDialog_Suffix_CsvFiles", Array.Empty<object>()) + "|*.csv" },
            { StdSuffix.Text,       Misc.GetLoc("FileDialog_Suffix_TxtFiles", Array.Empty<object>()) + "|*.txt" },
            { StdSuffix.Folder,     Misc.GetLoc("FileDialog_Suffix_Folder", Array.Empty<object>()) + "|⌂" },
            { StdSuffix.All,        Misc.GetLoc("FileDialog_Suffix_AllFiles", Array.Empty<object>()) + "|*.*" },
            { StdSuffix.Pdf,        Misc.GetLoc("FileDialog_Suffix_PdfFiles", Array.Empty<object>()) + "|*.pdf" }
        };

        /// <summary>
        /// One bit per filter, starting at 1 &lt;&lt; 1, so e.g. Jpg | Png asks for both filters;
        /// All is a separate bit and is not implied by the others.
        /// </summary>
        [Flags]
        public enum StdSuffix
        {
            Zip         = 1 << 1,
            Archives    = 1 << 2,
            Licenses    = 1 << 3,
            Jpg         = 1 << 4,
            Png         = 1 << 5,
            Images      = 1 << 6,
            Xml         = 1 << 7,
            Csv         = 1 << 8,
            Text        = 1 << 9,
            Folder      = 1 << 10,
            Pdf         = 1 << 11,
            All         = 1 << 30,

            // other name a caller uses for the same filter
            Lic         = Licenses
        }

        public FileDialog()
        {
        }


        static public string GetFileNameFromDialogLoad(string title, StdSuffix stdSuffix, string fileName="", string directory = null)
        {
            return GetFileNameFromDialog(new OpenFileDialog(), title, fileName, GetSuffix(stdSuffix), directory);
        }

        static public string GetFileNameFromDialogSave(string title, StdSuffix stdSuffix, string fileName = "", string directory = null)
        {
            return GetFileNameFromDialog(new SaveFileDialog(), title, fileName, GetSuffix(stdSuffix), directory);
        }

        static private string GetFileNameFromDialog(Microsoft.Win32.FileDialog dlg, string title, string fileName, string suffix, string directory)
        {
            String fileNameResult = null;

            // Default file name
            dlg.FileName =  fileName;
            // A null directory leaves InitialDirectory at its default.
            if (directory != null) dlg.InitialDirectory = directory;
            dlg.Filter = suffix;
            dlg.Title = title;
            // An open dialog therefore also returns names of files that do not exist.
            dlg.CheckFileExists = false;

            System.Nullable<bool> result = dlg.ShowDialog();

            // Only a true result gives a file name; false or null return null.
            if (result.HasValue)
            {
                if (result == true)
                {
                    fileNameResult = dlg.FileName;
                }
            }

            return fileNameResult;
        }


        /// <summary>
        /// E.g. Png | Jpg adds the Jpg text before the Png text, and Lic | Licenses adds the
        /// license filter once; the pieces are joined in TextEnumeration's VerticalBar format.
        /// </summary>
        static string GetSuffix(StdSuffix stdSuffix)
        {
            var suffixes = new TextEnumeration(TextEnumeration.Format.VerticalBar);
            // Filters follow enum order, not the order in which flags were combined; a value with
            // several names counts once.
            foreach (StdSuffix item in Enum.GetValues(typeof(StdSuffix)).Cast<StdSuffix>().Distinct())
            {
                if ((stdSuffix & item) != 0)
                {
                    suffixes.Add(suffixTexts[item]);
                }
            }

            return suffixes.GetEnumeration();
        }


    }
}
