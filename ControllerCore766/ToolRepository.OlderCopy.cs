/*
 * Keeps the in-memory list of tools and stores it as toollist.xml in the data folder. AddTool and
 * DeleteTool change the list and rewrite the whole file through SaveList. GetTool refreshes a
 * tool's tightening count from controllerCore.statRep on every lookup. LoadList rebuilds the list
 * by passing each stored tool back through AddTool with saving disabled. When enabled, a watcher
 * reloads the file after changes made elsewhere, and SaveList pauses it around its own writes.
 * Only the static mutex guards file access; the list operations take no lock of their own.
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

    public class ToolRepository
    {
        private List<Tool> toolList;
        private ControllerCore controllerCore;
        private string dataPath;
        public Notify notifyToolList;
        /// <summary>
        /// Static and shared by all instances. LoadList holds it while AddTool runs, and each
        /// nested SaveList returns on the disable flag before it would wait.
        /// </summary>
        private static readonly Mutex loadSaveMutex = new Mutex();

        public ToolRepository(ControllerCore controllerCore, bool activateNotify = false)
        {
            this.controllerCore = controllerCore;
            dataPath = ControllerCore.controllerCore.loadSave.GetDataPath();

            toolList = new List<Tool>();

            // The watcher follows toollist.xml, the same name that SaveList and LoadList use.
            if (activateNotify) notifyToolList = new Notify(ControllerCore.controllerCore.loadSave.GetDataPath(),
                "toollist.xml", OnChanged);

        }



        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            WriteLine(string.Format("Notify on File: {0} {1}", e.FullPath, e.ChangeType));
            LoadList();

        }




        public void ClearList()
        {

            toolList.Clear();

        }



        public List<Tool> GetEntries()
        {

            // A new list holding the same Tool objects.
            return toolList.ToList();

        }



        public bool SaveList()
        {

            return SaveList(toolList);

        }



        public bool SaveList(List<Tool> saveList, bool notify = false)
        {
            // LoadList turns saving off, so each AddTool during the reload skips the write and the
            // file is not rewritten once per tool.
            if (controllerCore.loadSave.IsSaveDisabled()) return true;

            WriteLine("ToolRepository.SaveList()");

            loadSaveMutex.WaitOne();
            if (!notify) notifyToolList?.Stop();

            string filename = controllerCore.loadSave.GetFullName("toollist.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(List<Tool>));
            try
            {
                TextWriter Filestream = new StreamWriter(filename);
                serializer.Serialize(Filestream, saveList);
                Filestream.Close();
                WriteLine(string.Format("saved {0} tools", saveList.Count));
                return true;
            }
            catch (Exception)
            {
                WriteLine("SaveToolList has unable to create StreamWriter '" + filename + "'");
                return false;
            }
            finally
            {
                if (!notify) notifyToolList?.Start();
                loadSaveMutex.ReleaseMutex();
            }
        }



        public bool LoadList()
        {

            WriteLine("ToolRepository.LoadList()");

            loadSaveMutex.WaitOne();
            string filename = controllerCore.loadSave.GetFullName("toollist.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(List<Tool>));
            try
            {
                TextReader Filestream = new StreamReader(filename);
                List<Tool> toolListTemp = (List<Tool>)serializer.Deserialize(Filestream);
                Filestream.Close();
                WriteLine(string.Format("temp loaded {0} tools", toolListTemp.Count));
                // Disabled only after the file was read, so a missing or malformed file leaves the
                // current list as it was.
                controllerCore.loadSave.DisableSave();
                toolList.Clear();
                foreach (Tool t in toolListTemp)
                {
                    // Each stored tool is rebuilt by AddTool rather than added as read.
                    // LastCalibrationDate becomes the load time, NumberOfTightenings is recomputed
                    // for its port, and fields not passed here keep Tool's defaults. Of repeated
                    // identifiers in the file, only the first is kept.
                    controllerCore.toolRepository.AddTool(t.identifier, t.Name, t.SerNum, t.Wrench, t.minTorque_mNm, t.maxTorque_mNm, t.Port, t.unit);
                }
                controllerCore.loadSave.EnableSave();
                WriteLine(string.Format("loaded {0} tools", toolList.Count));
                return true;
            }
            catch (Exception)
            {
                WriteLine("LoadToolList has unable to create StreamReader '" + filename + "'");
                return false;
            }
            finally
            {
                loadSaveMutex.ReleaseMutex();
            }
        }



        public int Count()
        {
            return toolList.Count;
        }



        /// <summary>
        /// Rejects a repeated identifier. The tightening count is taken for this port, as
        /// GetTool also does.
        /// </summary>
        public bool AddTool(int identifier, string name, int serNum, Wrench.WrenchType wrench, int minTorque, int maxTorque, int port, Constants.Units unit)
        {
            WriteLine(string.Format("adding tool {0} '{1}' {2} {3} {4} {5} {6} {7}", identifier, name, serNum, wrench, minTorque, maxTorque, port, unit));

            // Identifiers are unique across all ports; a duplicate leaves both the list and the
            // file unchanged.
            if (toolList.Exists(t => t.identifier == identifier))
            {
                WriteLine(string.Format("tool {0} already exists in list", identifier));
                return false;
            }

            // LastCalibrationDate is set to the current time on every add, including each tool
            // re-added by LoadList.
            Tool tool = new Tool
            {
                Name = name,
                identifier = identifier,
                SerNum = serNum,
                Wrench = wrench,
                minTorque_mNm = minTorque,
                maxTorque_mNm = maxTorque,
                LastCalibrationDate = DateTime.Now,
                Port = port,
                unit = unit,
                NumberOfTightenings = controllerCore.statRep.GetNumOKandNOK(port)
            };
            toolList.Add(tool);
            SaveList();
            return true;
        }



        public Tool GetTool(int identifier)
        {
            Tool tool = toolList.Find(t => t.identifier == identifier);
            if (tool == null)
            {
                WriteLine(string.Format("GetTool(): tool {0} not found in list", identifier));
                return null;
            }
            // Writes the fresh count into the stored object, so every caller of GetTool sees the
            // current value.
            tool.NumberOfTightenings = controllerCore.statRep.GetNumOKandNOK(tool.Port);
            return tool;

        }



        public bool DeleteTool(int identifier)
        {

            // For an unknown identifier, GetTool logs and returns null. Removing null from a list
            // with no null entries returns false, so nothing is saved and false is returned.
            bool res = toolList.Remove(GetTool(identifier));
            if (res) SaveList();
            return res;

        }

    }
}
