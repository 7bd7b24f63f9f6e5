/*
 * Bindable, XML-serializable description of one user dialog: the icon type, the text, and whether
 * a result text box is shown. It also holds the runtime state needed to show that dialog in a
 * MsgBox. The image, text and result-box setters raise PropertyChanged and also invoke
 * SomethingChanged, while XmlIgnore properties carry per-run state such as the result, the assist
 * grid and the window whose dispatcher is used. Showing wraps an ExecDialog bound to this entry in
 * a new MsgBox. MainWindow must be set before any show or close call, and the box field allows
 * only one open box per entry.
 */
using MyDebug;
using MsgBoxDialog;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace SolteLor.ExecutionDialog
{
    [Serializable]
    public class ExecutionDialogEntry : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }



        MessageBoxImage _mboxImage;
        string _text;
        bool _showResultTextBox;

        bool _hasAssistImage;
        ImageSource _assistImageSource;
        string _textToolTip;
        bool _hasTextInputCheckBox;
        bool _hasArchivesButtons;
        string _resultText;

        public MessageBoxImage MboxImage
        {
            get { return _mboxImage; }
            set
            {
                if (value != _mboxImage)
                {
                    _mboxImage = value;
                    NotifyPropertyChanged("MboxImage");
                    // MboxImageText and MboxImageSource are computed from MboxImage, so their
                    // change is announced here to make bindings refresh.
                    NotifyPropertyChanged("MboxImageText");
                    NotifyPropertyChanged("MboxImageSource");
                    SomethingChanged?.Invoke(this);
                }
            }
        }
        public string Text
        {
            get { return _text; }
            set
            {
                if (value != _text)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                    SomethingChanged?.Invoke(this);
                }
            }
        }
        public bool ShowResultTextBox
        {
            get { return _showResultTextBox; }
            set
            {
                if (value != _showResultTextBox)
                {
                    _showResultTextBox = value;
                    NotifyPropertyChanged("ShowResultTextBox");
                    SomethingChanged?.Invoke(this);
                }
            }
        }

        public string MboxImageText
        {
            get
            {
                return UC_EditDialog.GetName(MboxImage);
            }
        }
        public ImageSource MboxImageSource
        {
            get
            {
                return GetSource(MboxImage);
            }
        }
        /// <summary>
        /// Invoked only by the MboxImage, Text and ShowResultTextBox setters, after
        /// PropertyChanged.
        /// </summary>
        [XmlIgnore]
        public Action<ExecutionDialogEntry> SomethingChanged { get; set; } // called when one string prpoerty was changedL to sqve them ansychronicaly

        [XmlIgnore]
        public Window MainWindow { get; set; }

        public bool HasAssistImage
        {
            get { return _hasAssistImage; }
            set
            {
                if (value != _hasAssistImage)
                {
                    _hasAssistImage = value;
                    NotifyPropertyChanged("HasAssistImage");
                }
            }
        }
        public ImageSource AssistImageSource
        {
            get { return _assistImageSource; }
            set
            {
                if (value != _assistImageSource)
                {
                    _assistImageSource = value;
                    NotifyPropertyChanged("AssistImageSource");
                }
            }
        }

        [XmlIgnore]
        public string TextToolTip
        {
            get { return _textToolTip; }
            set
            {
                if (value != _textToolTip)
                {
                    _textToolTip = value;
                    NotifyPropertyChanged("TextToolTip");
                }
            }
        }

        [XmlIgnore]
        public bool HasTextInputCheckBox
        {
            get { return _hasTextInputCheckBox; }
            set
            {
                if (value != _hasTextInputCheckBox)
                {
                    _hasTextInputCheckBox = value;
                    NotifyPropertyChanged("HasTextInputCheckBox");
                }
            }
        }
        [XmlIgnore]
        public bool HasArchivesButtons
        {
            get { return _hasArchivesButtons; }
            set
            {
                if (value != _hasArchivesButtons)
                {
                    _hasArchivesButtons = value;
                    NotifyPropertyChanged("HasArchivesButtons");
                }
            }
        }
        
        [XmlIgnore]
        public string ResultText
        {
            get { return _resultText; }
            set
            {
                if (value != _resultText)
                {
                    _resultText = value;
                    NotifyPropertyChanged("ResultText");
                }
            }
        }

        /// <summary>
        /// Only spaces, line feeds and carriage returns are stripped; tabs stay.
        /// </summary>
        public static readonly char[] TrimChars = new char[] { ' ', '\n', '\r' };

        public string ResultTextTrimmed
        {
            get
            {
                if (!ShowResultTextBox)
                {
                    return "";
                }
                // For example, "  42\r\n" becomes "42". When the result box is hidden, the result
                // is "" whatever ResultText holds.
                return ResultText.Trim(TrimChars);
            }
        }

        [XmlIgnore]
        public Grid AssistGrid { get; private set; }

        [XmlIgnore]
        public Func<string, string> HandlePercentEntries { get; set; }

        [XmlIgnore]
        public object Tag { get; set; }

        [XmlIgnore]
        public string ArchivesFolder { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; defaults are applied first and then
        /// overwritten by the deserialized values.
        /// </summary>
        public ExecutionDialogEntry()
        {
            SetToDefaults();
        }

        /// <summary>
        /// Compares only the three values that SetToDefaults resets; assist image settings and
        /// runtime properties are ignored.
        /// </summary>
        public bool HasSameValues(ExecutionDialogEntry entry)
        {
            if (entry.Text != Text)
            {
                return false;
            }
            if (entry.MboxImage != MboxImage)
            {
                return false;
            }
            if (entry.ShowResultTextBox != ShowResultTextBox)
            {
                return false;
            }
            return true;
        }

        public void SetToDefaults()
        {
            Text = "";
            MboxImage = MessageBoxImage.None;
            ShowResultTextBox = false;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until IntShow has run on MainWindow's thread. closeAction is
        /// wired through Closed to the box's CalledOnClose and runs when the box closes.
        /// </summary>
        public void ShowAsync(Action closeAction, Window parentWindow = null)
        {
            MainWindow.Dispatcher.Invoke(() =>
            {
                IntShow(closeAction, parentWindow);
            }, DispatcherPriority.Background);
        }
        /// <summary>
        /// Does nothing when no box is open. The field is cleared after the dispatcher call, so a
        /// later show can open a new box.
        /// </summary>
        public void CloseAsync()
        {
            if (box != null)
            {
                MainWindow.Dispatcher.Invoke(() =>
                {
                    box.Close();
                }, DispatcherPriority.Background);
                box = null;
            }
        }

        /// <summary>
        /// Runs IntShow directly when already on MainWindow's thread; otherwise it marshals the
        /// call to that thread.
        /// </summary>
        public void Show()
        {
            if (MainWindow.Dispatcher.CheckAccess())
            {
                IntShow();
            }
            else
            {
                MainWindow.Dispatcher.Invoke(() =>
                {
                    IntShow();
                }, DispatcherPriority.Background);
            }
            // Clearing box after the show returns lets the next Show create a fresh box.
            box = null;
        }

        /// <summary>
        /// The currently open MsgBox, or null; IntShow refuses to open a second one while this is
        /// set.
        /// </summary>
        MsgBox box;
        /// <summary>
        /// Stored by IntShow for an asynchronous show and run once by Closed.
        /// </summary>
        Action closeAction;
        void IntShow(Action close = null, Window parentWindow = null)
        {
            if (box != null)
            {
                MyDbg.WriteLine("Dialog already open");
                return;
            }

            // Cleared at each show, so ResultText never carries an answer from an earlier showing.
            ResultText = "";

            box = new MsgBox();

            box.ParentWindowOnce = parentWindow;

            string text = Text;
            if (HandlePercentEntries != null)
            {
                // The hook's output is only displayed; the stored Text stays unchanged.
                text = HandlePercentEntries.Invoke(text);
            }
            
            // Only ShowAsync passes a close action; the box then calls Closed when it closes,
            // which runs the action and frees the box field.
            if (close != null)
            {
                closeAction = close;
                box.DontWaitForButton = true;
                box.CalledOnClose = Closed;
            }

            ExecDialog execDialog = new ExecDialog(this);
            execDialog.Text_TextBlock.Text = text;
            execDialog.Tag = box; // to stop changing the text when closedf
            // box.Tag holds the ExecDialog, so Box_JustBeforeShow can reach its input box.
            box.Tag = execDialog;

            // the same default size as the window it pops above
            box.FontSize = execDialog.FontSize;

            box.JustBeforeShow += Box_JustBeforeShow;
            box.AddFrameworkElement(execDialog);

            // Exposed so other code can fill it; it keeps pointing at the grid of the most
            // recently shown dialog.
            AssistGrid = execDialog.Assist_Grid;

            // The lambda reads the box field only when Enter at the line limit invokes it.
            execDialog.CloseBoxAction = () => { box.Close(); };

            box.Show();
        }

        /// <summary>
        /// Focuses the input box just before the box appears, so typing goes there at once.
        /// </summary>
        private void Box_JustBeforeShow(object sender, EventArgs e)
        {
            ExecDialog d = box.Tag as ExecDialog;
            d.Input_TextBox.Focus();
        }

        void Closed()
        {
            // The caller's action runs before the fields are cleared, so it still sees this
            // entry's box as open.
            closeAction();
            closeAction = null;
            box = null;
        }

        /// <summary>
        /// Converts the icon that MsgBox supplies for a message-box image type into a WPF image.
        /// When MsgBox has no icon for that type, a tiny bitmap is returned whose palette holds
        /// only Transparent, so callers still get a non-null source.
        /// </summary>
        public static ImageSource GetSource(MessageBoxImage image)
        {
            ImageSource imageSource;

            System.Drawing.Icon icon = MsgBox.GetIcon(image);
            if (icon == null)
            {
                imageSource = System.Windows.Media.Imaging.BitmapSource.Create(2, 2, 96, 96,
                     System.Windows.Media.PixelFormats.Indexed1, new System.Windows.Media.Imaging.BitmapPalette(new List<System.Windows.Media.Color> { System.Windows.Media.Colors.Transparent }),
                     new byte[] { 0, 0, 0, 0 }, 1);
            }
            else
            {
                // Int32Rect.Empty takes the whole icon rather than a crop.
                imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                   icon.Handle,
                                   System.Windows.Int32Rect.Empty,
                                   BitmapSizeOptions.FromEmptyOptions());
            }
            return imageSource;
        }

        // https://stackoverflow.com/questions/908128/is-null-possible-for-an-image-imagesource
        private static BitmapImage GetBitmapImage1x1()
        {
            return (LoadBitmapFromBytes(new byte[] { 255 }));
        }
        /// <summary>
        /// CacheOption OnLoad makes EndInit read all the data at once, which is why the stream can
        /// be disposed right after.
        /// </summary>
        private static BitmapImage LoadBitmapFromBytes(byte[] bytes)
        {
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }
    }
}
