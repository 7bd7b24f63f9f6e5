/*
 * Handles the run controls of the execution menu: starting and stopping an Execution for
 * currentExecutionSequence, saving its protocol and reacting to the tool combo.
 * StartExecution_Click runs a chain of guard checks, then stamps the sequence with a time-based id
 * and creates the Execution. StopExecution_Click drops the Execution again, and both hand the
 * button states to ExecutionRunning. The tool combo handler writes the chosen tool into every
 * element of the current sequence, but only when the elements already share one tool id. The
 * execution field is shared with the other parts of this class, which read its current element and
 * status window.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using MsgBoxDialog;
using System.Windows.Controls;
using System.Windows.Input;
using MyDebug;
using GuideMaster.Menus.Execution;
using SolteLor;

namespace GuideMaster
{
	/// <summary>
	/// Each tab item's Tag holds one of these values, and GetCurrentTabType casts the Tag back to
	/// tell which tab is active.
	/// </summary>
	public enum ExecutionTabTypes
	{
		Undefined,
		Tightening,
		Sequence,
		Job,
		Offline,
		Curve
	}

	public partial class MenuExecution
	{
		/// <summary>
		/// Needs a pro license and an execution. CreateProtocol is called before GetProtocol reads
		/// the text. Nothing is written when the save dialog is cancelled or the protocol is empty,
		/// and an exception from the write is caught without any message to the user.
		/// </summary>
		public void SaveResultsClicked()
		{
			if (!Global.CheckPro()) return;

			if (execution == null)
			{
				return;
			}
			execution.CreateProtocol();
			string protocol = execution.GetProtocol();

			string fileName = FileDialog.GetFileNameFromDialogSave("Save Execution-Protocol", FileDialog.StdSuffix.Text, "Execution-Protocol");
			if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(protocol))
			{
				try
				{
					File.WriteAllText(fileName, protocol);
				}
				catch (Exception e) { _ = e; }
			}
		}
		/// <summary>
		/// The button starts disabled and is turned on at the first element whose NewStatus reports
		/// Available, so one such element is enough to allow saving. With no execution or no
		/// element list the button stays off.
		/// </summary>
		public void EnableDisableSaveResultsButton()
		{
			MyDbg.WriteLine("EnableDisableSaveResultsButton()");
			Global.menuSettings.SaveResultsButton.IsEnabled = false;
			if (execution != null && execution.elementList != null)
			{
				foreach (SequenceElement element in execution.elementList)
				{
					if (element.NewStatus.Available == true)
					{
						Global.menuSettings.SaveResultsButton.IsEnabled = true;
						return;
					}
				}
			}
		}

		internal void StartExecution_Click(object sender, RoutedEventArgs e)
		{
			// Cleared on every start so that a skip requested earlier does not apply to the new
			// run.
			SkipTightening = false;

			// eingabefelder prüfen MenuExecutionParams
			if (Global.executionParamRepository.RequiredEntryMissing())
			{
				return;
			}

			// Tools with their own connection let the run start without the global device. A null
			// sequence also counts as true here, so it passes the device check and reaches the
			// null check below, which shows the no-element message.
			bool allToolsHaveIndividualConnection = AllToolsHaveIndividualConnection(currentExecutionSequence);

			if (!Global.DeviceConnected && !allToolsHaveIndividualConnection)
			{
				_ = MsgBox.Show(Global.GetLoc("Execution_Req_NoDevice_Text"), Global.GetLoc("Execution_Req_NoDevice_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// Even with a device connected, a controller on the Setup port cannot run executions.
			if (Global.IsAnyController(Global.currentConnectionType) && Global.settings.ConnectionPortType == Settings.ConnectionPorts.Setup)
			{
				_ = MsgBox.Show(Global.GetLoc("Execution_Req_ExecNotPossible_Text"), Global.GetLoc("Execution_Req_ExecNotPossible_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (currentExecutionSequence == null)
			{
				MsgBox.ShowError(Global.GetLoc("Execution_Options_NoElementSelected"));
				return;
			}

			// zeit vom 01.01.2020 00:00:00.000 in Sekunden als unique Bezeichner
			DateTime idEpoch = new DateTime(2020, 1, 1);
			// One day after the epoch in local time gives 86400. The cast drops the fraction, so
			// two starts within the same second get the same id.
			var dist = DateTime.Now - idEpoch;
			var secondsSince2020 = dist.TotalSeconds;
			currentExecutionSequence.UniqueExecutionId = (int)secondsSince2020;

			// A new Execution is built for each start. If Start fails, the buttons stay in their
			// idle state and the failed object remains in execution.
			execution = new Execution(currentExecutionSequence);
			if (!execution.Start())
			{
				MyDbg.WriteLine("execution.Start() failed");
				return;
			}
			MyDbg.WriteLine("execution.Start() success");
			ExecutionRunning(true);
		}

		internal void StopExecution_Click(object sender, RoutedEventArgs e)
		{
			// A stop button of a window left open after a manual stop finds no execution.
			if (execution == null || !execution.Stop(true))
				return;
			// Cleared only after Stop succeeds; when Stop returns false the run keeps its object
			// and the buttons stay in the running state.
			execution = null;
			ExecutionRunning(false);
		}

		/// <summary>
		/// Returns false as soon as one element refers to a tool on the global connection. Dialog
		/// and Condition elements are skipped, and an id that GetTool cannot resolve does not count
		/// against the result.
		/// </summary>
		private bool AllToolsHaveIndividualConnection(Sequence sequence)
		{
			if (sequence == null || sequence.ElementList == null)
				return true;

			foreach (SequenceElement el in sequence.ElementList)
			{
				// Dialog und Condition haben nicht unbedingt einen ToolId
				if (!(el is SE_Dialog) && !(el is SE_Condition))
				{
					GmTool tool = Global.GetTool(el.ToolId);
					if (tool != null && tool.ConnectType == ConnectionType.Global)
						return false;
				}
			}
			return true;
		}


		/// <summary>
		/// initActive suppresses this handler during construction. On the Sequence tab without a
		/// pro license any choice is reverted; setting SelectedIndex to -1 re-enters this handler,
		/// which then returns at the null tool.
		/// </summary>
		internal void ExecutionToolsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initActive) return;
			var combo = (ComboBox)sender;

			ExecutionTabTypes tabType = GetCurrentTabType();
			if (tabType == ExecutionTabTypes.Sequence &&
				combo.SelectedIndex != -1 &&
				!Global.ProLicenseIsActive())
			{
				combo.SelectedIndex = -1;
				return;
			}

			var tool = combo.SelectedItem as GmTool;
			if (tool == null) return;

			// Remembered so that UpdateExecutionToolsCombo can restore it on the non-sequence
			// tabs.
			Global.settings.LastExecutionToolId = tool.Id;

			// On the offline tab the entry count is reloaded from the newly chosen tool.
			if (tabType == ExecutionTabTypes.Offline)
			{
				Global.ShowBusyPointer();
				ToolChanged();
				Global.ShowNormalPointer();
			}


			if (currentExecutionSequence == null)
				return;

			// The choice is applied only when all elements share one tool id. With ids 3, 3, 5 the
			// element with 5 is found, the selection is cleared and a warning shows. With ids 3,
			// 3, 3 all three are rewritten to the chosen tool. An empty list changes nothing.
			ObservableCollection<SequenceElement> elements = currentExecutionSequence.ElementList;
			if (elements.Count > 0)
			{
				int toolId = elements[0].ToolId;
				var el = elements.FirstOrDefault(f => f.ToolId != toolId);
				if (el != null)
				{
					combo.SelectedIndex = -1;
					_ = MsgBox.ShowError(Global.GetLoc("Execution_Control_MultipleToolsWarning"));
					return;
				}
			}

			foreach (var element in elements)
				element.ToolId = tool.Id;
		}

		public void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
		{
			Handler.PositiveNumberOnly(sender, e);
		}

		/// <summary>
		/// Returns null when no job row is selected; the cast expects the grid to hold GmJob items
		/// only.
		/// </summary>
		public GmJob GetSelectedJob()
		{
			if (DataGridJobs.SelectedIndex < 0)
				return null;

			return (GmJob)DataGridJobs.SelectedItem;
		}

		/// <summary>
		/// Running disables start and the job grid and enables stop and skip; the idle state
		/// reverses all four.
		/// </summary>
		public void ExecutionRunning(bool running)
		{
			MyDbg.WriteLine($"ExecutionRunning({running})");
			if (running == true)
			{
				controlBox.StartExecutionButtonIsEnabled = false;
				controlBox.StopExecutionButtonIsEnabled = true;
				controlBox.SkipTighteningButtonIsEnabled = true;
				Global.menuExecution.DataGridJobs.IsEnabled = false;
				return;
			}

			controlBox.StartExecutionButtonIsEnabled = true;
			controlBox.StopExecutionButtonIsEnabled = false;
			controlBox.SkipTighteningButtonIsEnabled = false;
			Global.menuExecution.DataGridJobs.IsEnabled = true;
		}
	}
}
