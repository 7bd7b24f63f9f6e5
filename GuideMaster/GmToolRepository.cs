/*
 * Keeps the tool list in an observable collection, stores it as a single XML file, and looks up
 * tools by Id or serial number. Load replaces the collection object itself, so anything bound to
 * the previous instance must re-read observableGmToolList afterwards. New Ids are the lowest free
 * value among the current tools. SelectToolDialog shows the tools in a grid inside a message box
 * and returns the one the user chooses.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using System.Linq;
using static GuideMaster.Global;


namespace GuideMaster
{
    public class GmToolRepository : XmlRepository
    {
        public ObservableCollection<GmTool> observableGmToolList;

        public GmToolRepository() : base()
        {
            observableGmToolList = new ObservableCollection<GmTool>();
        }

        /// <summary>
        /// Stores the Id limits in the base class fields.
        /// </summary>
        public GmToolRepository(int minId, int maxId) : this()
        {
            this.minId = minId;
            this.maxId = maxId;
        }

		/// <summary>
		/// Returns the Id of the first tool with the given serial number; 0 stands for both a null
		/// serial number and no match.
		/// </summary>
		public int GetToolId(int? serNum)
		{
			if (serNum == null)
			{
				return 0;
			}

			var tool = observableGmToolList.FirstOrDefault(t => t.SerNum == (int)serNum);
			if (tool != null)
			{
				return tool.Id;
			}
			return 0;
		}
		
		public GmTool GetTool(int toolId)
		{
			return observableGmToolList.FirstOrDefault(t => t.Id == toolId);
		}

        /// <summary>
        /// Picks the lowest Id not used by any listed tool.
        /// </summary>
        public int GetFreeId()
        {
            return GetLowestFreeId(observableGmToolList.Select(x => x.Id));
        }

        public bool Save()
        {
            string fileName = Path.Combine(dataFolderName, Constants.gmToolListFileName);

            return Save(fileName);
        }

        /// <summary>
        /// Any failure while opening or writing the file is logged and reported as false, and the
        /// list in memory is left untouched.
        /// </summary>
        public bool Save(string fileName)
        {
            XmlSerializer x = new XmlSerializer(typeof(ObservableCollection<GmTool>));
            try
            {
                TextWriter tw = new StreamWriter(fileName);
                x.Serialize(tw, observableGmToolList);
                tw.Close();
                MyDbg.WriteLine(string.Format("saved {0} gmTools", observableGmToolList.Count()));
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine("Save gmTools: unable to create stream writer '" + fileName + "'");
            }
            return false;
        }


        public bool Load()
        {
            string fileName = Path.Combine(dataFolderName, Constants.gmToolListFileName);

            return Load(fileName);
        }

        public bool Load(string fileName)
        {
			var x = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<GmTool>));

			try
			{
				using (TextReader tr = new StreamReader(fileName))
				{
					// Replaces the collection instance rather than filling the existing one.
					observableGmToolList = (ObservableCollection<GmTool>)x.Deserialize(tr);
				}
                MyDbg.WriteLine(string.Format("loaded {0} gmTools", observableGmToolList.Count()));
                PostLoad();
                return true;
            }
			catch (Exception e)
			{
				MyDbg.WriteLine(string.Format("Load gmTools failed: Stream: '{0}'  Exception: {1}", fileName, e));
				// On any failure the loaded tools are dropped and an empty list takes their place.
				observableGmToolList = new ObservableCollection<GmTool>();
			}
			return false;
		}

        void PostLoad()
        {
            // Maps each stored type through GetFixedType; the freshly deserialised tools have no
            // handlers attached yet, so these assignments do not mark them as Changed.
            observableGmToolList.ForEach(t => { t.Type = ControllerCore766.Wrench.GetFixedType(t.Type); } );
        }

		public GmTool SelectToolDialog(int toolId)
		{
            MsgBox msgBox = new MsgBox(GetLoc("Execution_Diagram_SelectTool"), null, MessageBoxButton.OKCancel, MessageBoxImage.None);

            // The dialog lists the global repository's tools, and the tool with toolId, if any, is
            // preselected and scrolled into view just before display.
            GmTool tool = Global.gmToolRepository.observableGmToolList.FirstOrDefault(t => t.Id == toolId);

			UserControl_ToolGrid uc = new UserControl_ToolGrid();

            uc.dataGrid.ItemsSource = Global.gmToolRepository.observableGmToolList;
            // The grid's Tag first holds the message box, so the double-click handler can close
            // it.
            uc.dataGrid.Tag = msgBox;
			uc.dataGrid.SelectedItem = tool;

			uc.dataGrid.MouseDoubleClick += DataGridTool_MouseDoubleClick;
			msgBox.JustBeforeShow += delegate(object sender, EventArgs e)
			{
				if (tool != null)
				{
					uc.dataGrid.ScrollIntoView(tool);
				}
            };

            msgBox.AddUserControl(uc);
            if (msgBox.Show() != MessageBoxResult.OK)
            {
                return null;
            }
            // After a double-click, Tag holds the clicked item; with no selection and no
            // double-click, Tag still holds the message box, so the cast yields null.
            tool = (uc.dataGrid.SelectedItem ?? uc.dataGrid.Tag) as GmTool;
            return tool;
        }

        /// <summary>
        /// A double-click accepts the current row: it swaps the grid's Tag from the message box to
        /// that row, then closes the box with OK.
        /// </summary>
        private void DataGridTool_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            MsgBox msgBox = dg.Tag as MsgBox;
            dg.Tag = dg.CurrentItem;
            msgBox.Close(MessageBoxResult.OK);
        }
    }
}
