/*
 * Describes the evaluated state of one license for display and selection.
 * Validation.GetLicenseInfo fills the internal fields directly, and the public properties expose
 * them read-only. Flags such as IsActive, IsDouble, IsDummy and IsForThisProgram are set by
 * callers, and CanBeActivated combines them with the warn level. Only HighlightBackground raises
 * PropertyChanged, so bindings to the other properties do not refresh when their values change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HardwareValidation
{
    public class LicenseInfo : INotifyPropertyChanged
    {
        public enum LicenseInfoStatus {
            Internal,
            NotAvailable,
            Permanent,
            Expired,
            ExpiresSoon,
            ValidUntil,
            AccessDenied,
        }

        public enum LicenseWarnLevel {
            Okay,
            Warn,
            Error
        }

        private string _name;

        private bool _highlightBackground = false;
        internal LicenseInfoStatus _status;
        public string _validity;
        internal bool _isValid;
        internal LicenseWarnLevel _warnLevel;
        internal License _license;
        internal bool _hardwareFound;
        internal bool _holdsMac;
        internal bool _holdsDevice;
        internal Validation _validation;

        public LicenseInfoStatus Status { get { return _status; } }
        public bool IsValid { get { return _isValid; } }
        public LicenseWarnLevel WarnLevel { get { return _warnLevel; } }
        public License License { get { return _license; } }
        public bool HardwareFound { get { return _hardwareFound; } }
        public bool HoldsMac { get { return _holdsMac; } }
        public bool HoldsDevice { get { return _holdsDevice; } }
        /// <summary>
        /// These three properties require the matching License date to be set. Value throws
        /// InvalidOperationException when the date is null, for example on a license without
        /// ExpireDate.
        /// </summary>
        public bool IsPostExpireDate { get { return DateTime.Now > License.ExpireDate.Value; } }
        /// <summary>
        /// The cast truncates toward zero: 2.9 days left gives 2, and 0.5 days past expiry also
        /// gives 0, so 0 does not tell before from after.
        /// </summary>
        public int DaysUntilExpireDate { get { return (int)(License.ExpireDate.Value - DateTime.Now).TotalDays; } }
        public int DaysUntilFinalEndDate { get { return (int)(License.FinalEndDate.Value - DateTime.Now).TotalDays; } }

        public bool IsSubLicense { get; set; }
        public bool IsDummy { get; set; }

        public bool IsActive { get; private set; }
        public bool IsDouble { get; set; }
        public bool CanBeActivated
        {
            get
            {
                // Activation is refused at Error level (expired or access denied), for entries not
                // marked as belonging to this program, and for dummy entries.
                return _warnLevel != LicenseWarnLevel.Error && IsForThisProgram && !IsDummy;
            }
        }
        public bool CanBeDeleted { get; set; }

        public string IdentifierName { get; set; }
        /// <summary>
        /// Falls back to IdentifierName while no explicit name is assigned; assigning null restores
        /// the fallback.
        /// </summary>
        public string Name { get { return _name ?? IdentifierName; } set { _name = value; } }

        public string ToolTip
        {
            get
            {
                if (_license == null)
                    return "_license == null";
                else
                    return _license.FileName;
            }
        }

        public string Validity { get { return _validity; } }

        public Validation Validation { get { return _validation; } }

        public bool HighlightBackground
        {
            get { return _highlightBackground; }
            set
            {
                if (value != _highlightBackground)
                {
                    _highlightBackground = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsForThisProgram { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-runs the network check of the owning Validation. This throws if the instance came
        /// from the parameterless constructor, because _validation is then null.
        /// </summary>
        public void UpdateHardwareFound()
        {
            _hardwareFound = Validation.IntCheck();
        }

        public LicenseInfo()
        {
        }

        public LicenseInfo(Validation val)
        {
            _validation = val;
        }

        /// <summary>
        /// MemberwiseClone is shallow. The copy shares the License and Validation objects and also
        /// takes over the current PropertyChanged subscribers.
        /// </summary>
        public LicenseInfo FlatCopy()
        {
            return MemberwiseClone() as LicenseInfo;
        }

        public void Activate(bool active)
        {
            IsActive = active;
        }

        public void Invalidate()
        {
            // Only clears the validity flag; status, warn level and text keep their values.
            _isValid = false;
        }

        #region Text functions

        public static string GetExpireWarnText(string name, int days)
        {
            return GetExpireText("License_WarningExpiresSoon", name, days);
        }

        public static string GetExpireAlertText(string name, int days)
        {
            return GetExpireText("License_WarningExpiresFinally", name, days);
        }

        /// <summary>
        /// Passes a null language, so Validation.GetLoc uses the current culture. Name and days are
        /// handed on as format arguments for the resource text.
        /// </summary>
        private static string GetExpireText(string localeName, string name, int days)
        {
            return Validation.GetLoc(localeName, null, name, days);
        }

        #endregion
    }
}
