/*
 * Describes a tool and its torque limits for both a form and XML storage. Torque is kept as
 * integers in minTorque_mNm and maxTorque_mNm, which are serialized. The string properties show
 * and parse those values divided by 1000. NumberOfTightenings, LastCalibrationDate, Disabled and
 * versionString are excluded from XML and start at their defaults after a load.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using static MyDebug.MyDbg;
using Microsoft.AspNetCore.Mvc;

namespace ControllerCore766
{
    [Serializable]
    public class Tool
    {
        /// <summary>
        /// The Remote attribute makes client-side validation call the CheckTorque action of the
        /// Home controller; XmlIgnore keeps this derived string out of the file.
        /// </summary>
        [XmlIgnore]
        [Required]
        [Display (Name = "Min. Torque")]
        [Remote("CheckTorque", "Home")]
        public string minTorque_String
        {
            get
            {
                // Divides by 1000 and formats with two decimals in the current culture; for
                // example, 1500 becomes "1.50" where the decimal separator is a dot.
                return TorqueToString(minTorque_mNm);
            }
            private set
            {
                minTorque_mNm = StringToTorque(value);
            }
        }
        [XmlIgnore]
        [Required]
        [Display (Name = "Max. Torque")]
        [Remote("CheckTorque", "Home")]
        public string maxTorque_String
        {
            get
            {
                return TorqueToString(maxTorque_mNm);
            }
            private set
            {
                maxTorque_mNm = StringToTorque(value);
            }
        }

        [Required]
        [Display (Name = "Name")]
        public string Name { get; set; }

        [Required]
        [Display(Name = "Id")]
        [Range(1,999)]
        [Remote("CheckId", "Home")]
        public int identifier { get; set; }

        [Required]
        [Range(100000000, 999999999, ErrorMessage = "The {0} must be 9 digits long.")]
        [Display(Name = "Serial Number")]
        public int SerNum { get; set; }

        [Required]
        [Range(1, 100, ErrorMessage = "The {0} must be within 1 and 100.")]
        [Display(Name = "Wrench Size")]
        public Wrench.WrenchType Wrench { get; set; }

        [Display(Name = "Port")]
        [Range(2,65535)]
        public int Port { get; set; }

        /// <summary>
        /// Not passed by ToolRepository.AddTool, so tools built there leave both at 0.
        /// </summary>
        public int PortA { get; set; }
        public int PortB { get; set; }

        [Required]
        [Display(Name = "Unit")]
        public Constants.Units unit { get; set; }

        public int minTorque_mNm { get; set; }
        public int maxTorque_mNm { get; set; }

        [XmlIgnore]
        public int NumberOfTightenings { get; set; }

        [XmlIgnore]
        public DateTime LastCalibrationDate { get; set; }

        [XmlIgnore]
        public bool Disabled { get; set; }

        [XmlIgnore] 
        public string versionString = "";


        public Tool()
        {
            // Every constructor reaches this one, so each Tool starts on the default port.
            Port = Constants.defaultPortNumber;
        }

        public Tool(ControllerCore controller, int id, string name, int serNum)
            : this()
        {
            identifier = id;
            Name = name;
            SerNum = serNum;
            LastCalibrationDate = DateTime.Parse("01/01/2020");
        }

        public Tool(ControllerCore controller, int id, string name, int serNum, Constants.Units unit)
            : this(controller, id, name, serNum)
        {
            this.unit = unit;
        }

        private string TorqueToString(int torque_mNm)
        {
            return (torque_mNm / 1000.0).ToString("N2");
        }



        private int StringToTorque(string torqueString)
        {
            // Parses in the current culture, scales by 1000 and truncates toward zero: "2.5" gives
            // 2500 and "0.0015" gives 1. Text that does not parse gives 0.
            if (Double.TryParse(torqueString, out double val))
                return (int)(val * 1000.0);
            return 0;
        }
    }
}
