/*
 * Keeps the controller list in an observable collection and stores it as an XML file in
 * Global.dataFolderName, using the save, load and id helpers of XmlRepository. GetNameFromIp maps
 * an address to the custom name of the first matching controller.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using MyDebug;

namespace GuideMaster
{
    public class GmControllerRepository: XmlRepository
    {
        readonly private string fileName;
        private string FullName
        {
            get { return Path.Combine(Global.dataFolderName, fileName); }
        }
        public ObservableCollection<GmController> observableGmControllerList;


        public string GetNameFromIp(string ip)
        {
            if (string.IsNullOrEmpty(ip))
                return "";

            GmController controller = observableGmControllerList.FirstOrDefault(c => c.IpAddress == ip);
            if (controller == null)
                return "";

            string name = controller.CustomName;
            return string.IsNullOrEmpty(name) ? "" : name;
        }

        #region ctor

        /// <summary>
        /// The chained constructor runs first and sets the id range to 1 through int.MaxValue. This
        /// body then sets the file name and creates an empty list.
        /// </summary>
        public GmControllerRepository(string fileName): this(fileName, minId: 1, maxId: int.MaxValue)
        {
            this.fileName =fileName;
            observableGmControllerList = new ObservableCollection<GmController>();
        }

        private GmControllerRepository(string fileName, int minId, int maxId)
        {
            this.minId = minId;
            this.maxId = maxId;
        }

        #endregion  // ctor

        #region Properties

        public int GetFreeId()
        {
            return GetLowestFreeId(observableGmControllerList.Select(x => x.Id));
        }

        #endregion  // Properties



        #region Load Save

        public bool Save()
        {
            return MySave<GmController>(observableGmControllerList, FullName);
        }

        public bool Load()
        {
            // The list is passed by ref, so the field can end up holding a different collection
            // instance and bindings to the old one no longer see it.
            return MyLoad(ref observableGmControllerList, FullName);
        }

        #endregion  // Load Save


    }
}
