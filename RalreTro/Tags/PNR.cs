/*
 * Integer tag whose Version property reads and writes the int value, defaulting to
 * Constants.xmlVersionByte.
 */
namespace RalreTro.Tags
{
    public class PNR : VxTagInt
    {
        public int Version
        { // e.g. 201

            get { return IntValue; }
            set { IntValue = value; }
        }

        public PNR() : this(Constants.xmlVersionByte)
        { }

        /// <summary>
        /// Private, so outside code sets the version only through the default or the Version
        /// setter.
        /// </summary>
        PNR(byte version)
        {
            Version = version;
        }
    }
}
