/*
 * Main part of the execution menu. The constructor wires up the menu, the grids, the image
 * assistant and the shared control box. The selection handlers turn a chosen tightening, sequence
 * or job into currentExecutionSequence, the working sequence that the run controls execute. It
 * also runs the live curve tab: StartCurveTask launches MeasuringTask on a background task that
 * polls the tool, shows torque and a status LED, and records a Measure between the start and end
 * torque limits, while a one-second WatchDog shows the reading rate. StopCurveTask ends that loop
 * through two wait handles and is called on menu, tab, device, tool and tightening changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using static ControllerCore766.Wrench;
using CsvHelper;
using GuideMaster.Connections;
using GuideMaster.Diagram;
using GuideMaster.ImageAssistant;
using GuideMaster.Menus.Execution;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;
using TalriZo;
using SaveGui = GuideMaster.Diagram.SaveGui;

namespace GuideMaster
{
	public partial class MenuExecution
	{
		public Execution execution;

		/// <summary>
		/// Auto-reset signals between the UI and MeasuringTask. StopCurveTask sets curveTaskAbort
		/// and waits on curveTaskDone, which the task sets after it disconnects.
		/// </summary>
		private readonly EventWaitHandle curveTaskDone = new EventWaitHandle(false, EventResetMode.AutoReset);
		private readonly EventWaitHandle curveTaskAbort = new EventWaitHandle(false, EventResetMode.AutoReset);
		/// <summary>
		/// Holds the task while a measuring loop is considered running; StartCurveTask launches a
		/// new task only when this is null.
		/// </summary>
		private Task curveTask;
		/// <summary>
		/// MeasuringTask checks this after each parsed reading, so a steady stream of readings
		/// stops at the next one. curveTaskAbort covers the case where no readings arrive.
		/// </summary>
		private bool abortCurveTask;
		/// <summary>
		/// Used both as the stop timeout and as the pause after each finished curve before the
		/// wrench is cleared.
		/// </summary>
		private const int curveAbortMilliSeconds = 1000;
		private WatchDog curveTimer;
		/// <summary>
		/// measureCounter counts the changed readings in MeasuringTask, and TimerAction compares it
		/// with oldMeasureCounter every second.
		/// </summary>
		private int measureCounter;
		private int oldMeasureCounter;
		/// <summary>
		/// True while torque lies between the start and end limits; a Measure collects points only
		/// during that time.
		/// </summary>
		private bool tighteningRunning;
		private DateTime tighteningStartTime;

		private delegate void CurveDelegate();

		/// <summary>
		/// The order must match the brush array in SetStatusLed, which indexes it by value.
		/// </summary>
		private enum CurveStatus
		{
			Off,
			Waiting,
			MeasureBelow,
			MeasureLow,
			MeasureOkay,
			MeasureHigh
		}
		private CurveStatus oldStatus;

		/// <summary>
		/// The order must match the label and tooltip arrays in ComboVariants and the list built in
		/// CreateComboVariants, which are all indexed by the enum value.
		/// </summary>
		public enum DiagramVariant
		{
			TorqueSecond,
			AngleSecond,
			TorqueAngleSecond,
			TorqueAngle,
			AngleTorque
		}

		public Brush StwGreen { get; set; }
		/// <summary>
		/// ShowTorque uses this to refresh the display at most every 200 ms.
		/// </summary>
		private DateTime lastTorqueTime = DateTime.Now;
		/// <summary>
		/// Last stored torque; a reading equal to it is ignored unless useDouble is set.
		/// </summary>
		private double oldTorque;
		private bool useDouble;

		private MsgBox toolBox;
		private MsgBox tighteningBox;

		/// <summary>
		/// True only during the constructor. A readonly field can still be assigned there, so it is
		/// set to false as the last step.
		/// </summary>
		private readonly bool initActive;

		/// <summary>
		/// Snapshots given to the grids so they do not follow later changes to the repository
		/// lists.
		/// </summary>
		private List<GmTightening> copyOfTightenings;
		private List<Sequence> copyOfSequences;
		/// <summary>
		/// Working sequence for the selected tightening, sequence or job; null when nothing is
		/// selected.
		/// </summary>
		public Sequence currentExecutionSequence;
		internal AssistControl assistControl;
		public UserControl_Control controlBox;

		/// <summary>
		/// Set by the skip button and reset at each start. It is static, so it is shared by all
		/// instances.
		/// </summary>
		public static bool SkipTightening { get; set; }

		/// <summary>
		/// Registers itself as Global.menuExecution first, because UpdateTransferValues reaches
		/// this instance through that field. In design mode it stops after InitializeComponent.
		/// SetControlBox runs after the saved tab is restored, so the control box lands in that
		/// tab's grid. The context menu class handler covers every UserControl, including events
		/// already handled.
		/// </summary>
		public MenuExecution()
		{
			Global.menuExecution = this;
			initActive = true;
			DataContext = this;

			controlBox = new UserControl_Control();

			InitializeComponent();

			if (DesignerProperties.GetIsInDesignMode(this)) return;

			UpdateTransferValues();

			ExecutionTabs.EqualizeTabs();

			Global.buttonMenu.MenuChanged += MenuChanged;
			Global.buttonMenu[MenuNumbers.Execution].EnterMenu += MenuEnter;
			Global.buttonMenu[MenuNumbers.Execution].LeaveMenu += MenuLeave;

			Main_Grid.AddColumnRowInfo("ExecutionGridSizes");

			DataGridExecutionElements.AddOrderInfo("ExecutionElementsColumnOrder");
			DataGridExecutionElements.AddVisibilityInfo("ExecutionElementsVisibility");
			DataGridExecutionElements.AddMyContextMenu();

			assistControl = new AssistControl(
				Global.settings.ImageAssistantEnabled,
				Global.settings.ImageAssistantExecutionIsExpanded,
				(sender, ev) => { Global.settings.ImageAssistantExecutionIsExpanded = ev.IsExpanded; }
				);

			assistControl.AssistRefColumns.Add(Column1_AssistRef);
			assistControl.AssistRefColumns.Add(Column2_AssistRef);
			assistControl.AssistGuiColumn = Image_ColumnDefinition;
			assistControl.Init(Main_Grid, Assistant_Grid, Assistant_GridSplitter,
				Global.imageAssistantImageGroup, GetSelectedTightening);
			assistControl.MarkerEditable = false;

			SetControlBox();

			EventManager.RegisterClassHandler(typeof(UserControl), FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(XContextmenu), true);

			// nach allen initializations
			initActive = false;
		}

		/// <summary>
		/// Class handler for every UserControl. It reads the private TargetElement of the event
		/// args and ignores targets without a context menu as well as LookButtons. On the Execution
		/// menu, when this menu is the sender and EnterProtected(false) returns false, the menu
		/// opening is cancelled.
		/// </summary>
		private static void XContextmenu(object sender, ContextMenuEventArgs e)
		{
			var fe = (FrameworkElement)Basics.GetPrivateProperty(e, "TargetElement");
			if (fe == null) return;
			ContextMenu cm = fe.ContextMenu;
			if (cm == null) return;
			if (fe is LookButton) return;
			if (Global.buttonMenu.SelectedMenu == MenuNumbers.Execution && sender == Global.menuExecution && !Global.passwordClass.EnterProtected(false))
				e.Handled = true;
		}

		private void MenuExecution_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}
		/// <summary>
		/// Cancels the LookButton click when EnterProtected(false) returns false.
		/// </summary>
		internal void LookButton_PreviewClick(object sender, RoutedEventArgs e)
		{
			if (!Global.passwordClass.EnterProtected(false))
				e.Handled = true;
		}
		/// <summary>
		/// One controlBox instance is shared by the online tabs and the offline tab. Both hosts are
		/// cleared first because a WPF element can have only one parent. For any other tab it stays
		/// detached.
		/// </summary>
		private void SetControlBox()
		{
			ExecutionTabTypes tabType = GetSelectedTab();
			OnlineControl_Grid.Children.Clear();
			OfflineControl_Grid.Children.Clear();
			switch (tabType)
			{
				case ExecutionTabTypes.Tightening:
				case ExecutionTabTypes.Sequence:
				case ExecutionTabTypes.Job:
					controlBox.IsOnlineGui = true;
					OnlineControl_Grid.Children.Add(controlBox);
					break;
				case ExecutionTabTypes.Offline:
					controlBox.IsOnlineGui = false;
					OfflineControl_Grid.Children.Add(controlBox);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Prefers the element of the running execution; without one, a sequence with exactly one
		/// element supplies it. Only tightening and dialog elements give a tightening, and anything
		/// else returns null.
		/// </summary>
		internal GmTightening GetSelectedTightening()
		{
			SequenceElement selectedOption = execution?.CurrentElement;
			if (selectedOption == null &&
				currentExecutionSequence != null && currentExecutionSequence.ElementList.Count == 1)
			{
				selectedOption = currentExecutionSequence.ElementList[0];
			}
			if (selectedOption is SE_Tightening || selectedOption is SE_Dialog)
			{
				return selectedOption.Tightening;
			}
			return null;
		}
		/// <summary>
		/// The curve task stops on every menu change. Selections and the element grid are cleared
		/// except when switching between Execution and Settings, so a visit to Settings keeps them.
		/// </summary>
		public void MenuChanged(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
		{
			MyDbg.WriteLine($"MenuExecution.MenuChanged from {mci.From} to {mci.To}");

			StopCurveTask();
			// Settings nicht überbrücken
			if (mci.From == MenuNumbers.Execution && mci.To == MenuNumbers.Settings ||
				mci.From == MenuNumbers.Settings && mci.To == MenuNumbers.Execution)
				return;

			DataGridExecutionPsets.SelectedIndex = -1;
			DataGridExecutionSequences.SelectedIndex = -1;
			DataGridJobs.SelectedIndex = -1;
			SetDataGridExecutionElementsItemsSource(null);
		}

		/// <summary>
		/// Each time the menu is entered, the tool combo, the tightening list and the sequence list
		/// are refreshed, and this menu's assistant becomes the current one.
		/// </summary>
		private void MenuEnter(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
		{
			if (Global.settings.BarcodeActive)
				Global.executionParamRepository.FocusFirstEmptyTextBox();

			UpdateProColor();
			UpdateExecutionToolsCombo();

			UpdatePsetList();

			Global.currentAssistControl = assistControl;

			// Workaround: die 'original' Liste wird sich im RAM ändern, daher eine Kopie anlegen, diese wird nie geändert
			copyOfSequences = new List<Sequence>(Global.sequenceRepository.observableSequenceList);
			SetSequenceGridSource(copyOfSequences);
		}



		/// <summary>
		/// Closes the execution's big status window, if there is one, and releases the assistant.
		/// </summary>
		private void MenuLeave(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
		{
			if (execution != null && execution.bigStatus != null)
			{
				execution.bigStatus.Close();
			}

			Global.currentAssistControl = null;
		}

		/// <summary>
		/// A null tightening list gives the grid a null source.
		/// </summary>
		public void UpdatePsetList()
		{
			ObservableCollection<GmTightening> list = Global.menuTightenings.GetCurrentTighteningList();
			copyOfTightenings = list == null ? null : new List<GmTightening>(list);
			SetTighteningGridSource(copyOfTightenings);
		}

		/// <summary>
		/// Called once from the constructor. UpdateTransferValuesCurve creates Global.graphicsBase,
		/// which its own combo setup relies on. UpdateExecutionToolsCombo comes last so the
		/// restored tab decides the tool selection.
		/// </summary>
		public void UpdateTransferValues()
		{
			controlBox.ExecutionToolsCombo.Items.Clear();
			controlBox.ExecutionToolsCombo.DisplayMemberPath = "FullName";
			controlBox.ExecutionToolsCombo.SelectedValuePath = "Id";

			SetDataGridExecutionElementsItemsSource(null);

			// alte einstellung holen
			Global.menuExecution.ExecutionTabs.SelectedIndex = Global.settings.ExecutionTab;

			DataGridExecutionPsets.AddSortInfo("SortInfoExecutionTightenings");
			DataGridExecutionSequences.AddSortInfo("SortInfoExecutionSequences");
			DataGridJobs.AddSortInfo("SortInfoExecutionJobs");

			DataGridExecutionPsets.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.ColumnControl);
			DataGridExecutionSequences.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.ColumnControl);
			DataGridJobs.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.ColumnControl);

			UpdateTabs();
			UpdateTransferValuesOffline();
			UpdateTransferValuesCurve();
			UpdateExecutionToolsCombo();
		}

		/// <summary>
		/// A null list is replaced by an empty collection, so the element grid always has a source.
		/// </summary>
		public void SetDataGridExecutionElementsItemsSource(ObservableCollection<SequenceElement> list)
		{
			DataGridExecutionElements.ItemsSource = list ?? new ObservableCollection<SequenceElement>();
		}

		/// <summary>
		/// WPF only allows Items to be cleared while no ItemsSource is bound. Without a controller,
		/// a non-empty list restores the last tool; otherwise the selection is cleared.
		/// </summary>
		public void SetToolComboSource(ObservableCollection<GmTool> tools)
		{
			if (controlBox.ExecutionToolsCombo.ItemsSource == null)
				controlBox.ExecutionToolsCombo.Items.Clear();
			controlBox.ExecutionToolsCombo.ItemsSource = tools;

			if (!Global.IsAnyControllerSelected() && tools != null && tools.Count > 0)
				UpdateExecutionToolsCombo();
			else
				controlBox.ExecutionToolsCombo.SelectedIndex = -1;
		}

		public void SetTighteningGridSource(IEnumerable<GmTightening> tightenings)
		{
			DataGridExecutionPsets.SetItemsSource(tightenings, DataGridExecutionPsets_SelectedCellsChanged);
		}

		private void SetSequenceGridSource(List<Sequence> sequences)
		{
			DataGridExecutionSequences.SetItemsSource(sequences, DataGridExecutionSequence_SelectedCellsChanged);
		}

		/// <summary>
		/// The selection handler is detached during the refresh so that the refresh cannot rebuild
		/// currentExecutionSequence.
		/// </summary>
		public void RefreshTighteningGrid()
		{
			if (DataGridExecutionPsets.ItemsSource != null)
			{
				DataGridExecutionPsets.SelectedCellsChanged -= DataGridExecutionPsets_SelectedCellsChanged;
				CollectionViewSource.GetDefaultView(DataGridExecutionPsets.ItemsSource).Refresh();
				DataGridExecutionPsets.SelectedCellsChanged += DataGridExecutionPsets_SelectedCellsChanged;
			}
		}

		/// <summary>
		/// Builds a one-element sequence for the selected tightening. For a tightening of type
		/// Tightening, a non-zero ToolRef preselects the tool and the element takes whatever tool
		/// the combo then holds. With no tool selected, the method returns before the element grid
		/// or the assistant is updated. Other types use ToolRef directly. Clearing the row also
		/// clears the combo when a controller is selected.
		/// </summary>
		private void DataGridExecutionPsets_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			if (initActive) return;

			MyDbg.WriteLine("!!!!!!!!!! DataGridExecutionPsets_SelectedCellsChanged");
			Global.menuExecution.EnableDisableSaveResultsButton();
			var dataGrid = (DataGrid)sender;
			// Reset first so that any early return below leaves no sequence.
			currentExecutionSequence = null;

			var tightening = dataGrid.SelectedItem as GmTightening;
			if (tightening != null)
			{
				int toolId;
				if (tightening.tighteningType == GmTightening.GmTighteningType.Tightening)
				{
					MyDbg.WriteLine("  Tightening");
					if (tightening.ToolRef != 0)
						controlBox.ExecutionToolsCombo.SelectedValue = tightening.ToolRef;
					var tool = GetSelectedTool();
					if (tool == null)
						return;
					toolId = tool.Id;
				}
				else
				{
					MyDbg.WriteLine("  not Tightening");
					toolId = tightening.ToolRef;
					controlBox.ExecutionToolsCombo.SelectedValue = toolId;
				}
				MyDbg.WriteLine($"element.ToolId: {toolId}");
				currentExecutionSequence = new Sequence(tightening, tightening.Name, 9999);
				// The new element starts with a blank status and the tool resolved above.
				currentExecutionSequence.ElementList[0].NewStatus = new ExtendedStatus();
				currentExecutionSequence.ElementList[0].ToolId = toolId;

				SetDataGridExecutionElementsItemsSource(currentExecutionSequence.ElementList);
			}
			else
			{
				SetDataGridExecutionElementsItemsSource(null);
				if (Global.IsAnyControllerSelected())
					controlBox.ExecutionToolsCombo.SelectedIndex = -1;
			}
			// Element selection, status text and image markers are reset for the new choice.
			DataGridExecutionElements.SelectedIndex = -1;
			Execution.UpdateExecutionStatus("");
			assistControl.CurrentAssistEntry?.SetVisualModeForAll(Marker.MarkerMode.Neutral);
			assistControl.CurrentAssistEntry?.HideInfo();
			assistControl.AssistantUserControl.TighteningSelectionChangedForImageAssistant(GetSelectedTightening(), false);
		}

		/// <summary>
		/// Never returns null; without a sequence a new empty collection is returned.
		/// </summary>
		public ObservableCollection<SequenceElement> GetSequenceElementList()
		{
			if (currentExecutionSequence != null)
				return currentExecutionSequence.ElementList;

			return new ObservableCollection<SequenceElement>();
		}

		private GmTool GetSelectedTool()
		{
			return (GmTool)controlBox.ExecutionToolsCombo.SelectedItem;
		}

		// !! Callback aus Initializer()
		internal void DataGridExecutionSequence_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// The tool combo is cleared for every sequence selection. Choosing a tool afterwards
			// assigns it to all elements through ExecutionToolsCombo_SelectionChanged.
			if (initActive) return;

			MyDbg.WriteLine("!!!!!!!!!! DataGridExecutionSequence_SelectedCellsChanged");
			controlBox.ExecutionToolsCombo.SelectedIndex = -1;

			var seq = ((DataGrid)sender).SelectedItem as Sequence;

			if (seq == null)
			{
				currentExecutionSequence = null;
			}
			else
			{
				// Statuses and result values are reset on the selected sequence's elements before
				// the Sequence constructor builds the working sequence from it.
				if (seq.ElementList != null)
				{
					MyDbg.WriteLine("  sequence != null");
					foreach (var item in seq.ElementList)
					{
						item.NewStatus = new ExtendedStatus();
						item.ClearResultValues();
					}
				}
				currentExecutionSequence = new Sequence(seq, seq.Name, seq.Id);
				SetDataGridExecutionElementsItemsSource(currentExecutionSequence.ElementList);

				DataGridExecutionElements.SelectedIndex = -1;
				Execution.UpdateExecutionStatus("");
			}

			ResetAllAssistEntries();
			assistControl.AssistantUserControl.TighteningSelectionChangedForImageAssistant(GetSelectedTightening(), false);
		}
		/// <summary>
		/// Sets every tightening element's image markers back to neutral and hides their info.
		/// </summary>
		private void ResetAllAssistEntries()
		{
			if (currentExecutionSequence == null) return;
			foreach (SequenceElement element in currentExecutionSequence.ElementList)
			{
				if (element is SE_Tightening tighteningElement)
				{
					tighteningElement.Tightening?.ImageAssist?.SetVisualModeForAll(Marker.MarkerMode.Neutral);
					tighteningElement.Tightening?.ImageAssist?.HideInfo();
				}
			}
		}

		/// <summary>
		/// A click that leaves no row selected also empties the element grid.
		/// </summary>
		private void DataGridExecutionSequence_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			MyDbg.WriteLine("DataGridExecutionSequence_MouseLeftButtonDown()");
			if (((DataGrid)sender).SelectedIndex < 0)
				SetDataGridExecutionElementsItemsSource(null);
		}

		private void UpdateExecutionVisibility()
		{
			// für den fall dass etwas ein- oder ausgeblendet werden muss
			ExecutionTabTypes type = GetCurrentTabType();
		}

		/// <summary>
		/// Reads the ExecutionTabTypes value stored in the selected tab's Tag; returns Undefined
		/// when no tab is selected.
		/// </summary>
		public ExecutionTabTypes GetCurrentTabType()
		{
			var tab = ExecutionTabs.SelectedItem as TabItem;
			if (tab == null) return ExecutionTabTypes.Undefined;
			return (ExecutionTabTypes)tab.Tag;
		}

		private void SubscribeCheckBox_Checked(object sender, RoutedEventArgs e)
		{

		}

		internal void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// contextmenü !! links: rechte Maustaste geht nicht zu enablen
			var txt = (TextBlock)sender;
			txt.ContextMenu.Open(txt);
		}

		/// <summary>
		/// Keeps both grids 50 units shorter than the border: a height of 300 gives 250, and
		/// anything under 50 gives 0.
		/// </summary>
		internal void Border_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var border = (Border)sender;
			double height = border.ActualHeight;
			const double diff = 50.0;
			double h = Math.Max(height - diff, 0.0);
			DataGridExecutionPsets.MaxHeight = h;
			DataGridExecutionSequences.MaxHeight = h;
		}

		public void SetJobGridSource(ObservableCollection<GmJob> jobs)
		{
			DataGridJobs.SetItemsSource(jobs);
		}

		/// <summary>
		/// Items that are not TabItems map to Undefined. A tab change moves the control box, clears
		/// every selection and the element grid, reselects the tool and stops the curve task.
		/// </summary>
		private void ExecutionTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var oldTab = e.RemovedItems.Count == 0 ? null : e.RemovedItems[0] as TabItem;
			var newTab = e.AddedItems.Count == 0 ? null : e.AddedItems[0] as TabItem;
			ExecutionTabTypes from = oldTab == null ? ExecutionTabTypes.Undefined : (ExecutionTabTypes)oldTab.Tag;
			ExecutionTabTypes to = newTab == null ? ExecutionTabTypes.Undefined : (ExecutionTabTypes)newTab.Tag;

			UpdateExecutionVisibility();
			UpdateProColor();
			SetControlBox();

			DataGridExecutionSequences.SelectedIndex = -1;
			DataGridExecutionPsets.SelectedIndex = -1;
			DataGridJobs.SelectedIndex = -1;
			SetDataGridExecutionElementsItemsSource(null);
			UpdateExecutionToolsCombo();

			TabChanged_Curve(from, to);
		}

		private ExecutionTabTypes GetSelectedTab()
		{
			var tab = ExecutionTabs.SelectedItem as TabItem;
			if (tab == null) return ExecutionTabTypes.Undefined;
			return (ExecutionTabTypes)tab.Tag;
		}

		/// <summary>
		/// The pro colour marks the tool combo label only on the Sequence tab, where choosing a
		/// tool needs a pro license.
		/// </summary>
		private void UpdateProColor()
		{
			ExecutionTabTypes tabType = GetCurrentTabType();
			controlBox.ExecutionToolsComboPreTextForeground = tabType == ExecutionTabTypes.Sequence ? Global.ProOptBrush : Brushes.Black;
			// sonst wird pro disabled gezeigt, obwohl alles andere grün ist
		}
		/// <summary>
		/// Runs only once the control box and the settings exist. The Sequence tab starts without a
		/// tool. Other tabs restore the last used tool and fall back to the first entry when that
		/// id is not in the list.
		/// </summary>
		private void UpdateExecutionToolsCombo()
		{
			if (controlBox.ExecutionToolsCombo == null || Global.settings == null)
				return;

			if (GetCurrentTabType() == ExecutionTabTypes.Sequence)
			{
				controlBox.ExecutionToolsCombo.SelectedIndex = -1;
			}
			else
			{
				controlBox.ExecutionToolsCombo.SelectedValue = Global.settings.LastExecutionToolId;
				if (controlBox.ExecutionToolsCombo.SelectedIndex == -1)
					controlBox.ExecutionToolsCombo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Builds a new working sequence from the job's steps. Each element keeps its step number
		/// and takes its tool from the tightening's ToolRef. Steps whose tightening id is not in
		/// the controller repository are skipped, so the sequence can have fewer elements than the
		/// job.
		/// </summary>
		private void DataGridJobs_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			if (initActive) return;

			MyDbg.WriteLine("DataGridJobs_SelectedCellsChanged");
			Global.menuExecution.EnableDisableSaveResultsButton();
			var gmJob = (GmJob)((DataGrid)sender).SelectedItem;
			currentExecutionSequence = null;
			if (gmJob != null)
			{
				currentExecutionSequence = new Sequence(gmJob.Name, 9999);
				foreach (var jobStep in gmJob.StepList)
				{
					MyDbg.WriteLine($"Step {jobStep.Number}  PsetId {jobStep.PsetId}");
					GmTightening pset = Global.controllerTighteningRepository.GetTightening(jobStep.PsetId);
					if (pset == null)
					{
						MyDbg.WriteLine("tightening == null");
						continue;
					}

					var element = new SE_Tightening();
					element.Number = jobStep.Number;
					element.ToolId = pset.ToolRef;
					element.Tightening = pset;
					element.NewStatus = new ExtendedStatus();
					currentExecutionSequence.ElementList.Add(element);
				}
				SetDataGridExecutionElementsItemsSource(currentExecutionSequence.ElementList);
			}
			else
			{
				SetDataGridExecutionElementsItemsSource(null);
			}
			DataGridExecutionElements.SelectedIndex = -1;
		}

		/// <summary>
		/// Gives each element a new blank status; does nothing when there is no sequence.
		/// </summary>
		public void ClearElementListStatus()
		{
			if (currentExecutionSequence == null) return;
			foreach (SequenceElement sElement in currentExecutionSequence.ElementList)
			{
				sElement.NewStatus = new ExtendedStatus();
			}
		}

		/// <summary>
		/// Needs a pro license and a current sequence. A cancelled dialog returns null, and nothing
		/// is saved.
		/// </summary>
		private void SaveExecutionAsXml_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;

			if (currentExecutionSequence == null)
			{
				MsgBox.ShowError(Global.GetLoc("Execution_Options_NoElementSelected"));
				return;
			}
			string fileName = FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Execution_Options_SaveAsXml"), FileDialog.StdSuffix.Xml, "Sequence-Elements-List");
			if (fileName == null)
			{
				MyDbg.WriteLine("aborted");
				return;
			}

			Global.ShowBusyPointer();
			Global.sequenceElementRepository.Save(fileName, currentExecutionSequence.Name, currentExecutionSequence.ElementList);
			Global.ShowNormalPointer();
		}

		private void ShowExecutionAsPdf_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;

			if (currentExecutionSequence == null)
			{
				MsgBox.ShowError(Global.GetLoc("Execution_Options_NoElementSelected"));
				return;
			}
			HandleExecutionAsPdf(currentExecutionSequence, show: true);
		}
		/// <summary>
		/// Whether the PDF opens after saving follows the ShowPdfAfterExport setting; an empty file
		/// name stops before any work.
		/// </summary>
		private void SaveExecutionAsPdf_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;

			if (currentExecutionSequence == null)
			{
				MsgBox.ShowError(Global.GetLoc("Execution_Options_NoElementSelected"));
				return;
			}
			string filename = FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Execution_Options_SaveAsPdf"), FileDialog.StdSuffix.Pdf, "Sequence-Elements-List");
			if (string.IsNullOrEmpty(filename))
				return;
			HandleExecutionAsPdf(currentExecutionSequence, show: Global.settings.Pdf.ShowPdfAfterExport, fileName: filename);
		}
		private void PrintExecutionAsPdf_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.CheckPro()) return;

			if (currentExecutionSequence == null)
			{
				MsgBox.ShowError(Global.GetLoc("Execution_Options_NoElementSelected"));
				return;
			}
			HandleExecutionAsPdf(currentExecutionSequence, print: true);
		}

		/// <summary>
		/// The header takes the sequence name, its execution start and end times, and the id, name
		/// and current content of every execution parameter.
		/// </summary>
		internal void HandleExecutionAsPdf(Sequence sequence, bool show = false, string fileName = null, bool print = false)
		{
			if (sequence == null)
				return;
			var header = new GuideMaster.PDF.SequenceHeader
			{
				Name = sequence.Name,
				StartTime = sequence.ExecutionTimeStart,
				EndTime = sequence.ExecutionTimeEnd
			};

			foreach (ExecutionParam executionParam in Global.executionParamRepository.observableParamList)
			{
				var paramInfo = new ParamInfo(executionParam.Id, executionParam.Name, executionParam.Content);
				header.ParamInfoList.Add(paramInfo);
			}

			SolteLor.Misc.ShowBusyPointer();
			var pdf = new GuideMaster.PDF.CreateSequencePdf();
			pdf.Create(header, sequence, show, fileName, print);
			SolteLor.Misc.ShowNormalPointer();
		}

		/// <summary>
		/// Each tab follows its settings switch. Jobs also need a selected controller, while
		/// Offline and Curve are hidden whenever a controller is selected.
		/// </summary>
		public void UpdateTabs()
		{
			Tightening_TabItem.Visibility = Global.settings.MenuExecutionTightenings == true ? Visibility.Visible : Visibility.Collapsed;
			Sequence_TabItem.Visibility = Global.settings.MenuExecutionSequences == true ? Visibility.Visible : Visibility.Collapsed;
			Job_TabItem.Visibility = Global.settings.MenuExecutionJobs == true && Global.IsAnyControllerSelected() ? Visibility.Visible : Visibility.Collapsed;
			Offline_TabItem.Visibility = Global.settings.MenuExecutionOffline == true && !Global.IsAnyControllerSelected() ? Visibility.Visible : Visibility.Collapsed;
			Curve_TabItem.Visibility = Global.settings.MenuExecutionCurve == true && !Global.IsAnyControllerSelected() ? Visibility.Visible : Visibility.Collapsed;
			FixTabVisibility();
		}

		public void FixTabVisibility() => ExecutionTabs.FixTabVisibility();

		public void UpdateAssistantVisibility()
		{
			ExecutionTabTypes type = GetCurrentTabType();
		}

		private void ExportSequences_Click(object sender, RoutedEventArgs e)
		{
		}

		private void ImportSequences_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Without an active pro license the request is ignored.
		/// </summary>
		internal void SkipTightening_Click(object sender, RoutedEventArgs e)
		{
			if (!Global.ProLicenseIsActive())
				return;
			SkipTightening = true;
		}

		/// <summary>
		/// Marks every element with a black "abc" status and the same fixed tool id.
		/// </summary>
		public void SequenceTest()
		{
			if (currentExecutionSequence == null)
				return;
			foreach (SequenceElement element in currentExecutionSequence.ElementList)
			{
				// auswahl vom tool
				element.NewStatus = new ExtendedStatus("abc", ExtendedStatus.Color.Black);
				element.ToolId = 1002;
			}
		}

		// Context Menu aufklappen
		private void Tightenings_ButtonDown(object sender, RoutedEventArgs e)
		{
			DataGridExecutionPsets.ContextMenu.Open(DataGridExecutionPsets);
		}
		private void Sequences_ButtonDown(object sender, RoutedEventArgs e)
		{
			DataGridExecutionSequences.ContextMenu.Open(DataGridExecutionSequences);
		}

		private void Jobs_ButtonDown(object sender, RoutedEventArgs e)
		{
			DataGridJobs.ContextMenu.Open(DataGridJobs);
		}

		private void ExecutionElementsColumnControl_Click(object sender, RoutedEventArgs e)
		{
			DataGridExecutionElements.UpdateContextItems();
			DataGridExecutionElements.ContextMenu.Open(sender as FrameworkElement);
		}

		private void Window_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Fills the time combo with fixed durations and selects the stored CurveTime. When that
		/// value is not in the list, the combo shows 3 s (index 3), while the diagram's seconds and
		/// x-axis end still use the stored value.
		/// </summary>
		private void CreateComboTimes()
		{
			double[] secondsList = { 0.5, 1.0, 2.0, 3.0, 5.0, 10.0, 15.0, 20.0, 30.0 };
			var times = new List<ComboTimes>();
			foreach (double seconds in secondsList)
			{
				times.Add(new ComboTimes(seconds));
			}
			CurveTime_ComboBox.Items.Clear();
			CurveTime_ComboBox.ItemsSource = times;
			CurveTime_ComboBox.DisplayMemberPath = "SecondsString";
			CurveTime_ComboBox.SelectedValuePath = "Seconds";
			ComboTimes selected = times.FirstOrDefault(x => x.Seconds == Global.settings.CurveTime);
			CurveTime_ComboBox.SelectedItem = selected ?? times[3];
			Global.graphicsBase.SelectedSeconds = Global.settings.CurveTime.Value;
			Global.graphicsBase.axes.XAxis.ValueEnd = Global.settings.CurveTime.Value;
		}

		/// <summary>
		/// The variants are listed in enum order, so the stored variant's integer value indexes its
		/// combo entry.
		/// </summary>
		private void CreateComboVariants()
		{
			var variants = new List<ComboVariants>();
			foreach (DiagramVariant variant in Enum.GetValues(typeof(DiagramVariant)))
			{
				variants.Add(new ComboVariants(variant));
			}
			Global.graphicsBase.SelectedVariant = Global.settings.CurveVariant;
			CurveVariant_ComboBox.Items.Clear();
			CurveVariant_ComboBox.ItemsSource = variants;
			CurveVariant_ComboBox.DisplayMemberPath = "VariantString";
			CurveVariant_ComboBox.SelectedValuePath = "Variant";
			CurveVariant_ComboBox.SelectedItem = variants[(int)Global.graphicsBase.SelectedVariant];
		}

		/// <summary>
		/// Creates Global.graphicsBase, which the combo setup below and the rest of the curve code
		/// use. The stored auto-scale mode maps to the three-state checkbox: Off to unchecked,
		/// Visible to indeterminate, All to checked, and anything else to unchecked.
		/// </summary>
		private void UpdateTransferValuesCurve()
		{
			Global.graphicsBase = new DiagramBase(GraphicsBase_Canvas, CurveControlElements_ListView);
			Global.graphicsBase.MeasureListChanged = MeasureListChanged;
			Global.DeviceDisconnect += DeviceHasBeenDisconnectedCurve;

			MaxWarning(false);
			CreateComboTimes();
			CreateComboVariants();

			switch (Global.settings.CurveAutoScale)
			{
				case DiagramBase.AutoScaleMode.Off:
					AutoScale_CheckBox.IsChecked = false;
					break;
				case DiagramBase.AutoScaleMode.Visible:
					AutoScale_CheckBox.IsChecked = null;
					break;
				case DiagramBase.AutoScaleMode.All:
					AutoScale_CheckBox.IsChecked = true;
					break;
				default:
					AutoScale_CheckBox.IsChecked = false;
					break;
			}
			Grid_CheckBox.IsChecked = Global.settings.CurveGrid;
			Limits_CheckBox.IsChecked = Global.settings.CurveLimits;
			Dots_CheckBox.IsChecked = Global.settings.CurveDots;
			MultipleCurves_CheckBox.IsChecked = Global.settings.CurveMulti;
		}

		/// <summary>
		/// The controls that act on all curves are enabled only while at least one measure exists.
		/// </summary>
		private void MeasureListChanged()
		{
			AllCurvesControl_StackPanel.IsEnabled = Global.graphicsBase.Measures > 0;
		}

		/// <summary>
		/// Returns early when the curve diagram has not been created; otherwise it applies the
		/// combo's tool and all stored display switches to the diagram.
		/// </summary>
		public void AllLoaded()
		{
			if (Global.graphicsBase == null)
				return;
			Global.graphicsBase.CurrentTool = (GmTool)controlBox.ExecutionToolsCombo.SelectedItem;
			ShowCurrentTool();
			Global.graphicsBase.AutoScaleOnOff(Global.settings.CurveAutoScale);
			Global.graphicsBase.GridOnOff(Global.settings.CurveGrid);
			Global.graphicsBase.LimitsOnOff(Global.settings.CurveLimits);
			Global.graphicsBase.DotsOnOff(Global.settings.CurveDots);
			Global.graphicsBase.MultipleOnOff(Global.settings.CurveMulti);
		}

		private void TabChanged_Curve(ExecutionTabTypes from, ExecutionTabTypes to)
		{
			StopCurveTask();
		}

		private void DeviceHasBeenDisconnectedCurve(object sender, EventArgs e)
		{
			StopCurveTask();
		}

		/// <summary>
		/// A tool on the global connection needs a connected device that is not RfModule,
		/// Controller766 or RalreTro. Tools with their own connection skip this check.
		/// </summary>
		private void CurveStart_Click(object sender, RoutedEventArgs e)
		{
			// The license is checked first, then a tool must be chosen and be reachable. The
			// tightening must be sent to the wrench successfully before the measuring task starts.
			if (!Global.DiagramLicenseIsActive(true)) return;

			GmTool tool = Global.graphicsBase.CurrentTool;
			if (tool == null)
			{
				SolteLor.Misc.BeepPointer();
				return;
			}
			if (tool.ConnectType == ConnectionType.Global)
			{
				if (!Global.DeviceConnected ||
					Global.currentConnectionType == ConnectionType.RfModule ||
					Global.currentConnectionType == ConnectionType.Controller766 ||
					Global.currentConnectionType == ConnectionType.RalreTro)
				{
					Global.BeepPointer();
					return;
				}
			}
			if (!SendTighteningToWrench())
				return;
			StartCurveTask();
		}

		private void CurveStop_Click(object sender, RoutedEventArgs e)
		{
			StopCurveTask();
		}

		/// <summary>
		/// Without a chosen tightening, a default click-mode JNT at a quarter of the tool's range
		/// is sent: a MaxRange of 200 gives a target of 50. It becomes the current tightening
		/// through the dispatcher, after this click handler returns.
		/// </summary>
		private bool SendTighteningToWrench()
		{
			GmTightening tightening = Global.graphicsBase.CurrentTightening;
			GmTool tool = Global.graphicsBase.CurrentTool;
			if (tool == null)
				return false;

			if (tightening == null)
			{
				tightening = new GmTightening();
				tightening.Mode = MeasureMode.GmMeasureMode.Click;
				tightening.Type = MeasureType.GmMeasureType.JNT;
				tightening.Name = "JNT";
				tightening.Unit = tool.Unit;
				tightening.TorqueTarget = tool.MaxRange / 4.0;
				Speed_TextBlock.Dispatcher.BeginInvoke(new CurveDelegate(() =>
				{
					SetNewTightening(tightening);
				}));
			}
			return SE_Tightening.SendCmdToWrench(tightening, tool, Global.GetLoc("Execution_Diagram_WrenchTitle"));
		}

		private void GraphicsBase_Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (Global.graphicsBase == null || sender == null)
				return;
			Global.graphicsBase.BaseCanvasSizeChanged((Canvas)sender);
		}

		private void DeleteAllCurves_Click(object sender, RoutedEventArgs e)
		{
			Global.ShowBusyPointer();
			Global.graphicsBase.RemoveAllMeasures();
			MaxWarning(false);
			Global.ShowNormalPointer();
		}

		private void DotsVisible_Click(object sender, RoutedEventArgs e)
		{
			Global.settings.CurveDots = ((CheckBox)sender).IsChecked.Value;
			Global.graphicsBase.DotsOnOff(Global.settings.CurveDots);
		}

		private void LimitsVisible_Click(object sender, RoutedEventArgs e)
		{
			Global.settings.CurveLimits = ((CheckBox)sender).IsChecked.Value;
			Global.graphicsBase.LimitsOnOff(Global.settings.CurveLimits);
		}

		private void MultipleCurves_Click(object sender, RoutedEventArgs e)
		{
			Global.settings.CurveMulti = ((CheckBox)sender).IsChecked.Value;
			Global.graphicsBase.MultipleOnOff(Global.settings.CurveMulti);
		}

		private void GridVisible_Click(object sender, RoutedEventArgs e)
		{
			Global.settings.CurveGrid = ((CheckBox)sender).IsChecked.Value;
			Global.graphicsBase.GridOnOff(Global.settings.CurveGrid);
		}

		/// <summary>
		/// Three-state checkbox: indeterminate means Visible, checked means All and unchecked means
		/// Off, matching the mapping in UpdateTransferValuesCurve.
		/// </summary>
		private void AutoScale_Click(object sender, RoutedEventArgs e)
		{
			var checkBox = (CheckBox)sender;
			if (!checkBox.IsChecked.HasValue)
				Global.settings.CurveAutoScale = DiagramBase.AutoScaleMode.Visible;
			else
				Global.settings.CurveAutoScale = checkBox.IsChecked.Value ? DiagramBase.AutoScaleMode.All : DiagramBase.AutoScaleMode.Off;
			Global.graphicsBase.AutoScaleOnOff(Global.settings.CurveAutoScale);
		}

		/// <summary>
		/// Changing the time turns auto-scale off, stores the new time and moves the time axis end
		/// to it before a full redraw.
		/// </summary>
		private void ExecutionTab_TimeChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initActive) return;

			Global.menuExecution.AutoScale_CheckBox.IsChecked = false;
			Global.settings.CurveAutoScale = DiagramBase.AutoScaleMode.Off;
			Global.graphicsBase.AutoScaleOnOff(DiagramBase.AutoScaleMode.Off);

			double seconds = GetSelectedTime();
			Global.settings.CurveTime = seconds;
			Global.graphicsBase.SelectedSeconds = seconds;
			Axis timeAxis = Global.graphicsBase.GetTimeAxis();
			if (timeAxis != null)
				timeAxis.ValueEnd = seconds;
			Global.graphicsBase.RedrawAll();
		}

		/// <summary>
		/// Falls back to 10 seconds when nothing is selected.
		/// </summary>
		private double GetSelectedTime()
		{
			var time = CurveTime_ComboBox.SelectedItem as ComboTimes;
			if (time == null)
				return 10.0;
			return time.Seconds;
		}

		/// <summary>
		/// In simulation, a new undefined tool is used instead of the chosen one. A new task starts
		/// only when none is recorded; the watchdog and the counters are restarted on every call.
		/// </summary>
		public void StartCurveTask()
		{
			if (initActive) return;

			abortCurveTask = false;
			// An abort signal left from the last stop would end the new loop at its first empty answer.
			curveTaskAbort.Reset();
			GmTool tool;
			if (Global.currentConnectionType == ConnectionType.Simulation)
				tool = new GmTool(WrenchType.Undefined, MeasureUnit.GmUnit.Nm, 0);
			else
				tool = Global.graphicsBase.CurrentTool;

			if (curveTask == null)
			{
				MyDbg.WriteLine("  calling Task.Run()");
				curveTask = Task.Run(() => MeasuringTask(tool));
			}
			else
			{
				MyDbg.WriteLine("  Task already running");
			}

			curveTimer = new WatchDog("Curve Timer", 1000.0, TimerAction, true);
			oldMeasureCounter = measureCounter = 0;
			curveTimer.Start();

			CurveStart_Button.IsEnabled = false;
			CurveStop_Button.IsEnabled = true;
			SetStatusLed(CurveStatus.Waiting);
		}

		/// <summary>
		/// Sets the flag and the abort event, then waits up to one second for the task to finish.
		/// On timeout it returns at once, leaving curveTask set, the flag raised and the buttons
		/// and timer as they were. After a clean stop, the display and the buttons are reset on the
		/// UI thread.
		/// </summary>
		public void StopCurveTask()
		{
			if (initActive) return;

			abortCurveTask = true;
			if (curveTask != null)
			{
				MyDbg.WriteLine("stopping Task...");
				curveTaskAbort.Set();
				if (!curveTaskDone.WaitOne(curveAbortMilliSeconds))
				{
					MyDbg.WriteLine(ConsoleColor.Red, "stopping task timed out");
					return;
				}
				MyDbg.WriteLine("stopped Task");
				curveTask = null;
			}
			abortCurveTask = false;

			curveTimer?.Stop();

			Speed_TextBlock.Dispatcher.BeginInvoke(new CurveDelegate(() =>
			{
				Speed_TextBlock.Text = "-";
				Torque_TextBlock.Text = "-";
				CurveStart_Button.IsEnabled = true;
				CurveStop_Button.IsEnabled = false;
			}));
			SetStatusLed(CurveStatus.Off);
		}

		/// <summary>
		/// Colours follow the CurveStatus order: Off dark olive green, Waiting blue, MeasureBelow
		/// orange, MeasureLow yellow, MeasureOkay lime, MeasureHigh red. A repeated status is
		/// dropped, so the UI thread is asked to paint only on a change.
		/// </summary>
		private void SetStatusLed(CurveStatus status)
		{
			SolidColorBrush[] brushes = { Brushes.DarkOliveGreen, Brushes.DodgerBlue, Brushes.DarkOrange, Brushes.Yellow, Brushes.Lime, Brushes.Red };
			SolidColorBrush brush = brushes[(int)status];
			if (status == oldStatus)
				return;
			oldStatus = status;
			StatusLed_Ellipse.Dispatcher.BeginInvoke(new CurveDelegate(() =>
			{
				StatusLed_Ellipse.Fill = brush;
			}));
		}

		/// <summary>
		/// Runs on a worker thread, and every UI change goes through a dispatcher. It holds its own
		/// connection for the whole loop and signals curveTaskDone only after disconnecting.
		/// </summary>
		public void MeasuringTask(GmTool tool)
		{
			Measure measure = null;
			int serNum = tool != null ? tool.SerNum : 0;
			ConnectEntry connectEntry = Global.connectManager.Connect(tool);
			SerialCore serialCore = Global.connectManager.GetSerialCore(tool);

			while (true)
			{
				// An empty reply waits up to 100 ms on the abort event. This paces the polling and
				// lets StopCurveTask end a loop that gets no readings.
				string response = tool.SendGet("&", false);
				if (string.IsNullOrEmpty(response))
				{
					if (curveTaskAbort.WaitOne(100))
						break;
					continue;
				}

				string[] parts = response.Split(',');
				if (parts.Length < 2)
					continue;

				// Torque is divided by 1000 and angle by 10: a reply of "12345,678" gives 12.345
				// and 67.8.
				double torque = Parser.ParseDouble(parts[0]) / 1000.0;
				double angle = Parser.ParseDouble(parts[1]) / 10.0;
				ShowTorque(torque, angle);

				if (abortCurveTask)
					break;

				// Unchanged torque readings are skipped unless useDouble is set; only the readings
				// that get through count toward the rate.
				if (!useDouble && torque == oldTorque)
					continue;

				measureCounter++;
				oldTorque = torque;

				// A curve starts when torque rises above the start limit. The Measure gets -1 when
				// multiple measures are shown and 0 otherwise.
				if (!tighteningRunning && torque > Global.graphicsBase.LimitGroupTorque.StartLimit)
				{
					MyDbg.WriteLine("Start Tightening");
					tighteningRunning = true;
					tighteningStartTime = DateTime.Now;
					measure = new Measure(Global.graphicsBase, Global.graphicsBase.MultipleMeasures ? -1 : 0);
					SetStatusLed(CurveStatus.MeasureBelow);
				}

				if (tighteningRunning && measure != null)
				{
					// Points are timed in seconds from the start of the curve.
					double seconds = (DateTime.Now - tighteningStartTime).TotalSeconds;
					measure.AddPoint(seconds, torque, angle);
				}

				// Falling below the end limit finishes the curve. The Measure is added and drawn
				// on the UI thread, or the maximum warning appears if AddMeasure refuses it. The
				// wrench's own values are then read into the Measure, and after a one-second pause
				// CLR is sent before waiting for the next curve.
				if (tighteningRunning && torque < Global.graphicsBase.LimitGroupTorque.EndLimit)
				{
					MyDbg.WriteLine("End Tightening");
					tighteningRunning = false;
					Speed_TextBlock.Dispatcher.BeginInvoke(new CurveDelegate(() =>
					{
						if (Global.graphicsBase.AddMeasure(measure))
						{
							measure.ReDraw(Global.graphicsBase.innerCanvas);
							return;
						}
						MaxWarning(true);
					}));

					if (GetMeasuredValuesFromWrench(serialCore, serNum, out double wrenchTorque, out double wrenchAngle))
					{
						measure.WrenchTorque = wrenchTorque;
						measure.WrenchAngle = wrenchAngle;
					}
					Thread.Sleep(curveAbortMilliSeconds);
					new Command_CLR(serialCore).ExecuteCommand(serNum, false);
					SetStatusLed(CurveStatus.Waiting);
				}
			}

			Global.connectManager.Disconnect(connectEntry);
			curveTaskDone.Set();
		}

		/// <summary>
		/// Asks the wrench for its result with the command that matches the current tightening
		/// type. JNT yields torque only, JNA angle only, and JTA and JAT both. A failed command, or
		/// a status other than Ok, Low or High, returns false. Without a tightening it returns
		/// false, and any other type returns true with both values zero.
		/// </summary>
		private bool GetMeasuredValuesFromWrench(SerialCore serCore, int serNum, out double torque, out double angle)
		{
			torque = angle = 0.0;
			GmTightening tightening = Global.graphicsBase.CurrentTightening;
			if (tightening == null)
				return false;

			switch (tightening.Type)
			{
				case MeasureType.GmMeasureType.JNT:
				{
					var command = new Command_JNT(serCore);
					if (!command.ExecuteCommand(serNum) || !JointValid(command.Status))
						return false;
					torque = command.PresentTorque;
					break;
				}
				case MeasureType.GmMeasureType.JNA:
				{
					var command = new Command_JNA(serCore);
					if (!command.ExecuteCommand(serNum) || !JointValid(command.Status))
						return false;
					angle = command.PresentAngle;
					break;
				}
				case MeasureType.GmMeasureType.JTA:
				{
					var command = new Command_JTA(serCore);
					if (!command.ExecuteCommand(serNum) || !JointValid(command.Status))
						return false;
					torque = command.PresentTorque;
					angle = command.PresentAngle;
					break;
				}
				case MeasureType.GmMeasureType.JAT:
				{
					var command = new Command_JAT(serCore);
					if (!command.ExecuteCommand(serNum) || !JointValid(command.Status))
						return false;
					torque = command.PresentTorque;
					angle = command.PresentAngle;
					break;
				}
			}
			return true;
		}

		private bool JointValid(StwCommand.TighteningResultStatus status)
		{
			return status == StwCommand.TighteningResultStatus.Ok ||
				status == StwCommand.TighteningResultStatus.Low ||
				status == StwCommand.TighteningResultStatus.High;
		}

		/// <summary>
		/// Updates at most once every 200 ms, and magnitudes under 0.05 show as zero. The LED
		/// follows the highest limit exceeded, skipping negative limits: with low 10, min 20 and
		/// max 30, a value of 25 gives MeasureOkay and 35 gives MeasureHigh.
		/// </summary>
		private void ShowTorque(double torque, double angle)
		{
			DateTime now = DateTime.Now;
			if ((now - lastTorqueTime).TotalMilliseconds <= 200.0)
				return;
			lastTorqueTime = now;

			if (Math.Abs(torque) < 0.05)
				torque = 0.0;
			if (Math.Abs(angle) < 0.05)
				angle = 0.0;

			double limitMin, limitMax, limitLow, startLimit, value;
			string text;
			// A degree y-axis switches both the display and the status to angle and its limits;
			// every other unit uses torque.
			if (Global.graphicsBase.axes.YAxis.Unit == MeasureUnit.GmUnit.Degree)
			{
				Global.graphicsBase.GetLimitsAngle(out limitMin, out _, out limitMax, out limitLow, out _);
				startLimit = Global.graphicsBase.LimitGroupAngle.StartLimit;
				value = angle;
				text = $"{angle:0.0} {Global.graphicsBase.axes.YAxis.UnitString}";
			}
			else
			{
				Global.graphicsBase.GetLimitsTorque(out limitMin, out _, out limitMax, out limitLow, out _);
				startLimit = Global.graphicsBase.LimitGroupTorque.StartLimit;
				value = torque;
				text = $"{torque:0.00} {Global.graphicsBase.axes.YAxis.UnitString}";
			}

			Torque_TextBlock.Dispatcher.BeginInvoke(new CurveDelegate(() =>
			{
				Torque_TextBlock.Text = text;
			}));

			CurveStatus status;
			if (limitMax >= 0.0 && value > limitMax)
				status = CurveStatus.MeasureHigh;
			else if (limitMin >= 0.0 && value > limitMin)
				status = CurveStatus.MeasureOkay;
			else if (limitLow >= 0.0 && value > limitLow)
				status = CurveStatus.MeasureLow;
			else if (startLimit > 0.0 && value > startLimit)
				status = CurveStatus.MeasureBelow;
			else
				status = CurveStatus.Waiting;
			SetStatusLed(status);
		}

		/// <summary>
		/// The watchdog calls this every second, so the difference is the number of readings per
		/// second.
		/// </summary>
		private void TimerAction()
		{
			int diff = measureCounter - oldMeasureCounter;
			oldMeasureCounter = measureCounter;
			Speed_TextBlock.Dispatcher.BeginInvoke(new CurveDelegate(() =>
			{
				Speed_TextBlock.Text = $"{diff} M/s";
			}));
		}

		private void UseDouble_Click(object sender, RoutedEventArgs e)
		{
			var checkBox = (CheckBox)sender;
			useDouble = checkBox.IsChecked.Value;
		}

		/// <summary>
		/// A cancelled dialog changes nothing; otherwise the curve task stops before the tool is
		/// replaced.
		/// </summary>
		private void SelectTool_Click(object sender, RoutedEventArgs e)
		{
			GmTool tool = Global.gmToolRepository.SelectToolDialog(Global.graphicsBase.CurrentTool != null ? Global.graphicsBase.CurrentTool.Id : 0);
			if (tool == null)
				return;
			StopCurveTask();
			Global.graphicsBase.CurrentTool = tool;
			ShowCurrentTool();
		}

		private void ShowCurrentTool()
		{
			GmTool tool = Global.graphicsBase.CurrentTool;
			Wrench_TextBlock.Text = tool == null ? "-" : tool.FullName;
		}

		/// <summary>
		/// The dialog returns OK either from its button or from a double-click, which stores the
		/// clicked row in the grid's Tag. The selection is preferred and the Tag is the fallback.
		/// The curve task stops before the new tightening is set.
		/// </summary>
		private void SelectTightening_Click(object sender, RoutedEventArgs e)
		{
			tighteningBox = new MsgBox(Global.GetLoc("Execution_Diagram_SelectTightening"), null, MessageBoxButton.OKCancel, MessageBoxImage.None);
			var tighteningGrid = new UserControl_TighteningGrid();
			tighteningGrid.dataGrid.ItemsSource = Global.gmTighteningRepository.observableGmTighteningList;
			tighteningGrid.dataGrid.SelectedItem = Global.graphicsBase.CurrentTightening;
			tighteningGrid.dataGrid.Tag = null;
			tighteningGrid.dataGrid.MouseDoubleClick += DataGridTightening_MouseDoubleClick;
			if (Global.graphicsBase.CurrentTightening != null)
				tighteningGrid.dataGrid.ScrollIntoView(Global.graphicsBase.CurrentTightening);
			tighteningBox.AddUserControl(tighteningGrid);
			if (tighteningBox.Show() != MessageBoxResult.OK)
				return;

			StopCurveTask();
			var tightening = (tighteningGrid.dataGrid.SelectedItem ?? tighteningGrid.dataGrid.Tag) as GmTightening;
			SetNewTightening(tightening);
		}

		private void SetNewTightening(GmTightening tightening)
		{
			Global.graphicsBase.CurrentTightening = tightening;
			Tightening_TextBlock.Text = tightening == null ? "-" : tightening.Name + ": " + tightening.DataString;
		}

		private void DataGridTightening_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var dataGrid = sender as DataGrid;
			dataGrid.Tag = dataGrid.CurrentItem;
			tighteningBox.Close(MessageBoxResult.OK);
		}

		/// <summary>
		/// On shows the localized maximum warning with 20 filled in; off collapses it.
		/// </summary>
		public void MaxWarning(bool on)
		{
			if (on)
			{
				Global.menuExecution.MaxWarning_TextBlock.Text = Global.GetLoc("Execution_Diagram_MaxCurves", 20);
				Global.menuExecution.MaxWarning_TextBlock.Visibility = Visibility.Visible;
				return;
			}
			Global.menuExecution.MaxWarning_TextBlock.Visibility = Visibility.Collapsed;
		}

		private void CurvesContext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var txt = (TextBlock)sender;
			txt.ContextMenu.Open(txt);
		}

		/// <summary>
		/// The title is replaced only while the image is saved and is restored afterwards.
		/// </summary>
		private void SaveDiagramAsImage_Click(object sender, RoutedEventArgs e)
		{
			TextBlock title = CurveTitle_TextBlock;
			string fileName = FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Execution_Diagram_SaveAsImage"), FileDialog.StdSuffix.Png, "Diagram.png");
			if (string.IsNullOrEmpty(fileName))
				return;
			string oldTitle = title.Text;
			title.Text = Global.GetLoc("Execution_Diagram_ImageTitle");
			SaveGui.SaveAsImage(fileName, Curve_Grid);
			title.Text = oldTitle;
		}

		/// <summary>
		/// Writes four columns per visible measure, numbered from Id + 1. The row count follows the
		/// longest point list among all measures, and shorter visible ones are padded with empty
		/// fields. Failures, including an empty measure list where Max throws, are caught and
		/// logged.
		/// </summary>
		private void SaveDiagramAsCsv_Click(object sender, RoutedEventArgs e)
		{
			string fileName = FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Execution_Diagram_SaveAsCsv"), FileDialog.StdSuffix.Csv, "Diagram.csv");
			if (string.IsNullOrEmpty(fileName))
				return;

			try
			{
				TextWriter writer = new StreamWriter(fileName, false, Encoding.UTF8);
				var csvWriter = new CsvWriter(writer, CultureInfo.CurrentCulture, false);

				var header = new List<string>();
				foreach (Measure measure in Global.graphicsBase.measureList)
				{
					if (measure.IsVisible)
					{
						header.Add($"time_{measure.Id + 1}");
						header.Add($"torque_{measure.Id + 1}");
						header.Add($"angle_{measure.Id + 1}");
						header.Add($"unit_{measure.Id + 1}");
					}
				}
				csvWriter.WriteField(header);
				csvWriter.NextRecord();

				int maxPoints = Global.graphicsBase.measureList.Max(m => m.MeasurePointList.Count);
				for (int n = 0; n < maxPoints; n++)
				{
					var row = new List<string>();
					foreach (Measure measure in Global.graphicsBase.measureList)
					{
						if (!measure.IsVisible)
							continue;
						if (n < measure.MeasurePointList.Count)
						{
							row.Add(measure.MeasurePointList[n].Time.ToString());
							row.Add(measure.MeasurePointList[n].Torque.ToString());
							row.Add(measure.MeasurePointList[n].Angle.ToString());
							row.Add(Global.graphicsBase.axes.YAxis.UnitString);
						}
						else
						{
							row.Add("");
							row.Add("");
							row.Add("");
							row.Add("");
						}
					}
					csvWriter.WriteField(row);
					csvWriter.NextRecord();
				}

				writer.Flush();
				writer.Close();
				MyDbg.WriteLine("saved diagram");
			}
			catch (Exception)
			{
				MyDbg.WriteLine("Save diagram as CSV: unable to create stream writer '" + fileName + "'");
			}
		}

		/// <summary>
		/// Stores and applies the chosen variant, then redraws everything.
		/// </summary>
		private void CurveVariant_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (initActive) return;

			var variant = ((ComboBox)sender).SelectedItem as ComboVariants;
			if (variant == null)
				return;
			Global.settings.CurveVariant = variant.Variant;
			Global.graphicsBase.SelectedVariant = variant.Variant;
			Global.graphicsBase.UpdateAll(null);
		}

		private void AllCurvesOnOff_Click(object sender, RoutedEventArgs e)
		{
			Global.graphicsBase.AllCurvesOnOff(((CheckBox)sender).IsChecked);
		}

		private void CloseAllInfos_Click(object sender, RoutedEventArgs e)
		{
			foreach (Measure measure in Global.graphicsBase.measureList)
			{
				if (measure.ControlPanel != null)
					measure.ControlPanel.CloseInfoBox();
			}
		}

		/// <summary>
		/// Combo entry for one duration; SecondsString appends "s" to the number formatted in the
		/// current culture.
		/// </summary>
		private class ComboTimes
		{
			public double Seconds { get; set; }

			public string SecondsString => $"{Seconds}s";

			internal ComboTimes(double seconds)
			{
				Seconds = seconds;
			}
		}

		/// <summary>
		/// Combo entry for one diagram variant; the label and tooltip are picked from arrays kept
		/// in enum order.
		/// </summary>
		public class ComboVariants
		{
			public DiagramVariant Variant { get; set; }

			public string VariantString => variants[(int)Variant];

			public string ToolTip => toolTips[(int)Variant];

			private string[] variants = { "M/t", "α/t", "Mα/t", "M/α", "α/M" };
			private string[] toolTips =
			{
				Global.GetLoc("Execution_Diagram_Mode_MT"),
				Global.GetLoc("Execution_Diagram_Mode_AT"),
				Global.GetLoc("Execution_Diagram_Mode_MAT"),
				Global.GetLoc("Execution_Diagram_Mode_MA"),
				Global.GetLoc("Execution_Diagram_Mode_AM")
			};

			internal ComboVariants(DiagramVariant variant)
			{
				Variant = variant;
			}
		}
	}
}
