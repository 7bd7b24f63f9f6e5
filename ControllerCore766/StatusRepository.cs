/*
 * Loads and saves one Status object as an XML file. With notification on, it reloads the file
 * whenever it changes and hands the result to the newStatus callback.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Timers;
using static MyDebug.MyDbg;

namespace ControllerCore766
{

    public class StatusRepository
    {

        public delegate void DelegateVoidStatus(Status status);

        static private Mutex loadSaveMutex = new Mutex();
        public Status status;
        private string dataPath;
        public Notify notifyStatus;

        /// <summary>
        /// Invoked from the watcher event, so it runs on the thread FileSystemWatcher raises events
        /// on. It is invoked even when Load failed, and then receives the previous status.
        /// </summary>
        public DelegateVoidStatus newStatus;

        public StatusRepository(bool activateNotify = false)
        {
            // The data path is read once here. Save and Load combine it directly, so a later
            // LoadSave.SetDataPath does not move this file.
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();
            
            status = new Status();

            if (activateNotify)
                notifyStatus = new Notify(ControllerCore.controllerCore.loadSave.GetDataPath(),
                    Constants.statusFileName, OnChanged);

        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {

            WriteLine(string.Format("Notify on File: {0} {1}", e.FullPath, e.ChangeType));
            Load();
            if (newStatus != null)
            {
                newStatus(status);
            }

        }



        public bool Save()
        {

            return Save(status);

        }

        /// <summary>
        /// Does not pause notifyStatus, so with notification on, its own write can also raise
        /// OnChanged and the newStatus callback.
        /// </summary>
        private bool Save(Status stat)
        {

            loadSaveMutex.WaitOne();
            string filename = Path.Combine(dataPath, Constants.statusFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Status));
            try
            {
                TextWriter Filestream = new StreamWriter(filename);
                serializer.Serialize(Filestream, stat);
                Filestream.Close();
                WriteLine("saved status");
                return true;
            }
            catch (Exception)
            {
                WriteLine("Save Status: unable to create stream writer '" + filename + "'");
                return false;
            }
            finally
            {
                loadSaveMutex.ReleaseMutex();
            }

        }


        public bool Load()
        {

            loadSaveMutex.WaitOne();
            string filename = Path.Combine(dataPath, Constants.statusFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Status));
            try
            {
                using (TextReader Filestream = new StreamReader(filename))
                {
                    // If reading fails, status keeps its previous object.
                    status = (Status)serializer.Deserialize(Filestream);
                    Filestream.Close();
                }
                WriteLine("loaded status");
                return true;
            }
            catch (Exception)
            {
                WriteLine("Load Status: unable to create stream reader '" + filename + "'");
                return false;
            }
            finally
            {
                loadSaveMutex.ReleaseMutex();
            }
        }
    }
}
