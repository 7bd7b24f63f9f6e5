// Replaces the maker's base library (class Serializer of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.IO;
using System.Xml.Serialization;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Objects to XML text and back (XmlSerializer of the declared type).
	/// </summary>
	public static class Serializer
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// XML text of the object; "" on failure.
		/// </summary>
		public static string Serialize<T>(T obj)
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				using (StringWriter writer = new StringWriter())
				{
					xmlSerializer.Serialize(writer, obj);
					return writer.ToString();
				}
			}
			catch (Exception)
			{
				return "";
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Object from XML text; default on failure.
		/// </summary>
		public static T Deserialize<T>(string data)
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				using (StringReader reader = new StringReader(data))
				{
					return (T)xmlSerializer.Deserialize(reader);
				}
			}
			catch (Exception)
			{
				return default(T);
			}
		}
	}
}
