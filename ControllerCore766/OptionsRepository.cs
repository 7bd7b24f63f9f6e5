/*
 * Loads and saves a single Options object as an XML file in the data folder. It can also reload
 * the file when something other than Save changes it. Save pauses the file watcher around its own
 * write. Load swaps in a freshly deserialized object and passes the new retry count to the
 * setRetries callback.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using static MyDebug.MyDbg;



namespace ControllerCore766
{

    public class OptionsRepository
    {
        public delegate void DelegateVoidInt(int retries);
        /// <summary>
        /// Static, so one mutex serializes file access for every instance in the process.
        /// </summary>
        private static readonly Mutex loadSaveMutex = new Mutex();
        /// <summary>
        /// Load replaces this object rather than updating it, so references taken earlier keep the
        /// old values.
        /// </summary>
        public Options options;
        private string dataPath;
        public Notify notifyOptions;
        public DelegateVoidInt setRetries;
        public DelegateVoidInt setTimeout;

        public OptionsRepository(bool activateNotify = false)
        {
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();

            options = new Options();
            if (activateNotify)
                notifyOptions = new Notify(ControllerCore.controllerCore.loadSave.GetDataPath(),
                    Constants.optionsFileName, OnChanged);
        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            WriteLine(string.Format("Notify on File: {0} {1}", e.FullPath, e.ChangeType));
            // A deleted or unreadable file makes Load return false and keeps the previous options.
            Load();
        }


        public bool Save()
        {

            return Save(options);

        }

        /// <summary>
        /// Unlike the list repositories, this does not check LoadSave's save-disable flag; it
        /// always attempts the write.
        /// </summary>
        public bool Save(Options opts, bool notify = false)
        {
            WriteLine("OptionsRepository.Save()");
            loadSaveMutex.WaitOne();
            if (!notify)  notifyOptions?.Stop();

            string filename = ControllerCore.controllerCore.loadSave.GetFullName(Constants.optionsFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Options));
            try
            {
                TextWriter Filestream = new StreamWriter(filename);
                serializer.Serialize(Filestream, opts);
                Filestream.Close();
                WriteLine("saved options");
                return true;
            }
            catch (Exception)
            {
                WriteLine("Save Options: unable to create stream writer '" + filename + "'");
                return false;
            }
            finally 
            {
                if (!notify)  notifyOptions?.Start();
                loadSaveMutex.ReleaseMutex();
            }
        }

        public bool Load()
        {
            WriteLine("OptionsRepository.Load()");
            loadSaveMutex.WaitOne();

            string filename = ControllerCore.controllerCore.loadSave.GetFullName(Constants.optionsFileName);
            XmlSerializer serializer = new XmlSerializer(typeof(Options));
            try
            {
                using (TextReader Filestream = new StreamReader(filename))
                {
                    options = (Options)serializer.Deserialize(Filestream);
                    Filestream.Close();
                }
                WriteLine("loaded options");
                // Runs only after a successful load, while the mutex is still held.
                if (setRetries != null) setRetries(options.Retries);
                return true;
            }
            catch (Exception)
            {
                WriteLine("Load Options: unable to create stream reader '" + filename + "'");
                return false;
            }
            finally
            {
                loadSaveMutex.ReleaseMutex();
            }
        }
    }
}
