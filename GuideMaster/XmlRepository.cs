/*
 * Base class for repositories that keep an ObservableCollection in an XML file and hand out
 * integer ids within a configured range. Subclasses pass the ids already in use to
 * GetLowestFreeId, and call MySave and MyLoad to write or replace a whole collection. Both log the
 * outcome and report failure as false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GuideMaster
{
    public class XmlRepository
    {
        // minimum and maximum allowed Id values
        public int minId;
        public int maxId;

        /// <summary>
        /// The default range is 1 to int.MaxValue.
        /// </summary>
        protected XmlRepository()
        {
            minId = 1;
            maxId = int.MaxValue;
        }

        protected XmlRepository(int minId, int maxId)
        {
            this.minId = minId;
            this.maxId = maxId;
        }

        /// <summary>
        /// Passes the stored minId and maxId along with the used ids to
        /// AlredorBasics.Basics.GetLowestFreeId.
        /// </summary>
        protected int GetLowestFreeId(IEnumerable<int> usedIds)
        {
            return AlredorBasics.Basics.GetLowestFreeId(usedIds, minId, maxId);
        }

        /// <summary>
        /// Overwrites the file with the entire collection and logs the item count. Any exception
        /// while opening or writing is logged and reported as false.
        /// </summary>
        protected bool MySave<T>(ObservableCollection<T> collection, string fileName)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<T>));
            try
            {
                System.IO.TextWriter textWriter = new System.IO.StreamWriter(fileName);
                serializer.Serialize(textWriter, collection);
                textWriter.Close();

                MyDebug.MyDbg.WriteLine(String.Format("saved {0} <{1}>", collection.Count, typeof(T).Name));
                return true;
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine("Save <" + typeof(T).Name + ">: unable to create stream writer '" + fileName + "'");
            }

            return false;
        }

        /// <summary>
        /// The caller's collection reference is replaced. On any read failure, such as a missing
        /// file or malformed XML, it becomes a new empty collection, so earlier contents are
        /// dropped. Serializer construction sits outside the try block, so its exceptions reach the
        /// caller.
        /// </summary>
        protected bool MyLoad<T>(ref ObservableCollection<T> collection, string fileName)
        {
            System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<T>));

            try
            {
                // Create a new file stream to read from.
                using (System.IO.TextReader textReader = new System.IO.StreamReader(fileName))
                {
                    // Call the Deserialize method and cast to the object type.
                    collection = (ObservableCollection<T>)deserializer.Deserialize(textReader);

                    textReader.Close();
                }
                MyDebug.MyDbg.WriteLine($"loaded {collection.Count} <{typeof(T).Name}>");
                return true;
            }
            catch (Exception exception)
            {
                MyDebug.MyDbg.WriteLine($"Load <{typeof(T).Name}> failed: Stream: '{fileName}'  Exception: {exception}");
                collection = new ObservableCollection<T>();
            }

            return false;
        }
    }
}
