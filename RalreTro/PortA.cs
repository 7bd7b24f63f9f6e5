using System.Net.Sockets;


namespace RalreTro
    {
    /// <summary>
    /// represents a xTool port on TCP/IP level (xTool's Port A)
    /// </summary>
    public class PortA : TcpPort
        {
        /// <summary>
        /// Get a PortA instance of the given xTool after user click on Settings tab in GUI
        /// </summary>
        /// <param name="ip">IP address</param>
        /// <param name="port">TCP port</param>
        public PortA( string ip, string port ) : base( ip, port, "PortA" )
            {
            }
        }
    }
