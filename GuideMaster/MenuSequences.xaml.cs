/*
 * Builds the sequence editor page and drives its element editor, image assistant and buttons. The
 * constructor registers the control in Global.menuSequences, restores stored layout and sort
 * settings, hooks the menu enter, leave and change events, and sets up the image assistant;
 * initActive stays true until it ends. The editor centres on CurrentVisibleElement, which either
 * comes from the selected element row or is created with defaults from the selected type tab.
 * Append copies that element into Global.currentSequence, and Send passes it to the selected tool.
 * UpdateAppendSendButtons recomputes both buttons and their tooltips, and sequence lists are
 * exported and imported as files, with rows moved, copied and pasted through the clipboard.
 */
using GuideMaster.ImageAssistant;
using GuideMaster.Menus.Sequences;
using LicenseControl;
using static GuideMaster.MeasureUnit;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GuideMaster
{
    public partial class MenuSequences : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// True during construction. The field is readonly and set to false at the constructor's
        /// end; while it is true, GetSelectedSequenceElement returns null and
        /// ElementTab_SelectionChanged does nothing.
        /// </summary>
        private readonly bool initActive = true;
        private SequenceElement _currentVisibleElement = null;
        /// <summary>
        /// A separate list built from the tightenings menu's current list and given to the
        /// Tightenings grid as its source.
        /// </summary>
        private List<GmTightening> copyOfTightenings;

        internal ImageAssistant.AssistControl assistControl;

        // properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal SequenceElement CurrentVisibleElement
        {
            get { return _currentVisibleElement; }
            set
            {
                // Work is done only on a real change. SE_Dialog.MakeCurrent gets the element, or
                // null when it is not a dialog, and CurrentDialog is announced because it is
                // derived from this value.
                if (value != _currentVisibleElement)
                {
                    _currentVisibleElement = value;
                    SE_Dialog.MakeCurrent(value as SE_Dialog);
                    NotifyPropertyChanged(nameof(CurrentDialog));
                }
            }

        }
        public SE_Dialog CurrentDialog { get { return CurrentVisibleElement as SE_Dialog; } }

        public bool ElementsListNotEmpty
        {
            // True whenever an items source is bound, whatever its item count.
            get { return DataGridSequenceElements.ItemsSource != null; }
        }

        private string _tabsString;
        public string TabsString
        {
            get { return _tabsString; }
            private set
            {
                if (value != _tabsString)
                {
                    _tabsString = value;
                    // TextColumnWidth is measured from this text, so the widths are recomputed
                    // before the change is announced.
                    UpdateColumnWidths(Global.menuSequences.ElementTypeTabs);
                    NotifyPropertyChanged(nameof(TabsString));

                }
            }
        }
        private GridLength tabsColumnWidth;
        public GridLength TabsColumnWidth
        {
            get { return tabsColumnWidth; }
            private set { tabsColumnWidth = value; NotifyPropertyChanged(); }
        }

        private GridLength textColumnWidth;
        public GridLength TextColumnWidth
        {
            get { return textColumnWidth; }
            private set { textColumnWidth = value; NotifyPropertyChanged(); }
        }

        private bool _sequenceElementButtonsEnabled;
        public bool SequenceElementButtonsEnabled
        {
            get { return _sequenceElementButtonsEnabled; }
            private set { _sequenceElementButtonsEnabled = value; NotifyPropertyChanged(); }
        }

        private Sequence _selectedSequence;
        public Sequence SelectedSequence
        {
            get { return _selectedSequence; }
            private set { _selectedSequence = value; NotifyPropertyChanged(); }
        }

        private SequenceElement _selectedSequenceElement;
        public SequenceElement SelectedSequenceElement
        {
            get { return _selectedSequenceElement; }
            private set { _selectedSequenceElement = value; NotifyPropertyChanged(); }
        }

        // constructor

        public MenuSequences()
        {
            // This is assigned before InitializeComponent because members such as GetSelectedTool
            // and the TabsString setter go through Global.menuSequences.
            Global.menuSequences = this;
            InitializeComponent();

            // In the designer only the layout is shown; the data setup below needs the running
            // application.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            InitSequenceDataGrid();
            // With the selection at -1, this puts the editor into its no-sequence state: fields
            // disabled and the element grid unbound.
            DataGridSequences_SelectedCellsChanged(null, null);

            UpdateColumnVisibility();
            UpdateTransferValues();
            Tightenings.DataGridPsets.AddSortInfo("SortInfoSequenceEntries");

            DataGridSequenceElements.AddOrderInfo("SequenceElementsColumnOrder");
            DataGridSequenceElements.AddMyContextMenu(DataGridHelper.DataGridContextMenuOptions.Elements_Controller);
            DataGridSequences.AddSortInfo("SortInfoSequences");

            // MenuChanged rebinds the sequence grid on every menu change, while MenuEnter and
            // MenuLeave are hooked only to the sequences menu.
            Global.buttonMenu.MenuChanged += MenuChanged;
            Global.buttonMenu[MenuNumbers.Sequences].EnterMenu += MenuEnter; ;
            Global.buttonMenu[MenuNumbers.Sequences].LeaveMenu += MenuLeave; ;


            Main_Grid.AddColumnRowInfo("SequencesGridSizes", 42);
 
            // The assistant starts with the stored enabled and expanded flags, and expanding or
            // collapsing it writes the new state back to the settings.
            assistControl = new ImageAssistant.AssistControl(Global.settings.ImageAssistantEnabled,
                                                             Global.settings.ImageAssistantSequencesIsExpanded,
                                                             (sender, e) => Global.settings.ImageAssistantSequencesIsExpanded = e.IsExpanded);
            assistControl.AssistRefColumns.Add(Column_AssistRef);
            assistControl.AssistRefColumns.Add(Tightenings.Column_AssistRef);
            assistControl.AssistGuiColumn = Image_ColumnDefinition;

            // GetSelectedTightening is passed as a delegate, so the assistant asks for the
            // selected row's tightening whenever it needs it.
            assistControl.Init(Main_Grid, Assistant_Grid, Assistant_GridSplitter, Global.imageAssistantImageGroup, GetSelectedTightening);



            // Restoring the tab here creates no element, because ElementTab_SelectionChanged
            // returns while initActive is true. The element is therefore created explicitly below.
            Global.menuSequences.ElementTypeTabs.SelectedIndex = Global.settings.ElementTypeTab;
            EnableAssistEditing();

            UpdateAppendSendButtons();
            CurrentVisibleElement = CreateNewSequenceElementFromTab(true, true);
            Condition.ShowHideKeyRow();
            Action.ShowHideActions();
            initActive = false;
        }

        public void MainWindowContentRendered()
        {
            // SE_Dialog.ExecEntry is shared static state, and until it is set,
            // UpdateAppendSendButtons treats the Dialog tab as having no element. The archive
            // lists are kept in the data folder under the dialog list file name.
            SE_Dialog.ExecEntry = Dialog_UserControl.ExecEntry;
            SE_Dialog.ExecEntry.MainWindow = Global.menuMain;
            SE_Dialog.ExecEntry.HasTextInputCheckBox = true;
            SE_Dialog.ExecEntry.HasArchivesButtons = true;
            SE_Dialog.ExecEntry.ArchivesFolder = Path.Combine(Global.dataFolderName, Constants.dialogListFileName);
        }

        public void MenuChanged(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            MyDbg.WriteLine($"MenuSequences.MenuChanged from {mci.From} to {mci.To}");
            // Rebinding here also resets the sequence selection.
            UpdateSequenceDataGrid();
        }

        private void MenuEnter(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            UpdatePsetList();
            Global.currentAssistControl = assistControl;
            EnableAssistEditing();
            // MenuLeave cleared the current element; without one the editor tabs drop every edit.
            CurrentVisibleElement = CreateNewSequenceElementFromTab(true, true);
        }

        private void MenuLeave(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            // The assist drawings are removed before the selections are cleared, because
            // GetSelectedTightening returns null once no element row is selected.
            GetSelectedTightening()?.ImageAssist?.UndrawAll();
            DataGridSequences.SelectedIndex = -1;
            DataGridSequenceElements.SelectedIndex = -1;
            Tightenings.DataGridPsets.SelectedIndex = -1;

            // With no current assist control and no element, the editor stays idle while another
            // menu is shown.
            Global.currentAssistControl = null;
            CurrentVisibleElement = null;
            
        }


        public void UpdatePsetList()
        {
            var tightenings = Global.menuTightenings.GetCurrentTighteningList();
            // When the tightenings menu has no current list, the grid gets null.
            copyOfTightenings = tightenings != null ? new List<GmTightening>(tightenings) : null;
            Tightenings.SetTighteningGridSource(copyOfTightenings);
        }

        public void UpdateColumnVisibility()
        {
        }

        public void UpdateTransferValues()
        {
            TextColor.FillCombo(Text.ColorLine1);
            TextColor.FillCombo(Text.ColorLine2);
            TextColor.FillCombo(Text.ColorLine3);
            TextColor.FillCombo(Text.ColorLine4);
            TextColor.FillCombo(Text.ColorLine5);

            // The Id value path lets SelectedValue = el.ToolId in the element grid's selection
            // handler pick the matching tool. FullName is what the combo displays.
            ElementToolsCombo.Items.Clear();
            ElementToolsCombo.DisplayMemberPath = "FullName";
            ElementToolsCombo.SelectedValuePath = "Id";

            // The Fixed condition option is shown only while fixing detection is enabled in the
            // settings menu.
            Condition.RadioFixed.Visibility = Global.menuSettings.EnableFixingDetection.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            Action.LockText_TextBox.Text = Global.settings.WrenchLockedText;

            Synonym.SynonymChanged += SynonymChanged;
            Synonym.CallSynonymChangedHandler(SynonymChanged);
        }

        void SynonymChanged(object x, SynonymChangedEventArgs args)
        {
            Condition.RadioPass.Content = Synonym.PassValue;
            Condition.RadioFail.Content = Synonym.FailValue;
        }


        public void SetToolComboSource(ObservableCollection<GmTool> tools)
        {
            ElementToolsCombo.ItemsSource = tools;
            // No tool is preselected when a controller is selected or the list is null or empty;
            // otherwise the first tool is preselected.
            ElementToolsCombo.SelectedIndex = Global.IsAnyControllerSelected() || tools == null || tools.Count <= 0 ? -1 : 0;
        }

        #region Button events

        private void SendToTool_Click(object sender, RoutedEventArgs e)
        {
            GmTool tool = GetSelectedTool();
            // A tool on a global connection needs a connected device, while a tool with another
            // connection type is sent to without one.
            if (!Global.DeviceConnected && tool != null && tool.ConnectType == ConnectionType.Global)
            {
                MyDbg.WriteLine(ConsoleColor.Red, "device not connected");
                return;
            }

            if (CurrentVisibleElement == null)
            {
                MyDbg.WriteLine(ConsoleColor.Red, "currentVisibleElement == null");
                return;
            }
            Global.ShowBusyPointer();
            var element = CurrentVisibleElement;
            // The element gets the tool chosen in the combo right before sending.
            element.ToolId = GetSelectedToolId();

            element.Send(false);
            Global.ShowNormalPointer();
        }

        private void SendSequenceToTool_Click(object sender, RoutedEventArgs e)
        {
            Global.NotYet();
        }

        private void AppendToSequence_Click(object sender, RoutedEventArgs e)
        {
            MyDebug.MyDbg.WriteLine("AppendToSequence_Click");
            // Condition and Dialog elements always need the pro license. An Action needs it unless
            // Unlock is chosen, or Lock is chosen with blank lock text: Lock with text "  " trims
            // to empty and needs none, while Disable keys needs the license.
            bool needProLicense = false;
            if (CurrentVisibleElement != null)
            {
                if (  CurrentVisibleElement.ElementType == SequenceElementType.Condition
                    || CurrentVisibleElement.ElementType == SequenceElementType.Dialog)
                {
                    needProLicense = true;
                }
                else if (CurrentVisibleElement.ElementType == SequenceElementType.Action)
                {
                    if (Action.RadioLock.IsChecked.Value)
                    {
                        if (Action.LockText_TextBox.Text.Trim() != "")
                            needProLicense = true;
                    }
                    else if (!Action.RadioUnlock.IsChecked.Value)
                        needProLicense = true;
                }
            }
            if (needProLicense && !Global.CheckPro())
                return;

            // With no element, one is built from the tab with defaults but without writing to the
            // GUI, and a tightening element takes the row selected in the psets grid. Otherwise
            // the editor's values are read into the existing element.
            if (CurrentVisibleElement == null)
            {
                MyDebug.MyDbg.WriteLine($"  currentVisibleElement == null");
                CurrentVisibleElement = CreateNewSequenceElementFromTab(true, false);
                MyDebug.MyDbg.WriteLine($"  created: {CurrentVisibleElement.ElementType}");

                if (CurrentVisibleElement.ElementType == SequenceElementType.Tightening)
                {
                    if (CurrentVisibleElement is SE_Tightening se)
                    {
                        MyDebug.MyDbg.WriteLine($"  Index: {Tightenings.DataGridPsets.SelectedIndex}");
                        se.Tightening = Tightenings.DataGridPsets.SelectedItem as GmTightening;
                        MyDebug.MyDbg.WriteLine($"  Type: {se.Tightening.tighteningType}");
                    }

                }
            }
            else
                CurrentVisibleElement.UpdateClassFromGui();

            SequenceElement element;
            // Tightening and dialog elements are copied with DeepClone and all others with Clone,
            // so the sequence receives its own element while CurrentVisibleElement stays in the
            // editor.
            if (CurrentVisibleElement is SE_Tightening se_tightening)
                element = se_tightening.DeepClone();
            else if (CurrentVisibleElement is SE_Dialog se_dialog)
                element = se_dialog.DeepClone();
            else
                element = CurrentVisibleElement.Clone();
            element.ToolId = GetSelectedToolId();

            MyDebug.MyDbg.WriteLine($"  adding: {element.ElementType}");
            // AddSequenceElement may drop the element at the element limit, but the grid refresh
            // and indent still run.
            AddSequenceElement(element);
            UpdateSequenceDataGrid(true);
            // scroll new entry into view
            DataGridSequenceElements.ScrollIntoView(element);
            UpdateIndent();
        }
        #endregion

        #region Main window

        public int GetSelectedToolId()
        {
            GmTool tool = GetSelectedTool();
            if (tool == null)
            {
                // 0 means no tool is chosen in the combo.
                return 0;
            }
            return tool.Id;
        }

        private GmTool GetSelectedTool()
        {
            if (Global.menuSequences == null)
                return null;
            return Global.menuSequences.ElementToolsCombo.SelectedItem as GmTool;
        }
        private SequenceElement CreateNewSequenceElementFromTab(bool setToDefault, bool updateGui)
        {
            SequenceElement element = null;
            switch (GetCurrentTab())
            {
                case SequenceElementType.Tightening:
                    element = new SE_Tightening();
                    break;
                case SequenceElementType.Action:
                    element = new SE_Action();
                    break;
                case SequenceElementType.Wait:
                    element = new SE_Wait();
                    break;
                case SequenceElementType.Text:
                    element = new SE_Text();
                    break;
                case SequenceElementType.Condition:
                    element = new SE_Condition();
                    break;
                case SequenceElementType.Dialog:
                    element = new SE_Dialog();
                    break;
            }

            // Defaults are written to the element first, so updateGui then shows those defaults in
            // the tab. An undefined tab yields null.
            if (element != null && setToDefault)
                element.SetToDefault();

            if (element != null && updateGui)
                element.UpdateGuiFromClass();

            return (element);
        }

        public SequenceElementType GetCurrentTab()
        {
            TabItem tabItem = ElementTypeTabs.SelectedItem as TabItem;
            if (tabItem == null)
                return SequenceElementType.Undefined;

            // Each tab's Tag holds the SequenceElementType that the tab edits.
            return (SequenceElementType)tabItem.Tag;
        }


        private void ElementTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;

            // SelectionChanged bubbles up from selectors nested in the tabs, such as combos and
            // grids, so only the tab control's own change switches the element type.
            if (e.OriginalSource != ElementTypeTabs)
                return;

            UpdateAppendSendButtons();
            // A selected element row would keep the editor in edit mode. Clearing it and creating
            // a default element of the new type starts a new element instead.
            DataGridSequenceElements.SelectedIndex = -1;
            CurrentVisibleElement = CreateNewSequenceElementFromTab(true, true);
            Global.menuDevices.EnableDisableElementToolsCombo();
            // The assistant is handed a fresh tightening whose assist entry is marked used, not a
            // tightening taken from any sequence.
            GmTightening g = new GmTightening();
            g.BatchSize = 5;
            g.ImageAssist = new AssistEntry();
            g.ImageAssist.IsUsed = true;
            assistControl.AssistantUserControl.TighteningSelectionChangedForImageAssistant(g, true);
            EnableAssistEditing();
        }

        private void EnableAssistEditing()
        {
            if (assistControl == null)
                return;
            var tabItem = ElementTypeTabs.SelectedItem as TabItem;
            if (tabItem == null)
                return;
            // Marker editing and assistant options are offered only on the Dialog tab. On that
            // tab, with no element row selected, an overlay note is shown.
            bool isDialog = ((SequenceElementType)tabItem.Tag) == SequenceElementType.Dialog;
            assistControl.OptionsVisible = isDialog;
            assistControl.MarkerEditable = isDialog;
            SequenceElement se = GetSelectedSequenceElement();
            assistControl.OverlayText = isDialog && se == null ? Global.GetLoc("Sequences_InSequenceOnly") : null;
        }

        private void ElementToolsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SequenceElement currElement = CurrentVisibleElement;
            if (currElement == null)
                return;
            GmTool tool = ElementToolsCombo.SelectedItem as GmTool;
            if (tool == null)
                return;
            // Changing the tool retags the element being edited, and the buttons are refreshed
            // because Send depends on the tool.
            currElement.ToolId = tool.Id;
            UpdateAppendSendButtons();
        }

        public void UpdateIndent()
        {
            // Each If indents the elements after it by 5 more, and each EndIf takes 5 off before
            // its own row is set, so it lines up outside its block. For If, Wait, EndIf, Text, the
            // Wait gets 5 and the EndIf and Text get 0; an unmatched EndIf stays at 0.
            int indent = 0;
            Sequence seq = Global.currentSequence;
            if (seq == null)
                return;

            foreach (var el in seq.ElementList)
            {
                if (el.ElementType == SequenceElementType.Condition)
                {
                    SE_Condition condition = el as SE_Condition;
                    if (condition.CondType == SE_Condition.ConditionType.If)
                    {
                        indent += 5;
                        continue;
                    }
                    else if (condition.CondType == SE_Condition.ConditionType.EndIf)
                    {
                        indent -= 5;
                        if (indent < 0)
                            indent = 0;
                    }
                }
                el.IndentSize = indent;
            }
        }

        #endregion
        #region Bottom Part - Edit Element

        private void SetEditElementTitle(string text)
        {
            MyDbg.WriteLine("SetEditElementTitle(" + text.Crlf() + ")");
            TabsString = text;
        }

        private void TabControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TabControl tc = sender as TabControl;
            UpdateColumnWidths(tc);
        }

        private void UpdateColumnWidths(TabControl tabControl)
        {
            // Both widths are star sizes, so the tabs and the title share the row by ratio. Tabs
            // wanting 420 give 400*, and a title measuring 200 gives 200*, a 2:1 split.
            double width = tabControl.Items.Cast<TabItem>().Sum(t => t.DesiredSize.Width);
            width -= 20;
            TabsColumnWidth = new GridLength(width, GridUnitType.Star);
            TextColumnWidth = new GridLength(Misc.MeasureString(Global.menuMain, TabsString), GridUnitType.Star);
        }

        private void ShowEditElementTitle()
        {
        }

        #endregion

        #region ImagePanel

        private void ImagePanelBigSmall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void ShrinkImagePanel_Click(object sender, RoutedEventArgs e)
        {
            // The panel buttons only pass the request on to the image assistant.
            assistControl.Shrink();
        }

        private void ExpandImagePanel_Click(object sender, RoutedEventArgs e)
        {
            assistControl.Expand();
        }

        private void HideImagePanel_Click(object sender, RoutedEventArgs e)
        {
            assistControl.Hide();
        }

        public void UpdateAssistantVisibility()
        {
        }



        #endregion

        #region Sequence Grid Stuff

        private void SequenceOptions_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            // The options TextBlock opens its own context menu on a left click.
            tb.ContextMenu.Open(tb);

        }

        private void ExportSequences_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.CheckPro())
                return;

            string what = "Sequence-List";
            string filename = FileDialog.GetFileNameFromDialogSave($"Save {what}", FileDialog.StdSuffix.Xml, what);
            // A null file name means the dialog was cancelled.
            if (filename == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }
            Misc.ShowBusyPointer();

            // Only sequences with UserCanSelect are exported. Tool serial, type and name go into the
            // file so that ImportSequences_Click can find or create the tool on another PC.
            Global.sequenceRepository.observableSequenceList.ForEach(s => Global.sequenceElementRepository.UpdateExtendedData(s.ElementList));
            Global.sequenceRepository.SaveList(new ObservableCollection<Sequence>(from s in Global.sequenceRepository.observableSequenceList where s.UserCanSelect select s), filename);
            Misc.ShowNormalPointer();
        }

        private void ImportSequences_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.CheckPro())
                return;

            string what = "Sequence-List";
            string filename = FileDialog.GetFileNameFromDialogLoad($"Load {what}", FileDialog.StdSuffix.Xml, what);
            if (filename == null)
            {
                MyDbg.WriteLine("aborted");
                return;
            }
            Misc.ShowBusyPointer();

            var previousList = Global.sequenceRepository.observableSequenceList;
            // LoadList replaces observableSequenceList, so the previous list reference is kept
            // above in order to restore it.
            bool success = Global.sequenceRepository.LoadList(filename);
            if (!success)
            {
                // LoadList leaves an empty list after a failure; the shown sequences stay the stored ones.
                Global.sequenceRepository.observableSequenceList = previousList;
                Misc.ShowNormalPointer();
                return;
            }

            // Each imported element is matched to a local tool by its serial number when that
            // number is known here, or else kept as it is if its tool id exists. Otherwise a tool
            // is rebuilt from the type, unit, serial, id and name stored in the file, and it is
            // added only if the user agrees.
            foreach (var seq in Global.sequenceRepository.observableSequenceList)
                foreach (var element in seq.ElementList)
                {
                    SE_Tightening se_tightening = element as SE_Tightening;
                    // Tightening elements take the unit of their tightening, and all other
                    // elements take the GUI unit.
                    GmUnit unit = se_tightening != null ? se_tightening.Tightening.Unit : Global.settings.GuiUnit;
                    if ((element.ToolSerNum != null && element.ToolSerNum > 0))
                    {
                        int id = Global.gmToolRepository.GetToolId(element.ToolSerNum);
                        // An unknown serial number falls through to rebuilding the tool.
                        if (id == 0)
                        {
                        }
                        else
                        {
                            element.ToolId = id;
                            continue;
                        }
                    }
                    else if (Global.gmToolRepository.GetTool(element.ToolId) != null)
                        continue;

                    GmTool tool = new GmTool(element.ToolType, unit, element.ToolSerNum);
                    tool.Id = element.ToolId;
                    tool.Name = element.ToolName;
                    if (MsgBox.ShowQuestion(Global.GetLoc("Sequences_Req_ToolUndefined", tool.TypeString, tool.SerNum)) == MessageBoxResult.Yes)
                    {
                        Global.gmToolRepository.observableGmToolList.Add(tool);
                    }


                }
            UpdateSequenceDataGrid();
            DataGridSequences.SelectedIndex = -1;

            Misc.ShowNormalPointer();
        }


        private void DeleteAllSequences_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.SureToRemoveMultipleEntries())
                return;
            // The whole sequence list is cleared after a single confirmation.
            Global.sequenceRepository.observableSequenceList.Clear();
            UpdateSequenceDataGrid();
        }

        private void VisibleInExecution_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // Unchecking needs an active pro license; without one, the box is checked again. In
            // both cases the sequence is flagged as changed.
            if (cb.IsChecked == false)
            {
                if (!Global.ProLicenseIsActive(true)) 
                    cb.IsChecked = true; 
            }
            Global.currentSequence.VisibleInExecutionChanged = true;
        }

        private void DataGridSequenceElements_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dg = sender as DataGrid;
            Type t = dg.InputHitTest(e.GetPosition(dg)).GetType();
            // A click whose hit element is the ScrollViewer itself, not a row or cell, clears the
            // selection, so the editor returns to new-element mode.
            if (t == typeof(ScrollViewer))
                dg.SelectedIndex = -1;
        }

        private void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            DataGridHelper.UpdateContextItems(DataGridSequences);
            DataGridSequences.ContextMenu.Open(sender as FrameworkElement);
        }

        private void SequenceElements_ButtonDown(object sender, RoutedEventArgs e)
        {
            DataGridSequenceElements.ContextMenu.Open(DataGridSequenceElements);
        }

        #endregion
        #region Sequences List

        private void SequenceElements_DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Global.currentSequence == null)
                return;
            // A row mover is built for each key press over the current sequence's list. Keys it
            // handles are marked handled, so the grid does not act on them as well.
            DataGridRowMover<SequenceElement> rowMover = new DataGridRowMover<SequenceElement>(DataGridSequenceElements, Global.currentSequence.ElementList,
                                                                                               RowMoverAction, SetClipboardData, GetClipboardData);
            e.Handled = rowMover.MoveRow(e.Key, Keyboard.Modifiers);
        }
        #endregion
        #region Sequence Elements List

        private void MoveRow_Click(object sender, RoutedEventArgs e)
        {
            DataGridRowMover<SequenceElement> rowMover = new DataGridRowMover<SequenceElement>(DataGridSequenceElements, Global.currentSequence.ElementList, RowMoverAction,
                                                                                                SetClipboardData, GetClipboardData);
            // Moving rows changes the selection; detaching the handler keeps the editor from
            // reloading the element and switching tabs during the move. The button's Look (ToTop, Up,
            // Down, ToBottom, Copy, Cut, Paste) picks the action.
            DataGridSequenceElements.SelectedCellsChanged -= DataGridSequenceElements_SelectedCellsChanged;
            e.Handled = rowMover.MoveRow(sender as Button);
            DataGridSequenceElements.SelectedCellsChanged += DataGridSequenceElements_SelectedCellsChanged;

        }
        private bool SetClipboardData(SequenceElement element)
        {
            // Elements travel through the clipboard as serialized text under a custom format name.
            // If serialization yields nothing, the clipboard is left untouched and false is
            // returned.
            string data = Serializer.Serialize(element);
            if (string.IsNullOrEmpty(data))
                return false;
            Clipboard.SetData("CheckMaster.SequenceElement", data);
            // A successful copy or cut makes Paste available.
            PasteButtonEnabled = true;
            return true;
        }
        private SequenceElement GetClipboardData()
        {
            string data = Clipboard.GetData("CheckMaster.SequenceElement") as string;
            // With no text under that format, it beeps and returns null, so nothing is pasted.
            if (string.IsNullOrEmpty(data))
            {
                Misc.BeepPointer();
                return null;
            }
            return Serializer.Deserialize<SequenceElement>(data);
        }

        /// <summary>
        /// The result of GetSequenceElementListType: which tool family a sequence's elements belong
        /// to.
        /// </summary>
        public enum SequenceElementListType { Unspecific, Standard, Controller }

        #endregion

        #region Control Sequences

        private bool _pasteButtonEnabled;
        public bool PasteButtonEnabled
        {
            get { return _pasteButtonEnabled; }
            private set { _pasteButtonEnabled = value; NotifyPropertyChanged(); }
        }
        #endregion

        #region Helper

        private void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.SignedNumberOnly(sender, e);
        }

        internal GmTightening GetSelectedTightening()
        {
            var element = GetSelectedSequenceElement();
            // Dialog elements carry a tightening as well, so the assistant works with both element
            // types.
            if (element is SE_Tightening seTight)
                return seTight.Tightening;
            if (element is SE_Dialog seDialog)
                return seDialog.Tightening;
            return null;
        }

        #endregion

        private void RemoveElement_Click(object sender, RoutedEventArgs e)
        {
            SequenceElement el = GetSelectedSequenceElement();
            if (el == null)
                return;

            // The remaining elements are then renumbered 1..n, so removing number 2 of 1, 2, 3
            // leaves 1, 2. Indents are recomputed because an If or EndIf may have been removed.
            Global.currentSequence.ElementList.Remove(el);
            // The removed element's assist image is deleted as well.
            DeleteAssistImageFromSequenceElement(el);
            Global.currentSequence.Entries = 0;

            DataGridSequenceElements.SelectedIndex = -1;
            RenumberElements();
            UpdateElementsGrid(Global.currentSequence);
            UpdateRemoveAllElementsButton();
            UpdateIndent();
            UpdateSequenceDataGrid(true);
        }

        private void RemoveAllElements_Click(object sender, RoutedEventArgs e)
        {
            if (Global.currentSequence == null)
                return;
            if (!Global.SureToRemoveMultipleEntries())
                return;

            // Images are deleted while the elements are still in the list, because after Clear
            // they can no longer be reached here.
            Global.currentSequence.ElementList.ForEach(a => DeleteAssistImageFromSequenceElement(a));
            Global.currentSequence.ElementList.Clear();
            Global.currentSequence.Entries = 0;

            DataGridSequenceElements.SelectedIndex = -1;
            UpdateElementsGrid(Global.currentSequence);
            UpdateSequenceDataGrid(true);
            UpdateRemoveAllElementsButton();
        }

        private void DeleteAssistImageFromSequenceElement(SequenceElement se)
        {
            if (se is SE_Tightening)
            {
                (se as SE_Tightening).Tightening?.ImageAssist?.DeleteImage();
            }
            if (se is SE_Dialog)
            {
                (se as SE_Dialog).Tightening?.ImageAssist?.DeleteImage();
            }
        }

        private void RenumberElements()
        {
            // Numbers follow list order starting at 1, whereas AddSequenceElement continues from
            // the highest number.
            for (int i = 0; i < Global.currentSequence.ElementList.Count; i++)
                Global.currentSequence.ElementList[i].Number = i + 1;
        }

        private void UpdateRemoveAllElementsButton()
        {
            // Remove all is enabled only while the element grid shows at least one row.
            RemoveAllElements_Button.IsEnabled = DataGridSequenceElements.Items != null && DataGridSequenceElements.Items.Count > 0;
        }

        public void UpdateAppendSendButtons()
        {
            string tooltipText;

            bool haveSeq = GetSelectedSequence() != null;
            bool haveRowElement = GetSelectedSequenceElement() != null;

            bool haveTabElement = false, haveSendableElement = false;

            GmToolRepository rep = Global.menuTools.GetCurrentToolRepository();
            // A null repository makes the lifted comparison false, so no tool counts as available.
            bool isToolAvail = rep?.observableGmToolList.Count > 0 && ElementToolsCombo.SelectedIndex >= 0;
            GmTool tool = ElementToolsCombo.SelectedItem as GmTool;
            bool needProLicense = false;
            tooltipText = Global.GetLoc("Sequences_Misc_Append_TT");
            // Each tab decides whether it holds something to append and whether that can be sent.
            // Wait, Condition and Dialog never become sendable here, and an Action is sendable
            // only with one of its five action radios checked.
            switch (GetCurrentTab())
            {
                case SequenceElementType.Tightening:
                    haveTabElement = haveSendableElement = Tightenings.GetSelectedTightening() != null;
                    break;
                case SequenceElementType.Wait:
                    haveTabElement = Wait.WaitElementSelected();
                    break;
                case SequenceElementType.Text:
                    haveTabElement = haveSendableElement = Text.TextElementSelected();
                    break;
                case SequenceElementType.Condition:
                    needProLicense = true;
                    haveTabElement = true;  // it's always selected with its default values already
                    break;
                case SequenceElementType.Dialog:
                    needProLicense = true;
                    haveTabElement = !string.IsNullOrEmpty(SE_Dialog.ExecEntry?.Text);
                    break;
                case SequenceElementType.Action:
                    haveTabElement = true;
                    if (Action.RadioLock.IsChecked.Value || Action.RadioUnlock.IsChecked.Value ||
                        Action.RadioDisableKeys.IsChecked.Value || Action.RadioEnableKeys.IsChecked.Value ||
                        Action.RadioClear.IsChecked.Value)
                        haveSendableElement = true;
                    break;
            }
            // Append needs a sequence, tab content, a tool, no selected element row, and the pro
            // license where required. A selected row means an existing element is being edited.
            if (haveSeq && haveTabElement && isToolAvail && !haveRowElement && (!needProLicense || Global.ProLicenseIsActive(false)))
                AppendToSequence_Button.IsEnabled = true;
            else
                AppendToSequence_Button.IsEnabled = false;
            // The tooltip gets one bullet line for each unmet condition.
            if (!haveSeq)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_Append_NoSeq_TT")}";
            if (haveRowElement)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_ElementToEditSelected")}";
            if (!isToolAvail)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_Send_NoTool_TT")}";
            if (!haveTabElement)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_NoElement_TT")}";
            if (needProLicense && !Global.ProLicenseIsActive(false))
                tooltipText += $"\n● {LicenseIdentifier.GetLicenseRequiredText(LicenseIdentifier.IdentifierNumber.GuideMasterPro)}";
            AppendToSequence_Button.ToolTip = tooltipText;

            tooltipText = Global.GetLoc("Sequences_Misc_Send_TT");
            // Send needs a sendable element and a tool, plus either a connected device or a tool
            // that is not on a global connection, plus the license where required.
            if (haveSendableElement && isToolAvail
                && (Global.DeviceConnected || (tool != null && tool.ConnectType != ConnectionType.Global))
                && (!needProLicense || Global.ProLicenseIsActive(false)))
                SendToToolButton.IsEnabled = true;
            else
                SendToToolButton.IsEnabled = false;

            if (!Global.DeviceConnected && (tool != null && tool.ConnectType == ConnectionType.Global))
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_NoConnection_TT")}";
            if (!isToolAvail)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_Send_NoTool_TT")}";
            if (!haveSendableElement)
                tooltipText += $"\n● {Global.GetLoc("Sequences_Misc_NoElement_TT")}";
            if (needProLicense && !Global.ProLicenseIsActive(false))
                tooltipText += $"\n● {LicenseIdentifier.GetLicenseRequiredText(LicenseIdentifier.IdentifierNumber.GuideMasterPro)}";
            SendToToolButton.ToolTip = tooltipText;
        }
    }
}
