namespace RalreTro.Tags
{
    /// <summary>
    /// XML declaration line. It sets the static indent of the creating thread to 0 when created.
    /// </summary>
    public class XmlTitle : VxTag
    {
        public XmlTitle()
        {
            Indent = 0;
            Tag= @"<?xml version=""1.0"" encoding=""utf-8""?>";
        }
    }
}
