/*
 * Keeps the in-memory list of joints, each tied to a tool, and mirrors it to an XML file in the
 * data folder. AddJoint and DeleteJoint change the list under a shared lock and then rewrite the
 * whole file through SaveList. LoadList reads the file and rebuilds the list by passing each entry
 * back through AddJoint while LoadSave has saving switched off. Loaded joints therefore get the
 * same tool check and port assignment as new ones. With notification enabled, a change to the file
 * by something other than SaveList triggers LoadList; SaveList pauses that watcher during its own
 * write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;
using static MyDebug.MyDbg;


namespace ControllerCore766
{

    public class JointRepository
    {
        private ControllerCore controllerCore;
        private string dataPath;
        /// <summary>
        /// Read and changed under listLock in the methods here; GetEntries hands out copies of the
        /// list, never the list itself.
        /// </summary>
        private List<Joint> jointList;
        public Notify notifyJointList;
        /// <summary>
        /// Static, so one mutex covers file reads and writes of every instance in the process;
        /// SaveList and LoadList both take it after listLock, keeping one lock order.
        /// </summary>
        private static readonly Mutex loadSaveMutex = new Mutex();
        /// <summary>
        /// Static as well, so all instances share one lock. Monitor locks are re-entrant, which
        /// lets AddJoint call SaveList, and LoadList call AddJoint, while the lock is already held.
        /// </summary>
        private static readonly object listLock = new object();

        public JointRepository(ControllerCore controllerCore, bool activateNotify = false)
        {
            this.controllerCore = controllerCore;
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();

            jointList = new List<Joint>();

            // The watcher follows the joint list file in the data folder and calls OnChanged when
            // it is created, changed or deleted.
            if (activateNotify) notifyJointList = new Notify(ControllerCore.controllerCore.loadSave.GetDataPath(),
                Constants.jointListFileName, OnChanged);

        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            WriteLine(string.Format("Notify on File: {0} {1}", e.FullPath, e.ChangeType));
            // Reloads the whole file; if it was deleted or cannot be parsed, LoadList returns
            // false and the current list stays as it was.
            LoadList();

        }




        public void ClearList()
        {

            lock (listLock) jointList.Clear();

        }



        public List<Joint> GetEntries()
        {

            // Returns a new list, so callers can enumerate it without the lock, but the Joint
            // objects in it are the stored ones.
            lock (listLock) return jointList.ToList();

        }



        public List<Joint> GetEntries(int port)
        {
            // Filters on the port that AddJoint copied from the joint's tool.
            lock (listLock) return jointList.Where(j => j.toolPort == port).ToList();
        }


        public bool SaveList()
        {

            return SaveList(jointList);

        }



        public bool SaveList(List<Joint> saveList, bool notify = false)
        {
            // LoadList turns saving off while it rebuilds the list, so each AddJoint during the
            // reload returns here instead of rewriting the file once per joint; the call still
            // reports success.
            if (controllerCore.loadSave.IsSaveDisabled()) return true;

            WriteLine("JointRepository.SaveList()");
            Monitor.Enter(listLock);
            loadSaveMutex.WaitOne();
            // Pauses this repository's watcher so its own write is not picked up and reloaded;
            // with notify set, the write is reported like any other change.
            if (!notify) notifyJointList?.Stop();

            string filename = controllerCore.loadSave.GetFullName(Constants.jointListFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(List<Joint>));
            try
            {
                TextWriter Filestream = new StreamWriter(filename);
                serializer.Serialize(Filestream, saveList);
                Filestream.Close();
                WriteLine(string.Format("saved {0} joints", saveList.Count));
                return true;
            }
            catch (Exception)
            {
                WriteLine("SaveJointList() unable to create stream writer '" + filename + "'");
                return false;
            }
            finally
            {
                // The watcher is restarted whether or not the write succeeded, and the two locks
                // are then released in reverse order of taking.
                if (!notify) notifyJointList?.Start();
                loadSaveMutex.ReleaseMutex();
                Monitor.Exit(listLock);
            }
        }



        public bool LoadList()
        {
            WriteLine("JointRepository.LoadList()");
            Monitor.Enter(listLock);
            loadSaveMutex.WaitOne();

            string filename = controllerCore.loadSave.GetFullName(Constants.jointListFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(List<Joint>));
            try
            {
                List<Joint> jointListTemp;
                using (TextReader Filestream = new StreamReader(filename))
                {
                    jointListTemp = (List<Joint>)serializer.Deserialize(Filestream);
                    Filestream.Close();
                }
                WriteLine(string.Format("temp loaded {0} joints", jointListTemp.Count));
                // Reached only after the file was read in full, so a missing or malformed file
                // leaves the current list untouched.
                controllerCore.loadSave.DisableSave();
                jointList.Clear();
                foreach (Joint j in jointListTemp)
                {
                    // Each entry goes through controllerCore.jointRepository.AddJoint, which
                    // rejects joints whose tool is unknown and repeated identifiers, so the loaded
                    // count can be lower than the temporary one. Tools must be loaded before
                    // joints.
                    controllerCore.jointRepository.AddJoint(j);
                }
                controllerCore.loadSave.EnableSave();
                WriteLine(string.Format("loaded {0} joints", jointList.Count));
                return true;
            }
            catch(Exception)
            {
                WriteLine("LoadJointList() unable to create stream reader '" + filename + "'");
                return false;
            }
            finally
            {
                loadSaveMutex.ReleaseMutex();
                Monitor.Exit(listLock);
            }
            
        }



        public int Count()
        {
            lock (listLock) return jointList.Count;
        }



        /// <summary>
        /// Returns false without touching the list when the joint's tool is unknown, or when its
        /// identifier already exists and overwrite is not set. The identifier check spans all
        /// ports, so joint 5 on one tool blocks joint 5 on another.
        /// </summary>
        public bool AddJoint(Joint joint, bool overwrite = false)
        {
            Tool tool = controllerCore.toolRepository.GetTool(joint.toolRef);
            if(tool == null)
            {
                WriteLine(string.Format("no tool {0} found for Joint {1}", joint.toolRef, joint.identifier));
                return false;
            }
            // The joint's port is always taken from its tool, replacing whatever the caller or the
            // file held.
            joint.toolPort = tool.Port;

            WriteLine(string.Format("adding joint {0} '{1}'   overwrite = {2}", joint.identifier, joint.name, overwrite));
            lock (listLock)
            {
                if (jointList.Exists(j => j.identifier == joint.identifier))
                {
                    WriteLine(string.Format("Joint {0} already exists in list", joint.identifier));
                    if (!overwrite)
                    {
                        WriteLine("not adding new Joint");
                        return false;
                    }
                    WriteLine("removing old Joint");
                    Joint oldJoint = jointList.Find(j => j.identifier == joint.identifier);
                    // With overwrite, the old entry is removed and the new one appended, so it
                    // moves to the end of the list and of the saved file.
                    jointList.Remove(oldJoint);
                }

                jointList.Add(joint);
                SaveList();
                return true;
            }
        }



        public Joint GetJoint(int num)
        {
            return GetJoint(num, 0);

        }



        public Joint GetJoint(int num, int port)
        {
            // Identifiers of 1000 and above are refused before any search.
            if(num >= 1000)
            {
                WriteLine(string.Format("GetJoint({0}) - invalid number", num));
                return null;
            }
            Joint joint;
            // Port 0 and the command port act as wildcards and return the first joint with that
            // identifier on any port. For example, GetJoint(7, 0) finds joint 7 wherever it is,
            // while GetJoint(7, p) for any other p needs toolPort == p.
            lock (listLock) joint = jointList.Find(j => (j.identifier == num) && ((port == 0) || (port == Constants.commandPortNumber) || (j.toolPort == port)));
            if (joint == null)
            {
                WriteLine(string.Format("GetJoint(): Joint {0} not found in list", num));
                return null;
            }
            return joint;
        }       
        

        public bool DeleteJoint(int num, int port)
        {
            lock (listLock)
            {
                // Unlike GetJoint, there is no wildcard port here: identifier and port must both
                // match exactly.
                Joint joint = jointList.Find(j => (j.identifier == num && j.toolPort == port) );
                if (joint == null)
                {
                    WriteLine(string.Format("DeleteJoint(): Joint {0} not found in list", num));
                    return false;
                }
                bool ret = jointList.Remove(joint);
                if (ret) SaveList();
                return ret;
            }
        }





    }
}
