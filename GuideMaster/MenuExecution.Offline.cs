/*
 * Reads the tightening results a tool stored while working offline, shows them in
 * OfflineResults_DataGrid and moves them into the database. LoadAndShowEntryCount gets the entry
 * count from the selected tool and also enables or disables the read and delete buttons.
 * ReadData_Button_Click then requests each entry by index, parses the 15-field reply with
 * ParseResult, cleans it with FixResult and flags entries whose creation time is already in the
 * database. resultList is the shared list behind the grid; moving, clearing and deleting all edit
 * it and reset the progress bar. The parameter text fields and the grid selection update each
 * other in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GuideMaster.Connections;
using GuideMaster.Menus.Execution;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;

namespace GuideMaster
{
	public partial class MenuExecution
	{
		/// <summary>
		/// Working list shown in the grid. It stays null until the first read, and ClearList and
		/// MoveToDatabase_Click check for that.
		/// </summary>
		private ObservableCollection<GmResult> resultList;

		/// <summary>
		/// Called once from UpdateTransferValues. The device events keep the entry count current,
		/// and the read and delete buttons stay disabled until a count has been loaded.
		/// </summary>
		private void UpdateTransferValuesOffline()
		{
			ProgressBar.Foreground = Global.programVariants.MajorBrush;

			Global.DeviceConnect += DeviceHasBeenConnected;
			Global.DeviceDisconnect += DeviceHasBeenDisconnected;

			OfflineResults_DataGrid.AddOrderInfo("OfflineColumnOrder");
			OfflineResults_DataGrid.AddVisibilityInfo("OfflineColumnVisibility");
			OfflineResults_DataGrid.AddSortInfo("SortInfoExecutionOffline");

			// definiert wie der Button (in active Connect/Disconnect) am Anfang angezeigt wird
			ReadData_Button.IsEnabled = false;
			DeleteData_Button.IsEnabled = false;

			Global.executionParamRepository.TextChanged += ParamTextChanged;
		}

		/// <summary>
		/// sender is the ExecutionParam whose text changed. Its content is copied into every
		/// selected result, so one edit can set a parameter on many rows at once.
		/// </summary>
		private void ParamTextChanged(object sender, EventArgs e)
		{
			ExecutionParam executionParam = (ExecutionParam)sender;
			foreach (GmResult result in OfflineResults_DataGrid.SelectedItems)
			{
				result.SetParam(executionParam.Id, executionParam.Content);
			}
		}

		private void DeviceHasBeenConnected(object sender, EventArgs e)
		{
			LoadAndShowEntryCount();
		}

		private void DeviceHasBeenDisconnected(object sender, EventArgs e)
		{
			Count_TextBlock.Text = "";
			ReadData_Button.IsEnabled = false;
			DeleteData_Button.IsEnabled = false;
			UpdateProgress(0.0);
		}

		/// <summary>
		/// Turns a count into a percentage: entry 3 of 12 gives 25.0, shown as "25%". Callers pass
		/// a total above zero.
		/// </summary>
		private void UpdateProgress(int current, int total)
		{
			UpdateProgress(((double)current / total) * 100.0);
		}

		/// <summary>
		/// Both controls are updated through their dispatchers at Background priority. The percent
		/// text is truncated, so 99.9 shows as "99%".
		/// </summary>
		private void UpdateProgress(double percent)
		{
			ProgressBar.Dispatcher.Invoke(() => ProgressBar.Value = percent, DispatcherPriority.Background);
			ProgressPercent.Dispatcher.Invoke(() => ProgressPercent.Text = $"{(int)percent}%", DispatcherPriority.Background);
		}

		private void ReloadEntryCount_Click(object sender, RoutedEventArgs e)
		{
			Global.ShowBusyPointer();
			ToolChanged();
			Global.ShowNormalPointer();
		}

		/// <summary>
		/// Empties the list before asking for the count, so rows read from a previous tool never
		/// stay next to the new tool's count.
		/// </summary>
		private void ToolChanged()
		{
			ClearList();
			LoadAndShowEntryCount();
		}

		/// <summary>
		/// Asks for confirmation, then sends "DJD" to the selected tool; a null reply marks failure
		/// in the success indicator. The count is reloaded afterwards so the count text and buttons
		/// match the tool's new state.
		/// </summary>
		private void DeleteData_Button_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;

			if (MsgBox.Show(Global.GetLoc("Execution_Offline_Req_RemoveAll"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;

			GmTool tool = GetSelectedTool();
			if (tool == null)
			{
				Global.menuMain.UpdateSuccessIndicator(false);
				return;
			}

			string result = tool.SendGet("DJD");
			Global.menuMain.UpdateSuccessIndicator(result != null);
			LoadAndShowEntryCount(tool);
		}

		/// <summary>
		/// Returns -1 when there is no tool, when the Execution menu or the offline tab is not
		/// active, or when the tool does not answer. Only the no-tool and no-answer cases also
		/// clear the count and disable the buttons. Otherwise the reply is parsed as the entry
		/// count, and a count of 0 still enables both buttons.
		/// </summary>
		private int LoadAndShowEntryCount(GmTool tool = null)
		{
			if (tool == null) tool = GetSelectedTool();

			if (tool == null)
			{
				Count_TextBlock.Text = "";
				ReadData_Button.IsEnabled = false;
				DeleteData_Button.IsEnabled = false;
				return -1;
			}

			if (Global.buttonMenu.SelectedMenu != MenuNumbers.Execution)
			{
				return -1; // sonst wird beim device connect beim schließen ein toast geworfen
			}

			if (GetCurrentTabType() != ExecutionTabTypes.Offline) return -1;

			string result = tool.SendGet("GNJ");
			Global.menuMain.UpdateSuccessIndicator(result != null);
			if (result == null)
			{
				Count_TextBlock.Text = "";
				ReadData_Button.IsEnabled = false;
				DeleteData_Button.IsEnabled = false;
				return -1;
			}

			int count = Parser.ParseInt(result);
			Count_TextBlock.Text = count.ToString();
			ReadData_Button.IsEnabled = true;
			DeleteData_Button.IsEnabled = true;

			return count;
		}

		/// <summary>
		/// Starts from a new empty list so the grid never mixes two reads. It stops before
		/// connecting when the tool holds no entries or cannot be asked.
		/// </summary>
		private void ReadData_Button_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;
			if (Global.executionParamRepository.RequiredEntryMissing()) return;

			UpdateProgress(0.0);
			resultList = new ObservableCollection<GmResult>();
			SetItemsSource(resultList);

			GmTool tool = GetSelectedTool();
			int entryCount = LoadAndShowEntryCount(tool);
			if (entryCount <= 0) return;
			Global.ShowBusyPointer();

			// Snapshot of the database results, used below to flag entries that are already
			// stored.
			ObservableCollection<GmResult> existingResults = Global.gmResultRepository.GetList();

			// The connection stays open across all requests and is released after the loop.
			ConnectEntry ce = Global.connectManager.Connect(tool);
			for (int i = 1; i <= entryCount; i++)    // indizes für Protokoll beginnen mit 1 statt 0
			{
				// D3 pads the index to at least three digits: entry 7 is requested as "GJD,007"
				// and entry 1000 as "GJD,1000".
				string result = tool.SendGet($"GJD,{i:D3}");

				UpdateProgress(i, entryCount);

				// Unanswered, "Error" and unparsable entries are skipped, but the progress bar has
				// already advanced for them.
				if (result == null || result == "Error") continue;
				MyDbg.WriteLine($"result: '{result}'");
				GmResult gmResult = ParseResult(result);
				if (gmResult == null) continue;
				// The index used for the request replaces the id parsed from the reply.
				gmResult.ResultId = i;
				gmResult.ToolId = Global.gmToolRepository.GetToolId(tool.SerNum);
				gmResult.ToolSerNum = tool.SerNum;
				gmResult.ToolType = tool.Type;
				// Id der Parameter bestimmen
				foreach (ExecutionParam param in Global.executionParamRepository.observableParamList)
				{
					// Each result stores the current text of every parameter field, keyed by
					// parameter id.
					gmResult.ParamStrings[param.Id] = param.TxtBox.Text;
				}

				// A result counts as a duplicate when any database entry has exactly the same
				// creation time. Duplicates stay in the list, but MoveToDatabase_Click skips them.
				var double_result = existingResults.FirstOrDefault(r => r.CreationTime == gmResult.CreationTime) != null;

				if (double_result)
					gmResult.IsDouble = true;

				FixResult(gmResult);

				resultList.Add(gmResult);
				// The grid source is reset and scrolled to the new row after each entry, so the
				// list grows visibly during the read.
				OfflineResults_DataGrid.Dispatcher.Invoke(() => SetItemsSource(resultList), DispatcherPriority.Background);
				OfflineResults_DataGrid.Dispatcher.Invoke(() => OfflineResults_DataGrid.ScrollIntoView(gmResult), DispatcherPriority.Background);
			}
			Global.connectManager.Disconnect(ce);

			// nach zeit sortieren
			resultList = new ObservableCollection<GmResult>(resultList.OrderBy(r => r.CreationTime));
			// The list is rebuilt in creation-time order instead of request order, and the view
			// ends on the newest entry.
			SetItemsSource(resultList);

			if (resultList.Count > 0)
				OfflineResults_DataGrid.ScrollIntoView(resultList[resultList.Count - 1]);

			Global.executionParamRepository.ClearFieldsIfSelected();

			Global.ShowNormalPointer();
		}

		/// <summary>
		/// Zeros the values that do not belong to the tightening type. JNT results lose all angle
		/// values and the snug torque; JNA results lose all torque values and the snug torque. JTA,
		/// JAT and any other type are left as parsed.
		/// </summary>
		private void FixResult(GmResult result)
		{
			switch (result.TighteningType)
			{
				case MeasureType.GmMeasureType.JNT:
					result.AngleMin = 0;
					result.AngleMax = 0;
					result.AngleTarget = 0;
					result.FinalAngle = 0;
					result.TorqueSnug = 0;
					break;
				case MeasureType.GmMeasureType.JNA:
					result.TorqueMin = 0;
					result.TorqueMax = 0;
					result.TorqueTarget = 0;
					result.FinalTorque = 0;
					result.TorqueSnug = 0;
					break;
				case MeasureType.GmMeasureType.JTA:
				case MeasureType.GmMeasureType.JAT:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Expects exactly 15 comma-separated fields and returns null otherwise. Torque fields are
		/// divided by 1000 and angle fields by 10. The max and min limits are stored as the target
		/// plus their offsets: a target field of 25000 with a max offset of 2500 gives a target of
		/// 25.0 and a maximum of 27.5.
		/// </summary>
		private GmResult ParseResult(string resultString)
		{
			var parts = resultString.Split(',');
			if (parts.Length != 15) return null;
			var result = new GmResult
			{
				ResultId = Parser.ParseInt(parts[0]),
				FinalTorque = Parser.ParseDouble(parts[1]) / 1000.0,
				TorqueTarget = Parser.ParseDouble(parts[2]) / 1000.0,
			};
			result.TorqueMax = result.TorqueTarget + Parser.ParseDouble(parts[3]) / 1000.0;
			result.TorqueMin = result.TorqueTarget + Parser.ParseDouble(parts[4]) / 1000.0;
			result.FinalAngle = Parser.ParseDouble(parts[5]) / 10.0;
			result.AngleTarget = Parser.ParseDouble(parts[6]) / 10.0;
			result.AngleMax = result.AngleTarget + Parser.ParseDouble(parts[7]) / 10.0;
			result.AngleMin = result.AngleTarget + Parser.ParseDouble(parts[8]) / 10.0;
			result.TorqueSnug = Parser.ParseDouble(parts[9]) / 1000.0;
			result.CreationTime = Parser.ParseUnixTimeStamp(parts[10]);
			result.Status = GmResult.ParseOkNok(parts[11]);
			result.TighteningType = MeasureType.Parse(parts[12]);
			result.TighteningMode = MeasureMode.Parse(parts[13]);
			result.TighteningUnit = MeasureUnit.GetUnit(parts[14]);
			// Every parsed result starts valid and not a duplicate; ReadData_Button_Click sets
			// IsDouble afterwards.
			result.IsValid = true;
			result.IsDouble = false;
			return result;
		}

		private void OfflineResults_DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			OfflineResults_DataGrid.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.All);
		}

		/// <summary>
		/// Duplicates are never sent. Every other result is marked as moved even when AddToDatabase
		/// fails, and a failure also switches off the keyboard save option and the KeyboardSend
		/// setting.
		/// </summary>
		private void MoveToDatabase_Click(object sender, RoutedEventArgs e)
		{
			if (resultList == null) return;
			Global.ShowBusyPointer();
			foreach (var result in resultList)
			{
				if (!result.IsDouble)
				{
					bool ok = Global.menuDatabase.AddToDatabase(result);
					result.HasBeenMoved = true;
					if (!ok)
					{
						Global.menuSettings.ExportSettings.KeyboardSave.IsChecked = false;
						Global.settings.KeyboardSend = false;
					}
				}
			}
			// Moved rows leave the list, so only duplicates remain afterwards.
			RemoveMovedEntriesFromList();
			// Datagrid	neu anzeigen um die Auswahl aufzuheben
			OfflineResults_DataGrid.SelectedIndex = -1;
			Thread.Sleep(250);
			Global.executionParamRepository.ClearFieldsIfSelected();
			Global.ShowNormalPointer();
		}

		private void ClearList_Click(object sender, RoutedEventArgs e)
		{
			ClearList();
		}

		private void RemoveMovedEntriesFromList()
		{
			// element in resultList are removed, thus "Enumerable.ToList" is needed
			// see also https://stackoverflow.com/questions/604831/collection-was-modified-enumeration-operation-may-not-execute
			foreach (var result in resultList.ToList())
			{
				if (result.HasBeenMoved)
					resultList.Remove(result);
			}
			SetItemsSource(resultList);
			UpdateProgress(0.0);
		}

		/// <summary>
		/// Keeps the same list object so the grid stays bound to it. The progress bar is reset even
		/// when nothing has been read yet.
		/// </summary>
		private void ClearList()
		{
			if (resultList != null)
			{
				resultList.Clear();
				SetItemsSource(resultList);
			}
			UpdateProgress(0.0);
		}

		private void SetItemsSource(ObservableCollection<GmResult> list)
		{
			OfflineResults_DataGrid.SetItemsSource(list);
		}

		/// <summary>
		/// With exactly one row selected, the parameter fields show that result's stored texts, and
		/// both the text box and Content are written. Any other selection, including none, blanks
		/// every field.
		/// </summary>
		private void DataGridOffline_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			MyDbg.WriteLine("##################### DataGridOffline_SelectedCellsChanged() called");
			var dataGrid = (DataGrid)sender;
			if (dataGrid.SelectedItems.Count == 1)
			{
				var result = (GmResult)dataGrid.SelectedItem;
				foreach (ExecutionParam param in Global.executionParamRepository.observableParamList)
				{
					param.TxtBox.Text = param.Content = result.ParamStrings[param.Id];
				}
			}
			else
			{
				foreach (ExecutionParam param in Global.executionParamRepository.observableParamList)
				{
					param.TxtBox.Text = param.Content = "";
				}
			}
		}

		/// <summary>
		/// Builds the context menu before opening it at the clicked element.
		/// </summary>
		private void ColumnControl_Click(object sender, RoutedEventArgs e)
		{
			OfflineResults_DataGrid.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.All);
			OfflineResults_DataGrid.ContextMenu.Open(sender as FrameworkElement);
		}

		/// <summary>
		/// Warns and stops when nothing is selected. The selection is copied into a list first
		/// because removing items from resultList also changes SelectedItems.
		/// </summary>
		private void DeleteSelectedEntries_Click(object sender, RoutedEventArgs e)
		{
			if (OfflineResults_DataGrid.SelectedItems.Count == 0)
			{
				_ = MsgBox.Show(Global.GetLoc("Database_Req_NoEntry_Text"), Global.GetLoc("Database_Req_NoEntry_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			OfflineResults_DataGrid.SelectedItems.Cast<GmResult>().ToList().ForEach(result =>
			{
				resultList.Remove(result);
			});
			OfflineResults_DataGrid.SelectedIndex = -1;
		}

	}
}
