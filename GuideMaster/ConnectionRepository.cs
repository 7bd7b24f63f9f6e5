namespace GuideMaster
{
    using OpenProtocolInterpreter;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using MyDebug;

    /// <summary>
    /// Stores all instances of the connections.
    /// </summary>
    public class ConnectionRepository
    {
        private List<Connection> connectionList;
        /// <summary>
        /// Never cleared. A port that fails on several calls is listed several times, and it stays
        /// listed after a later success.
        /// </summary>
        private List<int> failedPorts;
        public string ipAddress;
        private int portNumber;

        public ConnectionRepository(string ip, int port)
        {
            ipAddress = ip;
            portNumber = port;
            connectionList = new List<Connection>();
            failedPorts = new List<int>();
        }

        /// <summary>
        /// Lists only connections that completed communication start, plus any added directly.
        /// </summary>
        public List<int> GetOpenPorts()
        {
            var ports = new List<int>();
            foreach (var connection in connectionList)
            {
                ports.Add(connection.portNumber);
            }
            return ports;
        }

        public List<int> GetFailedPorts()
        {
            // Returns the live list, not a copy.
            return failedPorts;
        }

        /// <summary>
        /// Adds new element of their ports.
        /// </summary>
        /// <param name="connection">Connection.</param>
        public void AddConnection(Connection connection)
        {
            // No duplicate check; a second connection on the same port is hidden behind the first
            // by GetConnection.
            connectionList.Add(connection);
        }

        /// <summary>
        /// Returns element.
        /// </summary>
        /// <param name="port">Connection port.</param>
        /// <returns>Connection.</returns>
        public Connection GetConnection(int port)
        {
            return connectionList.FirstOrDefault(c => c.portNumber == port);
        }

        /// <summary>
        /// Returns the controller connection, registered under the port the repository was created with.
        /// </summary>
        /// <returns>Connection.</returns>
        public Connection GetControlConnection()
        {
            return GetConnection(portNumber);
        }

        /// <summary>
        /// Creates and opens all the tools with their ports.
        /// </summary>
        /// <param name="tools">Collection of tools created by the user.</param>
        /// <returns>Tool connections opened succeded.</returns>
        public bool OpenAllToolConnections(ObservableCollection<GmTool> tools) 
        {
            MyDbg.WriteLine("OpenAllToolConnections()");
            Global.detailWindow.AppendStart(Global.GetLoc("Connect_OpenToolConnections"));
            List<int> ports = new List<int>();
            // Tools that share a port get a single connection.
            foreach (GmTool tool in tools)
            {
                if (!ports.Exists(p => p == tool.Port))
                {
                    ports.Add(tool.Port);
                }
            }
            foreach (var port in ports)
            {
                // Ports that already have a connection are skipped, so repeated calls only open
                // new ports.
                if (GetConnection(port) == null)
                {
                    var connection = new Connection(ipAddress, port);
                    if (connection.Open())
                    {
                        MyDbg.WriteLine(System.ConsoleColor.Green, $"  opened connection for port {port}");
                        // A link is kept only after communication start succeeded. Otherwise it is
                        // closed and its port recorded as failed.
                        if (connection.DoCommunicationStart() != null)
                        {
                            MyDbg.WriteLine(System.ConsoleColor.Green, $"  Communication Start done");
                            this.AddConnection(connection);
                        }
                        else
                        {
                            MyDbg.WriteLine(System.ConsoleColor.Red, $"  Communication Start failed");
                            connection.Close();
                            failedPorts.Add(port);
                        }
                    }
                    else
                    {
                        MyDbg.WriteLine(System.ConsoleColor.Red, $"  open connection for port {port} failed");
                        failedPorts.Add(port);
                    }
                }
            }
            Global.detailWindow.AppendStart(Global.GetLoc("Connect_ToolConnectionsOpened"));
            // Always true, even when ports failed; GetFailedPorts holds the outcome.
            return true;
        }

        /// <summary>
        /// Closes all connections whose tool is missing or deleted, except the controller port.
        /// </summary>
        /// <param name="tools"></param>
        public void CloseAllUnusedConnections(ObservableCollection<GmTool> tools)
        {
            List<Connection> connectionsToDelete = new List<Connection>();

            // we cannot modify the connectionlist while we are enumerating it
            // thats why we have to use a temporary list
            foreach (Connection connection in connectionList)
            {
                if (connection.portNumber == portNumber)
                {
                    // never close the controller control connection (4544 or the custom port)
                    continue;
                }

                GmTool gmTool = tools.FirstOrDefault(t => t.Port == connection.portNumber);
                // A tool marked Deleted but still in the collection also loses its connection.
                if (gmTool == null || gmTool.ChangeState == GmChangeState.Deleted)
                {
                    connectionsToDelete.Add(connection);
                }
            }

            foreach (var con in connectionsToDelete)
            {
                // The stop reply is not checked, so a link that does not answer is still closed
                // and removed.
                con.DoCommunicationStop();
                con.Close();
                connectionList.Remove(con);
            }
        }
        /// <summary>
        /// Closes all the tool connections.
        /// </summary>
        /// <returns>Closed all connections as true.</returns>
        public bool CloseAllConnections()
        {
            // Unlike CloseAllUnusedConnections, this also closes port 4544. It empties the list
            // from the front and always returns true.
            while (connectionList.Count > 0)
            {
                var connection = connectionList[0];
                connection.DoCommunicationStop();
                connection.Close();
                connectionList.RemoveAt(0);
            }
            return true;
        }
    }
}
