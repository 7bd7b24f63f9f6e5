using System;
using MyDebug;
using AlredorBasics;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace ControllerCore766
{
    /// <summary>
    /// Holds runtime controller data and saves it to infos.xml in the current data path of
    /// loadSave.
    /// </summary>
    public class InfosRepository
    {
        /// <summary>
        /// Static, so saves and loads of every instance are serialized against each other.
        /// </summary>
        private static readonly Mutex loadSaveMutex = new Mutex();

        public Infos infos;

        private string dataPath;

        public InfosRepository()
        {
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();
            infos = new Infos();
        }

        //======================== save and load methods ========================
        //=>> methods hold loadSaveMethod while running, no overlapping execution allowed
        //        
        public bool Save()
        {
            // Every return path below releases the mutex; a new early return must do so too, or
            // the next call blocks forever.
            loadSaveMutex.WaitOne();
            //create complete path
            string fullPath = ControllerCore.controllerCore.loadSave.GetFullName(Constants.infosFileName);
            XmlSerializer ser = new XmlSerializer(typeof(Infos));
            try
            {
                // On a serialization error the writer is not closed and the file may stay open and
                // partially written.
                TextWriter writer = new StreamWriter(fullPath);
                ser.Serialize(writer, infos);
                writer.Close();
                MyDbg.WriteLine("saved Infos");
                loadSaveMutex.ReleaseMutex();
                return true;    //success
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save Infos: unable to create stream writer '{fullPath}'");
            }
            loadSaveMutex.ReleaseMutex();
            return false;   //failure
        }
        /// <summary>
        /// Load available data, either taken from file or generated at runtime.
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            loadSaveMutex.WaitOne(); 
            string fullPath = ControllerCore.controllerCore.loadSave.GetFullName(Constants.infosFileName);
            XmlSerializer ser = new XmlSerializer(typeof(Infos));
            try
            {
                using TextReader reader = new StreamReader(fullPath);
                // A failed load leaves the previous infos object untouched and returns false.
                infos = (Infos)ser.Deserialize(reader);
                reader.Close();
                MyDbg.WriteLine("loaded Infos");
                loadSaveMutex.ReleaseMutex();
                return true;    //success
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Load Infos: unable to create stream reader '{fullPath}'");
            }
            loadSaveMutex.ReleaseMutex();
            return false;
        }
    }
}
