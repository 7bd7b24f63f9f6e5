/*
 * Holds jobs in an observable collection, hands out free ids within a range, finds jobs by id, and
 * writes or reads the whole collection as XML with XmlSerializer. Load replaces the collection and
 * relinks each step to its job. Both file operations log to MyDbg and report success as a bool
 * instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MyDebug;
using System.Windows;

namespace GuideMaster
{
    public class GmJobRepository: XmlRepository
    {
        public ObservableCollection<GmJob> observableGmJobList;

        #region ctor

        public GmJobRepository()
        {
            observableGmJobList = new ObservableCollection<GmJob>();
        }
        /// <summary>
        /// The chained constructor creates the empty list before the range fields of XmlRepository
        /// are set.
        /// </summary>
        public GmJobRepository(int minId, int maxId): this ()
        {
            this.minId = minId;
            this.maxId = maxId;
        }

        #endregion  // ctor

        #region Properties
        public int GetFreeId()
        {
            return GetLowestFreeId(observableGmJobList.Select(x => x.Id));
        }
        #endregion

        /// <summary>
        /// Returns null when no job has the id. If ids repeat, the first one in list order wins.
        /// </summary>
        public GmJob GetJob(int jobId)
        {
            return observableGmJobList.FirstOrDefault(j => j.Id == jobId);
        }

        /// <summary>
        /// Empties the same instance, unlike Load, so existing bindings keep working.
        /// </summary>
        public void ClearList()
        {
            observableGmJobList.Clear();
        }

        #region Load Save

        public bool Save(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ObservableCollection<GmJob>));
            try
            {
                TextWriter writer = new StreamWriter(fileName);
                xs.Serialize(writer, observableGmJobList);

                writer.Close();

                MyDbg.WriteLine(
                    $"saved {observableGmJobList.Count} gmJobs"
                );
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine(
                   "Save gmJobs: unable to create stream writer '" + fileName + "'"
                );
            }
            return false;
        }

        /// <summary>
        /// Replaces the collection instance instead of filling it, so bindings to the old one must
        /// be renewed. Loaded steps get their job back in gmJob.
        /// </summary>
        public bool Load(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ObservableCollection<GmJob>));
            try
            {
                using TextReader reader = new StreamReader(fileName);
                observableGmJobList = (ObservableCollection<GmJob>)xs.Deserialize(reader);
                reader.Close();
                // The back-reference is not stored in XML, and step notifications write through it
                // to the job's ChangeState, so it has to be restored here.
                foreach (GmJob job in observableGmJobList) job.StepList?.ForEach(s => s.gmJob = job);

                MyDbg.WriteLine(
                    $"loaded {observableGmJobList.Count} gmJobs"
                );

                return true;

            }
            catch (Exception ex)
            {
                MyDbg.WriteLine(
                    $"Load gmJobs failed: Stream: '{fileName}'  Exception: {ex}"
                );
                // On failure the list becomes empty rather than holding partial data, and the
                // caller gets false.
                observableGmJobList = new ObservableCollection<GmJob>();
            }
            return false;
        }
        #endregion Load Save
    }
}
