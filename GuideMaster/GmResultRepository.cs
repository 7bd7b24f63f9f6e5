/*
 * Keeps the stored results in step with an observable list for the GUI. The list is the context's
 * Local view, so results added, removed or loaded through the context show up in it. Add, Remove
 * and RemoveAll change the table and save at once, Save commits edits made to tracked results, and
 * ImportFromXml replaces the whole table with results read from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using MyDebug;

namespace GuideMaster
{
    public class GmResultRepository : XmlRepository
    {
        private ObservableCollection<GmResult> observableGmResultList;

        public GmResultDatabase database;

        /// <summary>
        /// Loading every row with ToList makes the context track them, which also fills the
        /// Local-based list. If opening the database fails, the error is only logged and both the
        /// database and the list stay null.
        /// </summary>
        private GmResultRepository()
        {
            try
            {
                database = new GmResultDatabase();
                observableGmResultList = database.ResultList.Local.ToObservableCollection();
                List<GmResult> readList = database.ResultList.ToList();
            }
            catch (Exception e) {
                MyDbg.WriteLine($"Database Exception: {e}");
            }
        }

        public GmResultRepository(int minId, int maxId)
            : this()
        {
            this.minId = minId;
            this.maxId = maxId;
        }

        public ObservableCollection<GmResult> GetList()
        {
            return observableGmResultList;
        }

        /// <summary>
        /// Gives the result the next free ResultId before inserting it, overwriting any id it
        /// already carried.
        /// </summary>
        public void Add(GmResult result)
        {
            result.ResultId = GetFreeId();
            MyDbg.WriteLine($"GmResultRepository.Add({result.ResultId})");
            database.ResultList.Add(result);
            database.SaveChanges();
        }

        /// <summary>
        /// Unlike the single Add, this keeps each result's existing ResultId, which is how imported
        /// results keep the ids from the file.
        /// </summary>
        public void Add(IEnumerable<GmResult> results)
        {
            database.ResultList.AddRange(results);
            database.SaveChanges();
        }

        public void Remove(GmResult result)
        {
            database.ResultList.Remove(result);
            database.SaveChanges();

        }
        public void Remove(IEnumerable<GmResult> results)
        {
            database.ResultList.RemoveRange(results);
            database.SaveChanges();

        }

        /// <summary>
        /// Enumerating the set queries every row, marks each one for deletion and then saves.
        /// </summary>
        public void RemoveAll()
        {
            database.ResultList.RemoveRange(database.ResultList);
            database.SaveChanges();
        }

        /// <summary>
        /// Returns minId for an empty list, otherwise one more than the largest ResultId in it. Ids
        /// 5 and 9 give 10, and gaps left by removed results are not reused.
        /// </summary>
        private int GetFreeId()
        {
            if (observableGmResultList.Count == 0)
                return minId;
            return observableGmResultList.Max(x => x.ResultId) + 1;
        }

        public void Save()
        {
            database.SaveChanges();
        }

        /// <summary>
        /// Writes the current in-memory list, not a fresh query, as one XML document. Properties
        /// excluded from XML are left out.
        /// </summary>
        public bool SaveAsXml(string fileName)
        {
            XmlSerializer writer = new XmlSerializer(typeof(ObservableCollection<GmResult>));

            try
            {
                TextWriter file = new StreamWriter(fileName);
                writer.Serialize(file, observableGmResultList);
                file.Close();
                
                MyDbg.WriteLine($"saved {observableGmResultList.Count} gmResults");

                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save gmResults: unable to create stream writer '{fileName}'");
            }
            return false;
        }

        /// <summary>
        /// On success the deserialized list replaces this instance's list, which is then no longer
        /// tied to its context. On failure it becomes an empty list so that callers can still count
        /// it.
        /// </summary>
        private bool LoadFromXml(string fileName)
        {
            XmlSerializer reader = new XmlSerializer(typeof(ObservableCollection<GmResult>));

            try
            {
                using TextReader file = new StreamReader(fileName);
                observableGmResultList = (ObservableCollection<GmResult>)reader.Deserialize(file);
                file.Close();
                
                MyDbg.WriteLine($"loaded {observableGmResultList.Count} gmResults");

                return true;
            }
            catch (Exception e)
            {
                MyDbg.WriteLine($"Load gmResults failed: Stream: '{fileName}'  Exception: {e}");
                observableGmResultList = new ObservableCollection<GmResult>();
            }
            return false;
        }

        public bool ImportFromXml(string fileName)
        {
            // A separate repository with its own context does the loading, so a bad or empty file
            // leaves this repository's table and list untouched.
            GmResultRepository newList = new GmResultRepository(minId, maxId);
            bool result = newList.LoadFromXml(fileName);
            MyDbg.WriteLine($"Load: {result}");

            if (!result)
            {
                MyDbg.WriteLine("load failed");
                return false;
            }
            if (newList.GetList().Count == 0)
            {
                MyDbg.WriteLine("empty list");
                return false;
            }
            
            // Deleting and adding are saved in two separate SaveChanges calls within one transaction.
            using (var transaction = database.Database.BeginTransaction())
            {
                RemoveAll();
                Add(newList.GetList());
                transaction.Commit();
            }
            return true;
        }

    }
}
