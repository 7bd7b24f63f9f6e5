/*
 * Holds the controller's descriptive data as serializable strings with Display names for
 * user-facing labels; InfosRepository writes and reads it as XML.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace ControllerCore766
{
    [Serializable]
    public class Infos
    {
        [Display(Name = "Controller Name")]
        public string Name { get; set; }
        [Display(Name = "Mac Address")]
        public string MacAddress { get; set; }
        [Display(Name = "Serial Number")]
        public string SerialNumber { get; set; }
        [Display(Name = "IP Address")]
        public string IpAddress { get; set; }
        [Display(Name = "Software Version")]
        public string Version { get; set; }
        [Display(Name = "Software Created")]
        public string Created { get; set; }
        [Display(Name = "Host Name")]
        public string HostName { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before applying file values, so a loaded HostName
        /// replaces the local one only when the file contains it.
        /// </summary>
        public Infos()
        {
            HostName = Dns.GetHostName();
        }
    }
}
