/*
 * Pairs a connection type with its display name, which the constructor looks up once.
 */
namespace GuideMaster
{
    public class WrenchConnectionType
    {
        public ConnectionType ConnectType { get; set; }
        public string ConnectName { get; set; }
        public WrenchConnectionType(ConnectionType type)
        {
            ConnectType = type;
            ConnectName = Global.GetConnectionName(type);
        }
    }
}
