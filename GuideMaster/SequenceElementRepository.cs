/*
 * Holds an observable list of sequence elements and writes lists to XML in two ways. Save wraps
 * the list in a SequenceElements object with a sequence name and lets that object save itself.
 * SaveList serializes the bare collection directly. Both first refresh each element's copied tool
 * data from the global tool repository.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace GuideMaster
{
    public class SequenceElementRepository : XmlRepository
    {
        public SequenceElementRepository()
        {
            ElementList = new ObservableCollection<SequenceElement>();
        }

        public ObservableCollection<SequenceElement> ElementList { get; set; }

        public bool Save(string fileName, string sequenceName, ObservableCollection<SequenceElement> seList)
        {
            SequenceElements se2 = new SequenceElements();

            se2.SequenceName = sequenceName;
            se2.HandleCustomParams();

            // Changes the caller's element objects in place, so the copied tool data stays on them
            // after saving.
            UpdateExtendedData(seList);

            se2.ElementList = seList;

            return se2.Save(fileName);
        }

        public bool SaveList(string fileName, ObservableCollection<SequenceElement> seList)
        {
            UpdateExtendedData(seList);

            // Derived element types serialize because the base class lists them with XmlInclude.
            XmlSerializer mySerializer = new XmlSerializer(typeof(ObservableCollection<SequenceElement>));

            try
            {
                // Any exception while opening the file or serializing is logged with the
                // stream-writer message, and the method returns false.
                TextWriter StreamWrite = new StreamWriter(fileName);
                mySerializer.Serialize(StreamWrite, seList);
                StreamWrite.Close();
                MyDebug.MyDbg.WriteLine($"saved {seList.Count} SequenceElements");
                return true;
            }
            catch (System.Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"Save SequenceElements: unable to create stream writer '{fileName}'");
            }

            return false;
        }

        internal void UpdateExtendedData(ObservableCollection<SequenceElement> seList)
        {
            // update tool infos for each element in file
            // doing it here in the individual elements not worth it, because we would have to do it for each changevalue
            foreach (SequenceElement se in seList)
            {
                // A found tool copies its serial number, type and name onto the element. An
                // unknown id clears all three, so the null serial number and type are left out of
                // the XML.
                GmTool gmTool = Global.gmToolRepository.GetTool(se.ToolId);
                if (gmTool != null)
                {
                    se.ToolSerNum = gmTool.SerNum;
                    se.ToolType = gmTool.Type;
                    se.ToolName = gmTool.Name;
                }
                else
                {
                    se.ToolSerNum = null;
                    se.ToolType = null;
                    se.ToolName = null;
                }
            }
        }
    }
}
