/*
 * Describes one user-defined execution parameter: an id, a name, a character range and visibility
 * and clear flags that are XML-serialized, plus WPF controls that are not. After deserialization,
 * AddObjects must run before the repository places the label, hint text box, context-menu item and
 * combo item into its views. Setters ignore unchanged values, raise PropertyChanged, and push name
 * or required-state changes into whichever controls already exist. Typed text goes back into
 * Content and is reported to the repository, and menu clicks change IsVisible, which raises a
 * static event the repository listens to.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using HintTextBox = SolteLor.HintTextBox;

namespace GuideMaster
{
    [Serializable]
    public class ExecutionParam : System.ComponentModel.INotifyPropertyChanged
    {


        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Nothing happens without a subscriber: the event is raised and the main menu's save is
        /// activated only when PropertyChanged has a handler.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                GuideMaster.Global.menuMain.ActivateSave(); // this is a bit lousy, but we need it now

            }
        }


        #region fields

        private int _id;
        private string _name;
        private int _minChars;
        private int _maxChars;
        private bool _isVisible;
        private bool _clearAfterMeasure;

        #endregion


        #region properties

        public int Id
        {
            get => _id;
            set
            {
                if (value == _id)
                    return;
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        /// <summary>
        /// The GUI is updated before notifying, so the label shows "Name:" and the menu and combo
        /// items show the new name by the time listeners run.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                UpdateNameInGui();
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Chars and IsRequired are both derived from MinChars, so they are announced too, and
        /// UpdateRequired refreshes the box's hint, tooltip and colour.
        /// </summary>
        public int MinChars
        {
            get => _minChars;
            set
            {
                if (value == _minChars)
                    return;
                _minChars = value;
                NotifyPropertyChanged("MinChars");
                NotifyPropertyChanged("Chars");
                NotifyPropertyChanged("IsRequired");
                UpdateRequired();
            }
        }
        public int MaxChars
        {
            get => _maxChars;
            set
            {
                if (value == _maxChars)
                    return;
                _maxChars = value;
                NotifyPropertyChanged("MaxChars");
                NotifyPropertyChanged("Chars");
            }
        }

        /// <summary>
        /// With MinChars 0 and MaxChars 20 this gives "20"; with MinChars 3 and MaxChars 20 it
        /// gives "3-20".
        /// </summary>
        public string Chars => MinChars == 0 ? MaxChars.ToString() : Chars0;
        private string Chars0 => string.Format("{0}-{1}", MinChars, MaxChars);

        /// <summary>
        /// Derived only from MinChars; the setter discards its value, so a value read from XML has
        /// no effect.
        /// </summary>
        public bool IsRequired
        {
            get => MinChars > 0;
            set { } // just not to get xml error - need it?
        }
        /// <summary>
        /// Raises the instance notification and then the static IsVisibleChanged with this instance
        /// as sender.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
                IsVisibleChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Static, so a single subscription receives changes from every ExecutionParam instance.
        /// </summary>
        public static event EventHandler<EventArgs> IsVisibleChanged;
        public bool ClearAfterMeasure
        {
            get => _clearAfterMeasure;
            set
            {
                if (value == _clearAfterMeasure)
                    return;
                _clearAfterMeasure = value;
                NotifyPropertyChanged("ClearAfterMeasure");
            }
        }

        #region nonpermanentObjects

        /// <summary>
        /// Members marked XmlIgnore are not saved; Content holds the typed value and the controls
        /// are recreated by AddObjects.
        /// </summary>
        [XmlIgnore]
        public string? Content { get; set; }

        [XmlIgnore]
        public TextBlock? TxtBlock { get; set; }

        [XmlIgnore]
        public HintTextBox? TxtBox { get; set; }

        [XmlIgnore]
        public DataGridTextColumn? TxtColumnDatabase { get; set; }

        [XmlIgnore]
        public DataGridTextColumn? TxtColumnOffline { get; set; }

        [XmlIgnore]
        public MenuItem? ContextMenuItem { get; set; }

        [XmlIgnore]
        public ComboBoxItem? DatabaseComboBoxItem { get; set; }

        #endregion
        #endregion


        #region constructors

        /// <summary>
        /// XmlSerializer uses this constructor for each loaded item, so it runs against the
        /// repository's current list before the XML values overwrite Id, Name and the rest. A
        /// negative free id throws IndexOutOfRangeException. New parameters start optional, with
        /// MinChars 0 and MaxChars 20.
        /// </summary>
        public ExecutionParam()
        {
            Id = GuideMaster.Global.executionParamRepository.GetFreeId();
            if (_id < 0)
                throw new IndexOutOfRangeException();

            Content = "";
            Name = GuideMaster.Global.GetLoc("Misc_Unnamed");
            MaxChars = 20;
        }
        /// <summary>
        /// An id outside 0..maxExecutionParameters-1 returns at once, leaving every field at its
        /// default.
        /// </summary>
        public ExecutionParam(int id, string name, string content)
        {
            if ((id < 0) || (id >= Constants.maxExecutionParameters)) return;
            Id = id;
            Content = content;
            Name = name;
        }

        #endregion
        #region public methods

        /// <summary>
        /// Builds every control for this parameter. TxtBox must exist before UpdateRequired runs,
        /// because that method returns early without it. The box's Tag and the menu item's Tag both
        /// carry Id, which the event handlers use to find the parameter again.
        /// </summary>
        public void AddObjects()
        {
            try
            {
                this.TxtBlock = new System.Windows.Controls.TextBlock();
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine("new TextBlock() exception");
                throw;
            }

            this.TxtBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            this.TxtBlock.Margin = new System.Windows.Thickness(4,4,4,4);
            this.TxtBlock.Text = this.Name + ":";
            this.TxtBlock.Foreground = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ProOptionBrush"];

            this.TxtBox = new HintTextBox();
            this.TxtBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.TxtBox.MaxLength = MaxChars;
            this.TxtBox.Margin = new System.Windows.Thickness(4, 4, 4, 4);
            // A WPF element name may hold only identifier characters, so the name is reduced to
            // letters.
            this.TxtBox.Name = LettersOnly(this.Name);
            this.TxtBox.Text = this.Content;
            this.TxtBox.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["TextBoxBig"];

            this.TxtBox.TextChanged += TextChangedHandler;
            this.TxtBox.Tag = Id;

            UpdateRequired();

            // create context menu paramater for settings grid
            ContextMenuItem = new System.Windows.Controls.MenuItem();
            ContextMenuItem.Header = Name;
            ContextMenuItem.IsCheckable = true;
            ContextMenuItem.StaysOpenOnClick = true;
            ContextMenuItem.Foreground = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ProOptionBrush"];
            ContextMenuItem.Padding = new System.Windows.Thickness(4, -4, 0, 0);
            ContextMenuItem.Margin = new System.Windows.Thickness(4);
            ContextMenuItem.Click += ContentClicked;
            ContextMenuItem.Tag = Id;

            // create item for database filter ComboBox
            DatabaseComboBoxItem = new System.Windows.Controls.ComboBoxItem();
            DatabaseComboBoxItem.Content = this.Name;
            DatabaseComboBoxItem.Foreground = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ProOptionBrush"];
        }

        /// <summary>
        /// Each control is null-checked because the Name setter calls this before AddObjects has
        /// run, for example during construction or deserialization.
        /// </summary>
        public void UpdateNameInGui()
        {
            if (TxtBlock != null)
                TxtBlock.Text = this.Name + ":";
            if (ContextMenuItem != null)
                ContextMenuItem.Header = Name;
            if (DatabaseComboBoxItem != null)
                DatabaseComboBoxItem.Content = Name;
        }

        /// <summary>
        /// Assumes AddObjects has created ContextMenuItem. ContentClicked is detached while
        /// IsChecked is set and then reattached.
        /// </summary>
        public void SetContextMenuItemIsCheckedSave(bool check)
        {
            ContextMenuItem.Click -= ContentClicked;
            ContextMenuItem.IsChecked = check;
            ContextMenuItem.Click += ContentClicked;
        }

        #endregion 


        #region private Methods

        /// <summary>
        /// Does nothing until TxtBox exists. Required fields get a warning hint that ignores spaces
        /// and a tooltip showing the range; optional ones show only the maximum. For example, with
        /// MinChars 3 and the text "ab", the text is coloured red.
        /// </summary>
        private void UpdateRequired()
        {
            if (TxtBox == null)
                return;

            MyDebug.MyDbg.WriteLine(string.Format("UpdateRequired: {0} {1}", Id, IsRequired));

            if (IsRequired)
            {
                TxtBox.HintText = Global.GetLoc("Settings_CustomFields_Required");
                TxtBox.HintWarning = true;
                TxtBox.HintIgnoreSpaces = true;
                TxtBox.ToolTip = string.Format("{0}, {1} ({2}-{3} {4})", Global.GetLoc("Transfer_Online_Values_TT", Id), Global.GetLoc("Settings_CustomFields_Required"), MinChars, MaxChars, Global.GetLoc("Settings_CustomFields_Characters"));
            }
            else
            {
                TxtBox.HintText = "";
                TxtBox.ToolTip = string.Format("{0} ({1} {2} {3})", Global.GetLoc("Transfer_Online_Values_TT", Id), Global.GetLoc("Settings_CustomFields_Max"), MaxChars, Global.GetLoc("Settings_CustomFields_Characters"));
            }
            TxtBox.Foreground = IsRequired && TxtBox.Text.Length < MinChars ? Brushes.Red : Brushes.Black;
        }
        /// <summary>
        /// Keeps only characters for which char.IsLetter is true, so "Order No. 2" becomes
        /// "OrderNo".
        /// </summary>
        private string LettersOnly(string s)
        {
            string letters = "";
            foreach (char c in s)
            {
                if (char.IsLetter(c))
                    letters += c.ToString();
            }
            return letters;
        }

        #endregion


        #region events

        /// <summary>
        /// Without Pro, any non-empty text is cleared. That clearing raises this handler again with
        /// empty text, which passes the check. The parameter is looked up in the repository list by
        /// the box's Tag, and its Content is updated before the repository raises TextChanged.
        /// </summary>
        private void TextChangedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox? target = (System.Windows.Controls.TextBox)sender;

            if (target.Text != "" && !Global.CheckPro())
            {
                target.Text = "";
                return;
            }

            int id = (int)target.Tag;
            ExecutionParam param = Global.executionParamRepository.observableParamList.FirstOrDefault(p => p.Id == id);
            if (param == null)
                return;
            param.Content = target.Text;

            target.Foreground = IsRequired && target.Text.Length < MinChars ? Brushes.Red : Brushes.Black;

            Global.executionParamRepository.HandleTextChanged(param);
        }

        /// <summary>
        /// Setting IsVisible already triggers UpdateVisibility through the static event when the
        /// value changes; the explicit call here also runs when it does not.
        /// </summary>
        private void ContentClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem? target = (System.Windows.Controls.MenuItem)sender;
            int id = (int)target.Tag;

            ExecutionParam param = Global.executionParamRepository.observableParamList.FirstOrDefault(p => p.Id == id);
            if (param == null)
                return;

            param.IsVisible = (bool)target.IsChecked;
            Global.executionParamRepository.UpdateVisibility();
        }

        #endregion


    }
}
