/*
 * Holds one controller entry (id, custom name, host name, IP address, port and multi-port flag) as
 * an XML-serializable object that raises change notifications. Each setter stores a new value only
 * when it differs from the current one, then notifies. A notification that has at least one
 * listener also calls Global.menuMain.ActivateSave(). IpAddress000 derives a zero-padded form of
 * the address and is left out of XML.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MyDebug;

namespace GuideMaster
{
    [Serializable]
    public class GmController :INotifyPropertyChanged
    {
        public int Id { get; set; }

        private string customName;

        public string CustomName
        {
            get { return customName;  }
            set { if (value != customName)
                {
                    customName = value;
                    NotifyPropertyChanged();
                };  
            }
        }


        private string hostName;

        public string HostName
        {
            get { return hostName; }
            set { if (value != hostName)
                {
                    hostName = value;
                    NotifyPropertyChanged();
                };
            }
        }

        private string ipAddress;

        public string IpAddress
        {
            get { return ipAddress; }
            set { if (value != ipAddress)
                {
                    ipAddress = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int port;

        public int Port
        {
            get { return port; }
            set { if (value != port)
                {
                    port = value;
                    NotifyPropertyChanged();
                }
            }
        }
        
        private bool multiPort;

        public bool MultiPort
        {
            get { return multiPort; }
            set { if (value != multiPort)
                {
                    multiPort = value;
                    NotifyPropertyChanged();
                }
            }
        }
        [XmlIgnore]
        public string IpAddress000
        {
            get 
            {
                string[] parts = IpAddress.Split('.');
                if (parts.Length == 4)
                {
                    string ret = parts[0].PadLeft(3, '0') + "." + parts[1].PadLeft(3, '0') + "." + parts[2].PadLeft(3, '0') + "." + parts[3].PadLeft(3, '0');
                    return ret;
                }
                else
                    return IpAddress;
            }
        }

        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Nothing happens when no handler is attached. Changes made before a view subscribes, such
        /// as during XML loading, therefore neither notify nor call ActivateSave.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                Global.menuMain.ActivateSave();
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild entries from a file.
        /// </summary>
        public GmController()
        {
        }
        /// <summary>
        /// The address field is set directly, so no notification fires. The id comes from the
        /// repository's current list, so two controllers built before either is added to it get the
        /// same id.
        /// </summary>
        public GmController(GmControllerRepository repository, string ipAddress)
        {
            this.ipAddress = ipAddress;
            Id = repository.GetFreeId();
        }

        #endregion  // ctor
    }


}
