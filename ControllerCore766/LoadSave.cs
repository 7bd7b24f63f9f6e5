using System;
using static MyDebug.MyDbg;

namespace ControllerCore766
{

    /// <summary>
    /// Resolves the data folder and carries the process-wide flag that suppresses saving while
    /// lists are reloaded.
    /// </summary>
    public class LoadSave
    {
        private ControllerCore controllerCore;
        private string dataPath;
        /// <summary>
        /// A single flag with no nesting: the first EnableSave turns saving back on even if another
        /// load is still running.
        /// </summary>
        private bool saveDisabled = false;
        private string dataFolderName;

        public LoadSave(ControllerCore controllerCore, string dataFolderName)
        {
            this.controllerCore = controllerCore;
            this.dataFolderName = dataFolderName;
            dataPath = GetDataPath();
        }

        public void SetDataPath(string dataFolderName)
        {
            this.dataFolderName = dataFolderName;
            dataPath = GetDataPath();
        }

        public void DisableSave()
        {
            WriteLine("DisableSave()");
            saveDisabled = true;
        }

        public void EnableSave()
        {
            WriteLine("EnableSave()");
            saveDisabled = false;
        }

        public bool IsSaveDisabled()
        {
            return saveDisabled;
        }

        public string GetFullName(string name)
        {
            return System.IO.Path.Combine(dataPath, name);
        }

        /// <summary>
        /// Creates the folder as a side effect. On Windows a given dataFolderName is used directly,
        /// otherwise the folder under ProgramData on the drive root of the assembly. On Unix
        /// a given dataFolderName is used as well (under the root if relative), otherwise
        /// home/&lt;user&gt;/controller766. On any other platform an empty string is returned.
        /// </summary>
        public string GetDataPath()
        {
            string path = "";

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                if (dataFolderName != null)
                {
                    path = dataFolderName;
                }
                else
                {
                    path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    path = System.IO.Path.GetPathRoot(path);
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, Constants.xmlPathWindowsObbetix));
                    path = System.IO.Path.Combine(path, Constants.xmlPathWindowsController);
                }
                System.IO.Directory.CreateDirectory(path);
            }
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                path = System.IO.Path.GetPathRoot(path);
                path = System.IO.Path.Combine(path, dataFolderName ?? ControllerCore.xmlPathLinux);
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }





    }
}
