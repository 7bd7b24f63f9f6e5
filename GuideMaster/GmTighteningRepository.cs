/*
 * Keeps the GmTightening items in an ObservableCollection and moves them to and from one XML file
 * with XmlSerializer. The default path comes from Global.dataFolderName and
 * Constants.gmTighteningListFileName. Load assigns a new collection object instead of refilling
 * the old one, so code holding the earlier reference keeps the old list.
 */
using MyDebug;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace GuideMaster
{
    public class GmTighteningRepository : XmlRepository
    {
        public ObservableCollection<GmTightening> observableGmTighteningList;

        public bool IsLoading { get; private set; }

        public GmTighteningRepository() : base()
        {
            this.observableGmTighteningList = new ObservableCollection<GmTightening>();
        }

        /// <summary>
        /// Sets the id range fields inherited from XmlRepository.
        /// </summary>
        public GmTighteningRepository(int minId, int maxId) : this()
        {
            this.minId = minId;
            this.maxId = maxId;
        }

        /// <summary>
        /// Returns the first item with that id, or null when there is none.
        /// </summary>
        public GmTightening GetTightening(int tighteningId)
        {
            return observableGmTighteningList.FirstOrDefault(t => t.Id == tighteningId);
        }

        public int GetFreeId()
        {
            return GetLowestFreeId(observableGmTighteningList.Select(x=>x.Id));
        }

        public bool Save()
        {
            var fileName = Path.Combine(Global.dataFolderName, Constants.gmTighteningListFileName);
            return Save(fileName);
        }

        /// <summary>
        /// On any exception, such as an unwritable path, it writes a debug line and returns false.
        /// </summary>
        public bool Save(string fileName)
        {
            var ser = new XmlSerializer(typeof(ObservableCollection<GmTightening>));

            try
            {
                TextWriter writer = new StreamWriter(fileName);
                ser.Serialize(writer, observableGmTighteningList);
                writer.Close();
                MyDbg.WriteLine(string.Format("saved {0} GmTightening", observableGmTighteningList.Count));
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine("Save GmTightening: unable to create stream writer '" + fileName + "'");
            }
            return false;
        }

        public bool Load()
        {
            var fileName = Path.Combine(Global.dataFolderName, Constants.gmTighteningListFileName);
            return Load(fileName);
        }

        /// <summary>
        /// IsLoading is true while the file is read and is reset on both the success and the
        /// failure path. On failure, the list becomes a new empty collection, so it is never null
        /// after Load.
        /// </summary>
        public bool Load(string fileName)
        {
            IsLoading = true;
            var ser = new XmlSerializer(typeof(ObservableCollection<GmTightening>));
            try
            {
                using (TextReader reader = new StreamReader(fileName))
                {
                    observableGmTighteningList = (ObservableCollection<GmTightening>)ser.Deserialize(reader);
                    reader.Close();
                }
                MyDbg.WriteLine(string.Format("loaded {0} GmTightening", observableGmTighteningList.Count));
                IsLoading = false;
                return true;
            }
            catch (Exception ex)
            {
                MyDbg.WriteLine(string.Format("Load GmTightening failed: Stream: '{0}'  Exception: {1}", fileName, ex));
                observableGmTighteningList = new ObservableCollection<GmTightening>();
            }
            IsLoading = false;
            return false;
        }
    }
}
