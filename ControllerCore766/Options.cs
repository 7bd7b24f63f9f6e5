/*
 * Holds the user-editable controller options, with display names and validation ranges for a form,
 * and defaults filled in by the constructor. DumpToLog writes the current values to the debug log.
 */
using System;
using System.ComponentModel.DataAnnotations;
using static MyDebug.MyDbg;

namespace ControllerCore766
{
    [Serializable]
    public class Options
    {
        [Display(Name = "Auto Retighten")]
        public bool AutoRetighten { get; set; }
        [Display(Name = "Add OK")]
        public bool AddOk { get; set; }
        [Display(Name = "BatchSize 0 endless")]
        public bool BatchSize0Endless { get; set; }
        /// <summary>
        /// Range and Required take effect only where a validator checks them; the setters
        /// themselves accept any value.
        /// </summary>
        [Required]
        [Range(500,5000)]
        [Display(Name = "Timeout")]
        public int Timeout { get; set; }
        [Display(Name = "Retries")]
        [Required]
        [Range(0,9)]
        public int Retries { get; set; }
        [Display (Name = "Watchdog")]
        public Constants.WatchDogLevel WatchDog { get; set; }
        [Display(Name = "Unit Default")]
        public Constants.Units Unit { get; set; }
        /// <summary>
        /// Not set in the constructor, so a new Options starts at 0.
        /// </summary>
        [Display(Name = "Old Tightenings")]
        [Range(0,99)]
        public int OldTighteningResults { get; set; }

        /// <summary>
        /// XmlSerializer in OptionsRepository creates instances through this constructor and then
        /// sets only the elements found in the file, so values missing from a file keep these
        /// defaults.
        /// </summary>
        public Options()
        {
            AddOk = Constants.defaultAdditionalOKinMID0062;
            Retries = Constants.defaultSendGetRetries;
            Timeout = Constants.defaultTimeout;
            AutoRetighten = Constants.defaultAutoReTighten;
            WatchDog =  Constants.defaultWatchDog;
            Unit =  Constants.defaultUnit;
            BatchSize0Endless = Constants.defaultBatchSize0IsInfinite;
        }

        public void DumpToLog()
        {
            WriteLine("current Options:");
            WriteLine(string.Format("  AddOk:                {0}", AddOk));
            WriteLine(string.Format("  AutoRetighten:        {0}", AutoRetighten));
            WriteLine(string.Format("  BatchSize0Endless:    {0}", BatchSize0Endless));
            WriteLine(string.Format("  WatchDog:             {0}", WatchDog));
            WriteLine(string.Format("  Retries:              {0}", Retries));
            WriteLine(string.Format("  Timeout:              {0} ms", Timeout));
            WriteLine(string.Format("  Unit:                 {0}", Unit));
            WriteLine(string.Format("  OldTighteningResults: {0}", OldTighteningResults));
        }
    }
}
