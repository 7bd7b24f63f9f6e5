/*
 * Plain data record of alarm type and time, active ports and COM port, written and read as XML by
 * StatusRepository.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using static MyDebug.MyDbg;

namespace ControllerCore766
{
    [Serializable]
    public class Status
    {
        [Display(Name = "Alarm Status")]
        public Constants.AlarmType AlarmType { get; set; }

        [Display(Name = "Date, Time")]
        public DateTime AlarmTime { get; set; }

        [Display(Name = "active Ports")]
        public string Ports { get; set; }

        public string ComPort { get; set; }

        /// <summary>
        /// XmlSerializer creates instances through this parameterless constructor.
        /// </summary>
        public Status()
        {
            
        }

    }


}
