using System.Net.Sockets;


namespace RalreTro
    {
    /// <summary>
    /// represents a xTool port on TCP/IP level (xTool's Port B)
    /// </summary>
    public class PortB : TcpPort
        {

        /// <summary>
        /// Get a PortB instance of the given xTool after user click on Settings tab in GUI
        /// </summary>
        /// <param name="ip">IP address</param>
        /// <param name="port">TCP port</param>
        public PortB( string ip, string port) : base( ip, port, "PortB" )
            {
            }
        }
    }
