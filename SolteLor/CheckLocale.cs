/*
 * Compares each key of a reference language's resources with the same key in the language under
 * test and counts formatting problems. These cover missing text, backslash-N sequences, spaced
 * percent markers, added edge spaces, colon, quote and percent-sign mismatches, length and
 * character limits, and newline counts. CountBugs drives it: a silent CheckAll pass fills the
 * counters, and a summary dialog shows them. On Yes, a second, verbose CheckAll pass shows each
 * problem in its own dialog through ShowLocaleBug. The counters, totalErrors and currentError are
 * instance fields shared by these calls, so the numbering in each problem dialog depends on
 * CountBugs having set totalErrors first.
 */
using MsgBoxDialog;
using AlredorBasics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static MyDebug.MyDbg;



namespace SolteLor
{
    /// <summary>
    /// Construct with a ResourceManager and a two-letter culture name, then call CountBugs; apart
    /// from the constructor it is the only public member.
    /// </summary>
    public class CheckLocale
    {
        /// <summary>
        /// One key with its reference text and the text from the checked language; CheckValue is
        /// null when the checked set has no string for the key.
        /// </summary>
        private class ResourceEntry
        {
            internal string KeyName { get; set; }
            internal string ReferenceValue { get; set; }
            internal string CheckValue { get; set; }
        }

        /// <summary>
        /// Set from each ShowLocaleBug result; true makes the verbose pass return at once.
        /// </summary>
        private bool abort;
        /// <summary>
        /// The counters are incremented only in CheckAll: totalCount once per reference key, the
        /// others once per failing check per key. CountBugs reads them for the summary.
        /// </summary>
        private int totalCount;
        private int missingTranslationCount;
        private int colonMismatchCount;
        private int quoteMismatchCount;
        private int backslashNErrorCount;
        private int percentWithSpaceCount;
        private int invalidSpaceCount;
        private int percentMismatchCount;
        private int tooLongCount;
        private int nonAsciiCount;
        private int lineCountMismatchCount;
        /// <summary>
        /// The two-letter names feed CultureInfo and GetResourceSet; the Name fields are the
        /// English display names used in dialog labels.
        /// </summary>
        private readonly string checkLanguageTwoLetter;
        private readonly string checkLanguageName;
        private readonly string referenceLanguageTwoLetter;
        private readonly string referenceLanguageName;
        private readonly ResourceManager resourceManager;
        /// <summary>
        /// Sum of all problem counts except totalCount, used as the total in each problem dialog's
        /// "n/total" header. CountBugs lowers it by the missing count when missing entries are
        /// excluded.
        /// </summary>
        private int totalErrors;
        /// <summary>
        /// Number of the next problem dialog, starting at 1; CheckAll resets it and ShowLocaleBug
        /// post-increments it.
        /// </summary>
        private int currentError;
        /// <summary>
        /// Prompt line of the summary dialog, kept so Cb_Click can rewrite it when the checkbox
        /// toggles.
        /// </summary>
        private TextBlock totalTextBlock;

        /// <summary>
        /// Rebuilt from scratch by each CheckAll call and sorted by key, so problems appear in key
        /// order.
        /// </summary>
        private List<ResourceEntry> referenceResEntryList;

        public CheckLocale(ResourceManager resourceManager, string language)
        {
            this.resourceManager = resourceManager;
            checkLanguageTwoLetter = language;
            // English is the reference for every language except English itself, which is compared
            // against German.
            if (language == "en")
                referenceLanguageTwoLetter = "de";
            else
                referenceLanguageTwoLetter = "en";

            // The second CultureInfo argument is useUserOverride; the English name is title-cased
            // for labels, e.g. "de" gives "German".
            checkLanguageName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(new CultureInfo(checkLanguageTwoLetter, true).EnglishName);
            referenceLanguageName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(new CultureInfo(referenceLanguageTwoLetter, true).EnglishName);
        }



