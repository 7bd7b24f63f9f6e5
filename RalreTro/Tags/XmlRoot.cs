/*
 * Root tag whose opening text carries namespace and schema-location attributes, while the closing
 * tag uses only the prefixed name.
 */
namespace RalreTro.Tags
{
    public class XmlRoot : VxTag
    {
        public XmlRoot()
        {
            StartName="root:ROOT xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:root=\"http://schemas.example/legacy_schema/20.7.2/root\" xsi:schemaLocation=\"http://schemas.example/legacy_schema/20.7.2/root root.xsd\"";
            EndName = "root:ROOT";
        }
    }
}
