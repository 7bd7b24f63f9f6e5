/*
 * Joint is an XML-serialized set of tightening parameters that keeps every measurement as an
 * integer in fixed units and exposes string properties that convert to and from those units for
 * form binding. The constructors fill in the identity, target torque, creation time, default
 * limits, tightening type and measuring mode, and the Set methods assign the remaining groups of
 * values. The string properties are marked XmlIgnore and only read and write the integer fields,
 * so just the integers are stored. Their Remote attributes name server-side check actions that
 * validate the input before it is posted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace ControllerCore766
{
    /// <summary>
    /// Torque values are stored as integer mN·m and angles as tenths of a degree, so 12.5 N·m is
    /// 12500 and 30.5° is 305.
    /// </summary>
    [Serializable]
    public class Joint
    {
        /// <summary>
        /// Runtime state, not written to XML.
        /// </summary>
        [XmlIgnore]
        public int toolPort;
        /// <summary>
        /// Also excluded from XML, so after a load it starts at 0 like toolPort. No code in this
        /// class links it to batchSize.
        /// </summary>
        [XmlIgnore]
        public int batchCount;
        [Display(Name = "Id")]
        public int identifier { get; set; }
        [Display(Name = "Name")]
        public string name { get; set; }
        public int torqueSetPoint_mNm { get; set; }
        public int torqueMin_mNm { get; set; }
        public int torqueMax_mNm { get; set; }
        public int minAngle_10 { get; set; }
        public int finalAngle_10 { get; set; }
        public int maxAngle_10 { get; set; }
        [Display(Name = "Dir.")]
        public int rotationDirection { get; set; }
        [Display(Name = "Batch Size")]
        public int batchSize { get; set; }
        [Display(Name = "Tool")]
        public int toolRef { get; set; }
        [Display(Name = "Mode")]
        public Constants.MeasuringMode measuringMode { get; set; }
        public DateTime creationTime { get; set; }
        [Display(Name = "Type")]
        public Constants.TighteningType tighteningType { get; set; }
        public int torqueFix_mNm { get; set; }
        public int angleFix_10 { get; set; }
        public int snugPoint_mNm { get; set; }
        public int extensionLength_mm10 { get; set; }
        public Constants.Units unit { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It leaves every field at its default
        /// (0, null, DateTime.MinValue or the enum's zero value) until deserialization fills in the
        /// stored values.
        /// </summary>
        public Joint() { }
        public Joint(int id, string name, int setPoint_mNm)
        {
            this.identifier = id;
            this.name = name;
            this.torqueSetPoint_mNm = setPoint_mNm;
            // Local time, and it is serialized along with the other properties, so a loaded joint
            // keeps its original creation time.
            this.creationTime = DateTime.Now;
            // Default limits are ±10 % with integer division, e.g. 12345 mN·m gives min 11111 and
            // max 13579.
            this.torqueMin_mNm = setPoint_mNm - setPoint_mNm / 10;
            this.torqueMax_mNm = setPoint_mNm + setPoint_mNm / 10;
            // A new joint starts as JNT in Click mode. Angles, fixes, snug point, extension
            // length, rotation and batch size stay 0 until their Set methods are called.
            SetTighteningType(Constants.TighteningType.JNT);
            SetMeasuringMode(Constants.MeasuringMode.Click);
        }
        /// <summary>
        /// The explicit limits overwrite the ±10 % defaults set by the chained constructor.
        /// </summary>
        public Joint(int id, string name, int minTorque_mNm, int torque_mNm, int maxTorque_mNm) : this(id, name, torque_mNm)
        {
            // Both limits are stored exactly as passed, so min ≤ target ≤ max holds only if the
            // caller supplies values in that order.
            this.torqueMin_mNm = minTorque_mNm;
            this.torqueMax_mNm = maxTorque_mNm;
        }
        /// <summary>
        /// Values are in tenths of a degree, e.g. SetAngle(100, 305, 450) means 10.0°, 30.5° and
        /// 45.0°.
        /// </summary>
        public void SetAngle(int minAngle_10, int finalAngle_10, int maxAngle_10)
        {
            this.minAngle_10 = minAngle_10;
            this.finalAngle_10 = finalAngle_10;
            this.maxAngle_10 = maxAngle_10;
        }
        public void SetFix(int torqueFix_mNm, int angleFix_10)
        {
            this.torqueFix_mNm = torqueFix_mNm;
            this.angleFix_10 = angleFix_10;
        }
        public void SetSnugPoint(int snugPoint_mNm)
        {
            this.snugPoint_mNm = snugPoint_mNm;
        }
        public void SetExtensionLength(int extLen_mm10)
        {
            this.extensionLength_mm10 = extLen_mm10;
        }
        public void SetTighteningType(Constants.TighteningType type)
        {
            this.tighteningType = type;
        }
        public void SetRotation(int rotationDirection)
        {
            this.rotationDirection = rotationDirection;
        }
        public void SetBatchSize(int batchSize)
        {
            this.batchSize = batchSize;
        }
        public void SetMeasuringMode(Constants.MeasuringMode measuringMode)
        {
            this.measuringMode = measuringMode;
        }
        //=== DataAnnotations and DisplayAttributes ===
        //
        [XmlIgnore]
        [Required]
        [Display(Name = "Target Torque")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckTorque", "Home", "Test")]
        public string torqueSetPoint_String
        {
            // Display rounds to two decimals, so a value with a non-zero last digit changes when a
            // form posts it back unedited: 12345 is shown as "12.35" and stored again as 12350.
            get { return TorqueToString(torqueSetPoint_mNm); }
            // Writes straight through to the integer field that gets serialized, so model binding
            // changes the persisted value. Input that cannot be parsed is stored as 0.
            set { torqueSetPoint_mNm = StringToTorque(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Min. Torque")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckTorque", "Home")]
        public string torqueMin_String
        {
            get { return TorqueToString(torqueMin_mNm); }
            set { torqueMin_mNm = StringToTorque(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Max. Torque")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckTorque", "Home")]
        public string torqueMax_String
        {
            get { return TorqueToString(torqueMax_mNm); }
            set { torqueMax_mNm = StringToTorque(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Min. Angle")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckAngle", "Home")]
        public string minAngle_String
        {
            get { return AngleToString(minAngle_10); }
            // Negative input is accepted as is, e.g. "-5" stores -50. No range is enforced here.
            set { minAngle_10 = StringToAngle(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Target Angle")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckAngle", "Home")]
        public string finalAngle_String
        {
            get { return AngleToString(finalAngle_10); }
            set { finalAngle_10 = StringToAngle(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Max. Angle")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckAngle", "Home")]
        public string maxAngle_String
        {
            get { return AngleToString(maxAngle_10); }
            set { maxAngle_10 = StringToAngle(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Target fix")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckTorque", "Home")]
        public string torqueFix_String
        {
            get { return TorqueToString(torqueFix_mNm); }
            set { torqueFix_mNm = StringToTorque(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Angle fix")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckAngle", "Home")]
        public string angleFix_String
        {
            get { return AngleToString(angleFix_10); }
            set { angleFix_10 = StringToAngle(value); }
        }
        [XmlIgnore]
        [Required]
        [Display(Name = "Snug point")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckTorque", "Home")]
        public string snugPoint_String
        {
            get { return TorqueToString(snugPoint_mNm); }
            // Uses the same torque conversion, so the same two-decimal rounding applies.
            set { snugPoint_mNm = StringToTorque(value); }
        }
        /// <summary>
        /// Length in tenths of a millimetre reuses the angle conversion, since both use one decimal
        /// place.
        /// </summary>
        [XmlIgnore]
        [Required]
        [Display(Name = "Ext Len")]
        [Microsoft.AspNetCore.Mvc.Remote("CheckAngle", "Home")]
        public string extensionLength_String
        {
            get { return AngleToString(extensionLength_mm10); }
            // A length of 125 (12.5 mm) is shown as "12.5".
            set { extensionLength_mm10 = StringToAngle(value); }
        }
        private string TorqueToString(int torque_mNm)
        {
            // "N2" formats with the current culture, including group separators, e.g. 12345 mN·m
            // gives "12.35" and 1234567 gives "1,234.57" in en-US.
            return (torque_mNm / 1000.0).ToString("N2");
        }
        private int StringToTorque(string torqueString)
        {
            // Culture-dependent parsing; an unparsable string silently becomes 0 instead of
            // raising an error.
            if (double.TryParse(torqueString, out double d))
            {
                // The cast truncates toward zero, so 1.2345 becomes 1234 mN·m and floating error
                // can lose one unit, e.g. 0.29 can become 289.
                return (int)(d * 1000.0);
            }
            else
            {
                // Null, empty and unparsable input all end here, so a failed conversion cannot be
                // told apart from an explicit zero.
                return 0;
            }
        }
        private string AngleToString(int angle_10)
        {
            // "N1" matches the one stored decimal, so nothing is rounded away: 305 gives "30.5".
            // Large values get group separators, e.g. 12345 gives "1,234.5" in en-US.
            return (angle_10 / 10.0).ToString("N1");
        }
        private int StringToAngle(string angleString)
        {
            if (double.TryParse(angleString, out double d))
            {
                // Truncates too, e.g. "30.57" becomes 305.
                return (int)(d * 10.0);
            }
            else
            {
                // As with torque, invalid or missing text becomes 0, which then overwrites the
                // stored angle or length.
                return 0;
            }
        }
    }
}