        /// <summary>
        /// Runs the silent pass, shows the summary and, if the user answers Yes, repeats the check
        /// with dialogs. Returns without any dialog when either resource set cannot be loaded.
        /// </summary>
        public void CountBugs()
        {
            totalErrors = 0;
            // With verbose false no dialog opens, so this pass cannot abort; includeMissing has no
            // effect when verbose is false.
            if (!CheckAll(false, true))
                return;
            string[] names =
            {
                "entries checked:",
                "missing:",
                "colon mismatch:",
                "quote mismatch:",
                "\\n error:",
                "percent with space:",
                "invalid space:",
                "percent error:",
                "text too long:",
                "non ASCII text:",
                "line count mismatch:"
            };
            // names and counts must stay in the same order; index 0 is the number of entries
            // checked, not an error.
            int[] counts =
            {
                totalCount,
                missingTranslationCount,
                colonMismatchCount,
                quoteMismatchCount,
                backslashNErrorCount,
                percentWithSpaceCount,
                invalidSpaceCount,
                percentMismatchCount,
                tooLongCount,
                nonAsciiCount,
                lineCountMismatchCount
            };
            Brush[] brushes = new Brush[counts.Length];
            brushes[0] = Brushes.Black;
            // The loop starts at 1, so the entry total is neither coloured nor added to
            // totalErrors; e.g. 40 entries, 3 missing and 2 colon mismatches give totalErrors 5.
            for (int i = 1; i < counts.Length; i++)
            {
                brushes[i] = counts[i] == 0 ? Brushes.Green : Brushes.Red;
                totalErrors += counts[i];
            }

            MsgBox mb = new MsgBox("Translation Check for " + checkLanguageName + " (Reference " + referenceLanguageName + ")", null, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            mb.BoxLanguage = "en";
            mb.AddListing2(names, Array.ConvertAll(counts, x => x.ToString()), brushes);
            mb.AddBlankLine();
            // Checked by default; its Click handler only updates the prompt, and the choice is
            // read after the dialog closes.
            CheckBox cbMissing = mb.AddCheckBox(string.Format("Include {0} missing", missingTranslationCount), true);
            cbMissing.Click += Cb_Click;
            totalTextBlock = mb.AddTextBlock(string.Format("Show all {0} problems?", totalErrors));

            if (mb.Show() == MessageBoxResult.Yes)
            {
                // Lowers the total so it matches the number of dialogs the verbose pass will show.
                if (cbMissing.IsChecked.Value == false)
                    totalErrors -= missingTranslationCount;
                // Second pass with dialogs; its return value is not used here, since a cancel only
                // ends the walk.
                CheckAll(true, cbMissing.IsChecked.Value);
            }
        }

        private void Cb_Click(object sender, RoutedEventArgs e)
        {
            // totalErrors still includes the missing count here, because CountBugs subtracts it
            // only after Yes.
            int show = ((CheckBox)sender).IsChecked == true ? totalErrors : totalErrors - missingTranslationCount;
            totalTextBlock.Text = string.Format("Show all {0} problems?", show);
        }

        /// <summary>
        /// Returns false when a resource set is missing or the user cancels a problem dialog, and
        /// true after every entry is checked. With verbose false it only counts; with verbose true
        /// each failing check also opens a dialog, and includeMissing decides whether missing
        /// translations get one.
        /// </summary>
        private bool CheckAll(bool verbose, bool includeMissing)
        {
            currentError = 1;

            // createIfNotExists and tryParents are both true, so a culture without its own
            // resources falls back to its parent resources; null comes back only when none are
            // found.
            ResourceSet resCheck = resourceManager.GetResourceSet(new CultureInfo(checkLanguageTwoLetter, true), true, true);
            ResourceSet resReference = resourceManager.GetResourceSet(new CultureInfo(referenceLanguageTwoLetter, true), true, true);
            if (resCheck == null || resReference == null)
                return false;

            // prepare reference
            referenceResEntryList = new List<ResourceEntry>();
            // Only keys present in the reference drive the checks; keys that exist only in the
            // checked language are never visited.
            foreach (DictionaryEntry refEntry in resReference)
            {
                ResourceEntry resEntry = new ResourceEntry();
                resEntry.KeyName = refEntry.Key.ToString();
                resEntry.ReferenceValue = (string)refEntry.Value;
                resEntry.CheckValue = resCheck.GetString(resEntry.KeyName);
                referenceResEntryList.Add(resEntry);
            }
            // sort by keyname
            referenceResEntryList.Sort((a, b) => string.Compare(a.KeyName, b.KeyName));



            foreach (ResourceEntry refEntry in referenceResEntryList)
            {
                // Each reference key counts once, whether or not a check fails.
                totalCount++;

                string keyName = refEntry.KeyName;
                string keyValueRef = refEntry.ReferenceValue;
                string keyValueCheck = refEntry.CheckValue;

                // ************ report translation is missing ***********
                if (string.IsNullOrEmpty(keyValueCheck))
                {
                    // A missing or empty translation skips all later checks for that key, since
                    // they need a non-null text.
                    missingTranslationCount++;
                    // In the silent pass, or when missing entries are excluded, the count still
                    // grows but no dialog appears.
                    if (!verbose || includeMissing == false)
                        continue;
                    abort = ShowLocaleBug("translation missing", keyName, keyValueRef, null);
                    if (abort)
                        return false;
                    continue;
                }


                // ********** use \n instead of \N ******
                if (keyValueCheck.Contains("\\N") || keyValueRef.Contains("\\n\\n") && !(keyValueCheck.Contains("\\n\\n")))
                {
                    // "\N" -> "\n", Tooltips!
                    backslashNErrorCount++;
                    // The test above matches the two characters backslash and capital N, not a
                    // newline. Because && binds before ||, it also fires when the reference
                    // contains a doubled backslash-n pair and the checked text does not.
                    if (verbose)
                    {
                        abort = ShowLocaleBug("\\n error", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }

                // ********** corect number of % signsand blanks ******
                if (keyValueCheck.Contains("% 1") || keyValueCheck.Contains("% 2") || keyValueCheck.Contains("% 3"))
                {
                    // Only a space between % and the digits 1 to 3 is caught; e.g. "% 1" counts,
                    // while "%1" and "% 4" do not.
                    percentWithSpaceCount++;
                    if (verbose)
                    {
                        abort = ShowLocaleBug("percent with space", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }

                // ********** no extra leading or trailing blanks ******
                if ((keyValueRef.Right(1) != " " && keyValueCheck.Right(1) == " ") || (keyValueRef.Left(1) != " " && keyValueCheck.Left(1) == " "))
                {
                    // Only spaces that the checked text adds are flagged; a reference edge space
                    // missing from the translation passes.
                    invalidSpaceCount++;
                    if (verbose)
                    {
                        abort = ShowLocaleBug("invalid space", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }


                // ********** Doppelpunkt e.t.c. am Ende ******
                if ((keyValueRef.Trim().Right(1) == ":" && keyValueCheck.Trim().Right(1) != ":")
                    || (keyValueRef.Trim().Right(1) != ":" && keyValueCheck.Trim().Right(1) == ":"))
                {
                    // Both texts are trimmed before their last characters are compared; e.g.
                    // reference "Port:" against "Anschluss" fails, and so would the reverse.
                    colonMismatchCount++;
                    if (verbose)
                    {
                        abort = ShowLocaleBug("colon mismatch", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }

                // ********** richtige Anzahl Anfuehrungsstriche ******
                int plainQuoteCount = keyValueCheck.Count(c => c == '"');
                // The counts of the two curly-quote groups must be equal; plain quotes only need
                // an even count.
                int lowQuoteCount = keyValueCheck.Count(c => c == '\u201E' || c == '\u201F');
                int highQuoteCount = keyValueCheck.Count(c => c == '\u201C' || c == '\u201D');

                // (plainQuoteCount & 1) != 0 tests for an odd count; e.g. 3 plain quotes is a mismatch.
                if ((plainQuoteCount & 1) != 0 || lowQuoteCount != highQuoteCount)
                {
                    quoteMismatchCount++;
                    // These lines log the checked text, its hex forms and the three quote counts
                    // for every quote mismatch, in the silent pass as well as the verbose one.
                    WriteLine("Check text: " + keyValueCheck, "CheckAll", "C:\\Users\\dev.user\\source\\repos\\SolteLor\\SolteLor\\CheckLocale.cs", 248);
                    WriteLine("Check text: " + keyValueCheck.Hex() + "'", "CheckAll", "C:\\Users\\dev.user\\source\\repos\\SolteLor\\SolteLor\\CheckLocale.cs", 249);
                    WriteLine("Check text: " + keyValueCheck.ToHexString(20), "CheckAll", "C:\\Users\\dev.user\\source\\repos\\SolteLor\\SolteLor\\CheckLocale.cs", 250);
                    WriteLine(string.Format("Quotes normal: {0}    lower: {1}    upper: {2}", plainQuoteCount, lowQuoteCount, highQuoteCount), "CheckAll", "C:\\Users\\dev.user\\source\\repos\\SolteLor\\SolteLor\\CheckLocale.cs", 251);
                    if (verbose)
                    {
                        abort = ShowLocaleBug("quote mismatch", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }
                // ********** gleiche Anzahl % Zeichen ******
                if (keyValueRef.Count(c => c == '%') != keyValueCheck.Count(c => c == '%'))
                {
                    // Only the number of % characters is compared, not their positions or the
                    // digits after them; e.g. "%1 of %2" against "%1" fails.
                    percentMismatchCount++;
                    if (verbose)
                    {
                        abort = ShowLocaleBug("percent error", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }

                // ********** Text zu lang ASCIIMax **********
                int index = keyName.ToUpper().IndexOf("ASCIIMAX");
                // Only keys whose name contains ASCIIMAX, in any letter case, get the length and
                // character checks.
                if (index >= 0)
                {
                    // check number of characters in text
                    int max = Parser.ParseInt(keyName.Substring(index + 8));
                    // The marker is 8 characters long, so the rest of the key goes to
                    // Parser.ParseInt; e.g. key "TitleAsciiMax16" passes "16". The max > 0 test
                    // skips keys whose limit comes out as zero or less.
                    if (max > 0 && keyValueCheck.Length > max)
                    {
                        tooLongCount++;
                        if (verbose)
                        {
                            abort = ShowLocaleBug($"text length {keyValueCheck.Length} > {max}", keyName, keyValueRef, keyValueCheck);
                            if (abort)
                                return false;
                        }
                    }

                    // check ASCII characters 32 .. 126 only
                    foreach (char c in keyValueCheck)
                    {
                        // The allowed range is printable ASCII, space through tilde; the break
                        // means an entry counts at most once, however many such characters it has.
                        if (c < 32 || c > 126)
                        {
                            nonAsciiCount++;
                            // The silent pass stops scanning at the first hit.
                            if (!verbose)
                                break;
                            abort = ShowLocaleBug("non ASCII text", keyName, keyValueRef, keyValueCheck);
                            if (abort)
                                return false;
                            break;
                        }
                    }
                }


                // ********** gleiche Anzahl \n  ******
                int referenceLineBreakCount = keyValueRef.Count(c => c == '\n');
                // Counts real newline characters, unlike the earlier check on the backslash-n
                // character pair; e.g. one line break in the reference and none in the translation
                // fails.
                int checkLineBreakCount = keyValueCheck.Count(c => c == '\n');
                if (checkLineBreakCount != referenceLineBreakCount)
                {
                    lineCountMismatchCount++;
                    if (verbose)
                    {
                        abort = ShowLocaleBug($"line count {checkLineBreakCount} != {referenceLineBreakCount}", keyName, keyValueRef, keyValueCheck);
                        if (abort)
                            return false;
                    }
                }
            }
            // Reached only when no problem dialog was cancelled.
            return true;
        }





        /// <summary>
        /// Shows one problem with its running number, key, reference text and checked text. Returns
        /// true when the dialog ends with anything other than OK, which makes CheckAll stop.
        /// </summary>
        private bool ShowLocaleBug(string bug, string key, string valRef, string valChk)
        {
            MsgBox mb = new MsgBox(null, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            mb.BoxLanguage = "en";
            mb.ButtonTextOk = "Next";
            mb.MinWidth = 500;
            mb.MinHeight = 300;
            mb.BlankLineHeight = 8;

            // currentError is post-incremented, so the first dialog reads "1/total" and the next
            // one starts at 2.
            string errorNumber = string.Format("{0}/{1}:    ", currentError++, totalErrors);
            TextBlock tb;
            tb = mb.SetMainTextBlock(errorNumber + bug);
            tb.FontWeight = FontWeights.Bold;

            tb = mb.AddTextBlock("Label:", key);
            tb.Foreground = Brushes.DodgerBlue;
            tb.FontWeight = FontWeights.Bold;

            mb.AddBlankLine();

            tb = mb.AddTextBlock(referenceLanguageName + ":", "'" + valRef + "'");
            tb.Foreground = Brushes.Green;

            mb.AddBlankLine();

            // A null translation, passed by the missing check, is shown as a dash instead of
            // quoted text.
            tb = mb.AddTextBlock(checkLanguageName + ":", valChk == null ? "-" : "'" + valChk + "'");
            tb.Foreground = Brushes.Red;
            // OK is relabelled Next, so Cancel or any other result returns true.
            return mb.Show() != MessageBoxResult.OK;
        }
    }
}
