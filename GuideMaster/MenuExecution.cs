/*
 * Registers the execution menu's controls with the barcode system and supplies the callbacks it
 * needs. Each selectable control gets a pair of functions. One turns the current selection into an
 * argument string and returns "?" when nothing is selected. The other selects the matching entry
 * from a scanned argument and reports success. Buttons are registered without callbacks, and CLRV
 * maps to a function that blanks the parameter fields.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using BelriRia;
using SolteLor;
using MyDebug;
using TalriZo;

namespace GuideMaster
{
    public partial class MenuExecution
    {
		/// <summary>
		/// Each code is paired with a localized label. The data grids and the tool combo get
		/// argument and select callbacks; the start, stop, skip and offline buttons are registered
		/// as elements only.
		/// </summary>
		public void AddBarcodeCommands()
		{
			Global.barcode.AddElement((FrameworkElement)DataGridExecutionPsets, "ST", Global.GetLoc("Main_Barcode_ST"), new Barcode.DelegateFunctionGetArg(GetTighteningBarcodeArgument), new Barcode.DelegateFunctionSelect(SelectTighteningFromBarcode));
			Global.barcode.AddElement((FrameworkElement)DataGridExecutionSequences, "SS", Global.GetLoc("Main_Barcode_SS"), new Barcode.DelegateFunctionGetArg(GetSequenceBarcodeArgument), new Barcode.DelegateFunctionSelect(SelectSequenceFromBarcode));
			Global.barcode.AddElement((FrameworkElement)DataGridJobs, "SJ", Global.GetLoc("Main_Barcode_SJ"), new Barcode.DelegateFunctionGetArg(GetJobBarcodeArgument), new Barcode.DelegateFunctionSelect(SelectJobFromBarcode));
			Global.barcode.AddElement((FrameworkElement)controlBox.ExecutionToolsCombo, "TOOL", Global.GetLoc("Transfer_Online_Barcode_TOOL"), new Barcode.DelegateFunctionGetArg(GetToolBarcodeArgument), new Barcode.DelegateFunctionSelect(SelectToolFromBarcode));
			Global.barcode.AddElement((FrameworkElement)controlBox.StartExecution_Button, "EXE", Global.GetLoc("Main_Barcode_EXE"));
			Global.barcode.AddElement((FrameworkElement)controlBox.StopExecution_Button, "ABT", Global.GetLoc("Main_Barcode_ABT"));
			Global.barcode.AddElement((FrameworkElement)controlBox.SkipTightening_Button, "SKT", Global.GetLoc("Main_Barcode_SKT"));
			Global.barcode.AddFunction(new Barcode.DelegateFunction(ClrValueFields), "CLRV", Global.GetLoc("Main_Barcode_CLRV"));

			Global.barcode.AddElement((FrameworkElement)ReloadEntryCount_Button, "RDC", Global.GetLoc("Execution_Barcode_RDC"));
			Global.barcode.AddElement((FrameworkElement)ReadData_Button, "RDD", Global.GetLoc("Execution_Barcode_RDD"));
			Global.barcode.AddElement((FrameworkElement)DeleteData_Button, "DEL", Global.GetLoc("Execution_Barcode_DEL"));
			Global.barcode.AddElement((FrameworkElement)MoveToDatabase_Button, "MDB", Global.GetLoc("Execution_Barcode_MDB"));
			Global.barcode.AddElement((FrameworkElement)ClearList_Button, "CLR", Global.GetLoc("Execution_Barcode_CLR"));
		}

		/// <summary>
		/// Reads the selected tightening of the passed grid; the cast expects the grid to hold
		/// GmTightening items.
		/// </summary>
		private string GetTighteningBarcodeArgument(FrameworkElement element)
		{
			MyDbg.WriteLine("GetTighteningBarcodeArgument");
			var tightening = (GmTightening)((DataGrid)element).SelectedItem;
			if (tightening == null)
			{
				MyDbg.WriteLine("  kein tightening gefunden");
				return "?";
			}
			return tightening.Id.ToString();
		}

		/// <summary>
		/// Switches to tab index 0 and fixes tab visibility before searching. Ids are compared as
		/// text, so "7" matches id 7 but "07" does not. A missing tightening list or an unknown id
		/// returns false and leaves the selection unchanged.
		/// </summary>
		private bool SelectTighteningFromBarcode(FrameworkElement element, string id)
		{
			MyDbg.WriteLine("SelectTighteningFromBarcode");
			var dataGrid = (DataGrid)element;
			Global.menuExecution.ExecutionTabs.SelectedIndex = 0;
			Global.menuExecution.FixTabVisibility();
			var tightening = Global.menuTightenings.GetCurrentTighteningList()?.FirstOrDefault(t => t.Id.ToString() == id);
			if (tightening == null)
			{
				MyDbg.WriteLine("  kein Tightening für Id '" + id + "' gefunden");
				return false;
			}
			dataGrid.SelectedItem = tightening;
			return true;
		}

		private string GetSequenceBarcodeArgument(FrameworkElement element)
		{
			MyDbg.WriteLine("GetSequenceBarcodeArgument");
			var sequence = (Sequence)((DataGrid)element).SelectedItem;
			if (sequence == null)
			{
				MyDbg.WriteLine("  keine sequence gefunden");
				return "?";
			}
			return sequence.Id.ToString();
		}

		/// <summary>
		/// Switches to tab index 1 first. The argument is parsed as an integer, so "07" and "7"
		/// both select sequence 7. An empty repository or a non-numeric argument returns false.
		/// </summary>
		public bool SelectSequenceFromBarcode(FrameworkElement element, string arg)
		{
			MyDbg.WriteLine("SelectSequence " + arg);
			var dataGrid = (DataGrid)element;
			ExecutionTabs.SelectedIndex = 1;
			Global.menuExecution.FixTabVisibility();
			if (Global.sequenceRepository == null || Global.sequenceRepository.observableSequenceList.Count == 0)
			{
				MyDbg.WriteLine(ConsoleColor.Red, "no entry in sequence list");
				return false;
			}
			if (!int.TryParse(arg, out int id))
			{
				MyDbg.WriteLine(ConsoleColor.Red, "illegal argument");
				return false;
			}
			var sequence = Global.sequenceRepository.observableSequenceList.FirstOrDefault(gmt => gmt.Id == id);
			if (sequence == null)
			{
				MyDbg.WriteLine(ConsoleColor.Red, $"sequence {id} not found");
				return false;
			}

			dataGrid.SelectedItem = sequence;

			return true;
		}

		private string GetJobBarcodeArgument(FrameworkElement element)
		{
			MyDbg.WriteLine("GetSequenceBarcodeArgument");
			var job = (GmJob)((DataGrid)element).SelectedItem;
			if (job == null)
			{
				MyDbg.WriteLine("  kein job gefunden");
				return "?";
			}
			return job.Id.ToString();
		}

		/// <summary>
		/// Jobs can only be selected with a tool controller connection. That check comes before the
		/// switch to tab index 2, so a refused scan leaves the current tab in place. Like
		/// sequences, the id is parsed as an integer.
		/// </summary>
		public bool SelectJobFromBarcode(FrameworkElement element, string arg)
		{
			MyDbg.WriteLine("SelectJob " + arg);
			var dataGrid = (DataGrid)element;
			if (!Global.IsToolController(Global.currentConnectionType))
			{
				MyDbg.WriteLine(ConsoleColor.Red, "connection type != Controller766");
				return false;
			}
			ExecutionTabs.SelectedIndex = 2;
			Global.menuExecution.FixTabVisibility();
			if (Global.gmJobRepository == null || Global.gmJobRepository.observableGmJobList.Count == 0)
			{
				MyDbg.WriteLine(ConsoleColor.Red, "no entry in job list");
				return false;
			}
			if (!int.TryParse(arg, out int id))
			{
				MyDbg.WriteLine(ConsoleColor.Red, "illegal argument");
				return false;
			}
			var job = Global.gmJobRepository.observableGmJobList.FirstOrDefault(gmt => gmt.Id == id);
			if (job == null)
			{
				MyDbg.WriteLine(ConsoleColor.Red, $"job {id} not found");
				return false;
			}

			dataGrid.SelectedItem = job;

			return true;
		}

		/// <summary>
		/// Tools are identified by serial number, which SelectToolFromBarcode compares as text.
		/// </summary>
		private string GetToolBarcodeArgument(FrameworkElement element)
		{
			MyDbg.WriteLine("GetToolBarcodeArgument");
			var gmTool = (GmTool)((ComboBox)element).SelectedItem;
			if (gmTool == null)
			{
				MyDbg.WriteLine("  kein tool gefunden");
				return "?";
			}
			return gmTool.SerNum.ToString();
		}

		/// <summary>
		/// Looks up the serial number in the current tool repository and selects that tool in the
		/// combo. A missing repository or an unknown number returns false.
		/// </summary>
		private bool SelectToolFromBarcode(FrameworkElement element, string serNum)
		{
			MyDbg.WriteLine("SelectToolFromBarcode");
			var comboBox = (ComboBox)element;
			var gmTool = Global.menuTools.GetCurrentToolRepository()?.observableGmToolList.FirstOrDefault(t => t.SerNum.ToString() == serNum);
			if (gmTool == null)
			{
				MyDbg.WriteLine("  kein Eintrag für Seriennummer '" + serNum + "' gefunden");
				return false;
			}
			comboBox.SelectedItem = gmTool;
			return true;
		}

		/// <summary>
		/// Only the text boxes are cleared, not the Content values that
		/// DataGridOffline_SelectedCellsChanged sets along with them. Always reports success.
		/// </summary>
		private bool ClrValueFields()
		{
			MyDbg.WriteLine("ClrValueFields");
			foreach (var param in Global.executionParamRepository.observableParamList)
			{
				param.TxtBox.Text = "";
			}
			return true;
		}
	}
}
