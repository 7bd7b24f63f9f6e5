/*
 * Keeps an in-memory list of Tool objects and mirrors it to an XML file through ControllerCore's
 * loadSave helper. AddTool and DeleteTool change the list, call the port delegates for each tool
 * added or removed, and then call SaveList. LoadList rebuilds the list from the file by clearing
 * it and re-adding every tool while saving is disabled. A static mutex keeps loads and saves from
 * overlapping, and an optional watcher calls LoadList again when the file changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MyDebug;
using System.IO;
using System.Threading;

namespace ControllerCore766
{
	public class ToolRepository
	{
		private ControllerCore controllerCore;
		private string dataPath;

		/// <summary>
		/// Static, so one lock serves every ToolRepository instance; it is held for the whole file
		/// read or write.
		/// </summary>
		private static readonly System.Threading.Mutex loadSaveMutex = new System.Threading.Mutex();

		private List<Tool> toolList;
		/// <summary>
		/// Port callbacks: the single-port delegates get tool.Port and the pair delegates get PortA
		/// and PortB; a null delegate is skipped through the ?. calls.
		/// </summary>
		public delegate void DelegateVoidInt(int port);
		public delegate void DelegateVoidIntInt(int portA, int portB);
		public DelegateVoidInt addToolPort = null;
		public DelegateVoidInt remToolPort = null;
		public DelegateVoidIntInt addToolPorts = null;
		public DelegateVoidIntInt remToolPorts = null;
		public Notify notifyToolList;

		public ToolRepository( ControllerCore controllerCore, bool activateNotify = false )
		{
			this.controllerCore = controllerCore;
			dataPath = controllerCore.loadSave.GetDataPath();
			toolList = new List<Tool>();
			// A watcher on the tool list file is created only when activateNotify is set;
			// otherwise notifyToolList stays null and the ?. calls in SaveList do nothing.
			if ( activateNotify )
			{
				notifyToolList = new Notify( ControllerCore.controllerCore.loadSave.GetDataPath(), Constants.toolListFileName, OnChanged );
			}
		}

		/// <summary>
		/// Watcher callback: replaces the in-memory list with the file content by running LoadList.
		/// </summary>
		private void OnChanged( object source, FileSystemEventArgs e )
		{
			MyDbg.WriteLine( String.Format( "Notify on File: {0} {1}", e.FullPath, e.ChangeType ) );

			this.LoadList();
		}
		// ######################

		public void ClearList()
		{
			// Removes tools from the front one at a time, so the remove delegates fire once per
			// tool, in list order.
			while ( toolList.Count > 0 )
			{
				Tool tool = toolList[0];
				toolList.RemoveAt( 0 );
				remToolPort?.Invoke( tool.Port );
				remToolPorts?.Invoke( tool.PortA, tool.PortB );
			}
		}

		//  ######################

		public List<Tool> GetEntries()
		{
			// Returns a new list that holds the same Tool objects, so callers can add or remove
			// entries without changing toolList.
			return toolList.ToList();
		}
		// ######################

		public List<Tool> GetEntries( int port )
		{
			return toolList.Where( t => t.Port == port ).ToList();
		}
		// ######################

		public bool SaveList()
		{
			return SaveList( this.toolList );
		}
		// ######################

		public bool SaveList( List<Tool> saveList, bool notify = false )
		{
			// While saving is disabled, for example during LoadList, the call reports success
			// without writing anything.
			if ( controllerCore.loadSave.IsSaveDisabled() )
				return true;
			MyDbg.WriteLine( "ToolRepository.SaveList()" );
			loadSaveMutex.WaitOne();
			// When notify is false, the watcher is stopped before the write and started again
			// after it.
			if ( !notify )
				notifyToolList?.Stop();

			bool stat = false;
			String fileName = controllerCore.loadSave.GetFullName( Constants.toolListFileName );
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer( typeof( System.Collections.Generic.List<Tool> ) );
			try
			{
				// Overwrites the whole file with the serialized list; any exception from here on
				// makes the method return false.
				TextWriter tw = new StreamWriter( fileName );
				serializer.Serialize( tw, saveList );
				tw.Close();
				MyDbg.WriteLine( String.Format("saved {0} tools", saveList.Count));
				stat = true;
			}
			catch ( Exception save_exception )
			{
				MyDbg.WriteLine( "SaveToolList() unable to create stream writer '" + fileName + "'" );
				stat = false;
			}
			if ( !notify )
				notifyToolList?.Start();
			loadSaveMutex.ReleaseMutex();
			return stat;
		}
		// ######################

		public bool LoadList()
		{
			MyDbg.WriteLine( "ToolRepository.LoadList()" );
			loadSaveMutex.WaitOne();
			bool stat = false;
			String fileName = controllerCore.loadSave.GetFullName( Constants.toolListFileName );
			XmlSerializer serializer = new XmlSerializer( typeof( System.Collections.Generic.List<Tool> ) );
			try
			{
				using TextReader file = new StreamReader( fileName );
				List<Tool> list = (List<Tool>)serializer.Deserialize( file );
				file.Close();

				// AddTool calls SaveList for every tool. With saving disabled, those calls return
				// at once instead of rewriting the file that is being loaded.
				controllerCore.loadSave.DisableSave();
				// The current tools are removed through ClearList, so their remove delegates fire
				// before the add delegates fire for the loaded tools.
				ClearList();
				// AddTool refuses an identifier that is already in the list, so a duplicate in the
				// file keeps only its first entry.
				foreach ( var tool in list )
				{
					AddTool( tool );
				}
				controllerCore.loadSave.EnableSave();
				MyDbg.WriteLine( String.Format("loaded {0} tools", toolList.Count));
				stat = true;
				// Only writes per-port tallies to the debug log; the list is not changed.
				CheckTools();
			}
			catch ( Exception load_exception )
			{
				MyDbg.WriteLine( "LoadToolList() unable to create stream reader '" + fileName + "'" );
				stat = false;
			}
			loadSaveMutex.ReleaseMutex();
			return stat;
		}
		// ######################

		private void CheckTools()
		{
			MyDbg.WriteLine( "---------------- CheckTools() ----------------" );
			Dictionary<int, int> dict = new Dictionary<int, int>();

			foreach ( var tool in toolList )
			{
				if ( dict.ContainsKey( tool.Port ) )
				{
					dict[tool.Port]++;
				}
				else
				{
					dict.Add( tool.Port, 1 );
				}
			}
			foreach ( var tool in toolList )
			{
				if ( dict.ContainsKey( tool.Port ) )
				{
					dict[tool.Port]++;
				}
				else
				{
					dict.Add( tool.Port, 1 );
				}
			}
			foreach ( var d in dict )
			{
				MyDbg.WriteLine( String.Format( "  Port: {0}   {1}", d.Key, d.Value ) );
			}
			MyDbg.WriteLine( "------------------------------------------------" );
		}
		// ######################

		public int Count()
		{
			return toolList.Count;
		}
		// ######################

		public bool AddTool( Tool tool, bool overwrite = false )
		{
			MyDbg.WriteLine( String.Format( "adding tool {0} '{1}'   port {2}", tool.identifier, tool.Name, tool.Port ) );

			// Identifiers are unique in the list. A duplicate is refused unless overwrite is set;
			// then the old entry is removed and its remove delegates fire before the new tool is
			// added.
			if ( toolList.Exists( t => t.identifier == tool.identifier ) )
			{
				MyDbg.WriteLine( String.Format( "Tool {0} already exists in list", tool.identifier ) );

				if ( !overwrite )
				{
					MyDbg.WriteLine( "not adding new Tool" );
					return false;
				}
				else
				{
					MyDbg.WriteLine( "removing old Tool" );

					Tool foundTool = toolList.Find( t => t.identifier == tool.identifier );
					toolList.Remove( foundTool );
					remToolPort?.Invoke( foundTool.Port );
					remToolPorts?.Invoke( foundTool.PortA, foundTool.PortB );
				}
			}

			toolList.Add( tool );
			addToolPort?.Invoke( tool.Port );
			addToolPorts?.Invoke( tool.PortA, tool.PortB );

			// The file is rewritten after every single add, except inside LoadList, where saving
			// is disabled.
			SaveList();

			return true;
		}
		// ######################

		public Tool GetTool( int num )
		{
			return GetTool( toolList, num );
		}
		// ######################
		/// <summary>
		/// GetTool by Identifier or SerialNum
		/// </summary>
		/// <param name="num">num -  Identifier or SerialNum(>=100000000)</param>
		/// <returns>tool found or null if not found</returns>
		public Tool GetTool( List<Tool> tList, int num )
		{
			MyDbg.WriteLine( String.Format( "GetTool({0})  toolList.Count: {1}", num, tList.Count ) );
			Tool tool;
			// Numbers below 100000000 are identifiers and larger ones are serial numbers: 42
			// matches identifier 42, and 123456789 matches SerNum 123456789.
			if ( num < 100000000 )
			{ // search by identifier
				tool = tList.Find( t => t.identifier == num );
			}
			else
			{ // search by serial number
				tool = tList.Find( t => t.SerNum == num );
			}
			if ( tool == null )
			{
				MyDbg.WriteLine( String.Format( "GetTool(): Tool {0} not found in list", num ) );
				return null;
			}
			MyDbg.WriteLine( "found" );
			return tool;
		}
		// ######################

		public bool DeleteTool( int num )
		{
			// Deletion looks up identifiers only, while GetTool also accepts serial numbers.
			Tool tool = toolList.Find( t => t.identifier == num );
			if ( tool == null )
			{
				MyDbg.WriteLine( String.Format( "DeleteTool(): Tool {0} not found in list", num ) );
				return false;
			}
			// The delegates and the save run only when the removal succeeded.
			bool rval = toolList.Remove( tool );
			if ( rval )
			{
				remToolPort?.Invoke( tool.Port );
				remToolPorts?.Invoke( tool.PortA, tool.PortB );
				SaveList();
			}
			return rval;
		}
	}
}
