/*
 * Keeps the jobs in an in-memory list and saves or loads the whole list as joblist.xml through the
 * LoadSave of the owning ControllerCore. Lookups and deletes match by Id and act on the first
 * match only, and AddJob accepts duplicate ids. A static mutex shared by all instances serializes
 * SaveList and LoadList, and LoadList switches saving off while it replaces the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace ControllerCore766
{
    public class JobRepository
    {
        private ControllerCore controllerCore;
        private string dataPath;
        private List<Job> jobList;
        private static readonly Mutex loadSaveMutex = new Mutex();

        public JobRepository(ControllerCore controllerCore)
        {
            this.controllerCore = controllerCore;
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();
            jobList = new List<Job>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller change what SaveList
        /// writes.
        /// </summary>
        public List<Job> GetEntries()
        {
            return jobList;
        }
        /// <summary>
        /// Returns null when no job has that id.
        /// </summary>
        public Job GetJob(int jobId)
        {
            return jobList.FirstOrDefault(j => j.Id == jobId);
        }

        public void DeleteJob(int jobId)
        {
            Job job = jobList.FirstOrDefault(j => j.Id == jobId);
            if (job == null)
            {
                return;
            }
            jobList.Remove(job);
        }
        public void AddJob(Job job)
        {
            jobList.Add(job);
        }

        public void ShowJobs()
        {
            foreach (var job in jobList)
            {
                MyDebug.MyDbg.WriteLine($"{job.Name}: Lock = {job.LockAtJobDone}");
            }
        }
        private void ClearList()
        {
            while (jobList.Count>0)
            {
                jobList.RemoveAt(0);
            }
        }
        public int Count()
        {
            return jobList.Count;
        }
        //======================== save and load methods ========================
        //=>> methods hold loadSaveMethod while running, no overlapping execution allowed
        //
        public bool SaveList()
        {
            return SaveList(jobList);
        }
        /// <summary>
        /// When saving is disabled this returns true without writing, so callers cannot tell a
        /// skipped save from a written one.
        /// </summary>
        public bool SaveList(List<Job> saveList)
        {
            if (controllerCore.loadSave.IsSaveDisabled())
            {
                return true;
            }
            MyDebug.MyDbg.WriteLine("JobRepository.SaveList()");
            // A .NET Mutex is owned by a thread and can be re-entered by its owner, so this blocks
            // other threads only.
            loadSaveMutex.WaitOne();

            //create complete path
            string fullPath = controllerCore.loadSave.GetFullName(Constants.jobListFileName);
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<Job>));

            // Any exception while opening or writing lands in the catch, and the mutex is released
            // on both paths before returning.
            try
            {
                TextWriter myWriter = new StreamWriter(fullPath);
                mySerializer.Serialize(myWriter, saveList);
                myWriter.Close();
                MyDebug.MyDbg.WriteLine($"saved {saveList.Count} jobs");
                loadSaveMutex.ReleaseMutex();
                return true;    //success
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine($"SaveList() unable to create stream writer '{fullPath}'");
            }
            loadSaveMutex.ReleaseMutex();
            return false;   //failure
        }
        public bool LoadList()
        {
            MyDebug.MyDbg.WriteLine($"JobRepository.LoadList()");
            loadSaveMutex.WaitOne();

            //create complete path
            string fullPath = controllerCore.loadSave.GetFullName(Constants.jobListFileName);
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<Job>));

            try
            {
                using TextReader myReader = new StreamReader(fullPath);
                // The file is fully parsed before the current list is touched, so a missing or
                // malformed file returns false and leaves jobList as it was.
                List<Job> loadList = (List<Job>)mySerializer.Deserialize(myReader);
                myReader.Close();
                // Saving stays off while the list is rebuilt, so any SaveList call in between
                // returns true without writing a half-filled list.
                controllerCore.loadSave.DisableSave();
                ClearList();
                foreach (Job j in loadList)
                {
                    AddJob(j);
                }
                controllerCore.loadSave.EnableSave();
                MyDebug.MyDbg.WriteLine($"loaded {jobList.Count} jobs");
                loadSaveMutex.ReleaseMutex();
                return true;    //success
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine($"LoadList() unable to create stream reader '{fullPath}'");
            }
            loadSaveMutex.ReleaseMutex();
            return false;
        }
    }
}
