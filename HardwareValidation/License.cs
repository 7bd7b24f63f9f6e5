/*
 * Holds license data in a form XmlSerializer can round-trip: License carries creator details,
 * licensed program names, hardware addresses, date limits and a nested Customer, and converts
 * itself to and from an XML string. Properties marked XmlIgnore are not written to the XML. They
 * hold runtime state that Validation fills while loading: the source file path, the detected
 * format revision and whether trailing data followed the XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace HardwareValidation
{
    /// <summary>
    /// customer class is used within the License class
    /// </summary>
    [Serializable()]
    public class Customer
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Mail { get; set; }
        public string Comment { get; set; }
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, chains with empty strings so
        /// no text property starts out null.
        /// </summary>
        public Customer() : this("", "", "", "", "", "") { }
        public Customer(string name, string company, string address, string phone, string mail, string comment)
        {
            CreationDate = DateTime.Now;
            Name = name;
            Company = company;
            Address = address;
            Phone = phone;
            Mail = mail;
            Comment = comment;
        }
    }

    /// <summary>
    /// license class.<br/>
    /// This class is used for <br/>
    /// - serialization/deserialization to xml<br/>
    /// - storing the license data into LicenseInfo instances which are used by the user interface.
    /// </summary>
    [Serializable()]
    public class License
    {
        /// <summary>
        /// Unknown comes from the constructor, Xml is set by DecodeXml and Simple by the line-based
        /// reader in Validation. Validation treats Unknown as no license and Simple as permanent.
        /// </summary>
        public enum RevisionType
        {
            Unknown = 0,
            Simple = 1,
            Xml = 2,
        }

        public const char DependencySeparator = ':';

        public string CreatorName { get; set; }
        public string CreatorMac { get; set; }
        public string CreatorProgram { get; set; }
        public List<string> Programs { get; set; }
        public List<string> MacAddresses { get; set; }
        public List<string> Dependencies { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Validation reports a license without ExpireDate as permanent. When WarnDate or
        /// FinalEndDate is null, it compares against ExpireDate instead.
        /// </summary>
        public DateTime? WarnDate { get; set; }
        public DateTime? ExpireDate { get; set; }
        public DateTime? FinalEndDate { get; set; }
        public Customer Customer { get; set; }

        /// <summary>
        /// Set by Validation when the decrypted file had characters after the closing License tag
        /// that were cut off before parsing.
        /// </summary>
        [XmlIgnore()]
        public bool DataBeyondEnd { get; set; }
        [XmlIgnore()]
        public RevisionType Revision { get; set; }
        [XmlIgnore()]
        public string LicenseAsXML { get; set; }
        [XmlIgnore()]
        public string FilePathName { get; set; }

        [XmlIgnore()]
        public string FileName { get { return Path.GetFileName(FilePathName); } }

        public License()
        {
            // A new instance counts as Unknown until a loader sets its revision. The lists start
            // empty so loaders can add to them directly.
            Revision = RevisionType.Unknown;
            CreationDate = DateTime.Now;
            Programs = new List<string>();
            MacAddresses = new List<string>();
            Dependencies = new List<string>();
        }

        public bool CreateXml()
        {
            // Serializes the object into LicenseAsXML and returns true. On any exception it logs,
            // returns false and leaves LicenseAsXML as it was.
            XmlSerializer ser = new XmlSerializer(typeof(License));
            try
            {
                StringWriter stringWriter = new StringWriter();
                ser.Serialize(stringWriter, this);
                stringWriter.Close();
                LicenseAsXML = stringWriter.ToString();
                return true;
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine("CreateXml() failed to serialize");
                return false;
            }
        }

        public static License DecodeXml(string xmlString)
        {
            // Any failure, such as malformed XML, is logged and yields null, so callers test the
            // result instead of catching.
            XmlSerializer ser = new XmlSerializer(typeof(License));
            try
            {
                StringReader stringReader = new StringReader(xmlString);
                License data = ser.Deserialize(stringReader) as License;
                stringReader.Close();
                // Marks the object as XML-sourced, which lets GetLicenseInfo in Validation go on
                // to evaluate dates.
                data.Revision = RevisionType.Xml;
                return data;
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine(string.Format("Deserialize failed, Exception: {0}", ex));
            }
            return null;
        }
    }
}
