/* SE_Dialog: Sequence element to issue user messages in the execution processs
 */
using System;
using System.Windows;
using System.Windows.Media;
using AlredorBasics;
using SolteLor;
using SolteLor.ExecutionDialog;

namespace GuideMaster
{
    /// <summary>
    /// Operator message step. It sends nothing to a tool and carries its own tightening, which is
    /// marked as part of the dialog.
    /// </summary>
    [Serializable]
    public class SE_Dialog : SequenceElement
    {
        public const int MaxVisibleDescriptionLength = int.MaxValue;
        private string _text;
        public string Text {
            get {
                return _text;
            }
            set {
                if(value != _text)
                {
                    // Changing Text also refreshes Description and DescriptionImage, since both
                    // depend on it.
                    _text = value;
                    NotifyPropertyChanged(nameof(Text));
                    UpdateDescription();
                }
            }
        }

        private MessageBoxImage _image;

        public MessageBoxImage Image {
            get {
                return _image;
            }
            set {
                if (value != _image)
                {
                    _image = value;
                    NotifyPropertyChanged(nameof(Image));
                    UpdateDescription();
                }
            }
        }

        private bool _showResultTextBox;

        /// <summary>
        /// Indicates that the dialog window shall contain a TextBox in which
        /// the operator may enter some text that can be processed in a following sequence element
        /// </summary>
        public bool ShowResultTextBox {
            get { return _showResultTextBox; }
            set {
                if (value != _showResultTextBox)
                {
                    _showResultTextBox = value;
                    NotifyPropertyChanged(nameof(ShowResultTextBox));
                    UpdateDescription();
                }
            }
        }

        /// <summary>
        /// Operator input exists only at run time and is not saved to XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        /// <summary>
        /// Get/Set the text which the operator has entered in the dialog window TextBox
        /// </summary>
        public string ResultText { get; set; }

        #region ui integration (STATIC MEMBERS!)
        /// <summary>
        /// Causes the dialog to be displayed
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public static ExecutionDialogEntry ExecEntry { get; set; }
        #endregion ui integration

        protected void UpdateDescription()
        {
            NotifyPropertyChanged(nameof(Description));
            NotifyPropertyChanged(nameof(DescriptionImage));
        }

        /// <summary>
        /// Get Description as a System.Windows.Media.ImageSource
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ImageSource DescriptionImage => GetDescriptionImage();

        /// <summary>
        /// Each new dialog gets its own tightening, flagged IsPartOfDialog, with a batch size of 5.
        /// </summary>
        public SE_Dialog()
        {
            ElementType = SequenceElementType.Dialog;
            Tightening = new GmTightening
            {
                IsPartOfDialog = true,
                BatchSize = 5
            };
        }
        /// <summary>
        /// Shallow Copy
        /// </summary>
        public override SE_Dialog Clone()
        {
            // The clone shares the same Tightening object as the original; DeepClone replaces it.
            return (SE_Dialog)base.Clone();
        }

        /// <summary>
        /// Deep Copy, including the tightening
        /// </summary>
        public SequenceElement DeepClone()
        {
            SE_Dialog clone = Clone();
            clone.Tightening = Tightening.DeepClone();
            // Set again so the clone is flagged whatever Tightening.DeepClone copies.
            clone.Tightening.IsPartOfDialog = true;
            return clone;
        }
        

        /// <summary>
        /// Open the dialog window; continue with <paramref name="closeAction"/> when closed
        /// </summary>
        public void ShowAsync(Action closeAction, Window parentWindow = null)
        {
            // When ExecEntry is null, nothing is shown and closeAction is never called.
            ExecEntry?.ShowAsync(closeAction, parentWindow);
        }
        /// <summary>
        /// Close the dialog window
        /// </summary>
        public void CloseAsync()
        {
            ExecEntry?.CloseAsync();
        }

        /// <summary>
        /// Each part appears only if its option flag is set: the image type name with a colon, then
        /// the text, then a box when operator input is shown.
        /// </summary>
        public override string GetDescription(string language = null, DescriptionOptions options = DescriptionOptions.Default)
        {
            var sb = new AlredorBasics.TextEnumeration(TextEnumeration.Format.Space);

            if (options.HasFlag(DescriptionOptions.Type) && Image != MessageBoxImage.None)
                sb.Add(string.Concat(UC_EditDialog.GetName(Image, language), ": "));
            if (options.HasFlag(DescriptionOptions.Text) && Text != null)
                sb.Add(Text.Length <= MaxVisibleDescriptionLength ? Text : Text.Left(MaxVisibleDescriptionLength) + "…");
            if (options.HasFlag(DescriptionOptions.Input) && ShowResultTextBox)
                sb.Add(" □");
            return sb.GetEnumeration();
        }

        public override ImageSource GetDescriptionImage()
        {
            if (Image == MessageBoxImage.None)
                return null;

            return ExecutionDialogEntry.GetSource(Image);
        }

        string description;
        private void Append(string s, string sep = " ")
        {
            if (description != "")
                description += sep;
            description += s;
        }

        // implementation of base class

        public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            // do nothing
            return false;
        }

        public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            // do nothing
            return false;
        }

        public override void SetToDefault()
        {
            MyDebug.MyDbg.WriteLine("SE_Dialog.SetToDefault()");
            Text = "";
            Image = MessageBoxImage.None;
            ShowResultTextBox = false;
            // ExecEntry is static, so this also resets the dialog entry shared by all SE_Dialog
            // elements.
            ExecEntry?.SetToDefaults();
        }

        public override void UpdateGuiFromClass()
        {
            if(ExecEntry == null)
            {
                return;
            }
            ExecEntry.Text = Text;
            ExecEntry.MboxImage = Image;
            // Cleared on every load, so input from an earlier run is not shown.
            ExecEntry.ResultText = "";
            ExecEntry.ShowResultTextBox = ShowResultTextBox;
            ExecEntry.AssistImageSource = null;
            ExecEntry.HasAssistImage = false;
        }

        // called in exec window if a click is performed or the text is changed there (e.g. wrench 1 -> 2)
        public override void UpdateClassFromGui()
        {
            // Requires ExecEntry to be non-null. Unlike UpdateGuiFromClass, there is no check
            // here.
            Text = ExecEntry.Text.Trim(ExecutionDialogEntry.TrimChars);
            Image = ExecEntry.MboxImage;
            ShowResultTextBox = ExecEntry.ShowResultTextBox;
        }

        /// <summary>
        /// Cross-assign the current interfaces: 
        /// Exec boxes can be assigned either one SE_Dialog element or none at all.
        /// </summary>
        public static void MakeCurrent(SE_Dialog seDialog)
        {
            // ExecEntry is shared by all dialogs, so only one element is wired to its change
            // callback at a time. Passing null unhooks it, and nothing happens without an entry.
            if (ExecEntry != null)
            {
                if (seDialog != null)
                    ExecEntry.SomethingChanged = seDialog.SomethingChangedAction;
                else
                    ExecEntry.SomethingChanged = null;
            }
        }

        private void SomethingChangedAction(ExecutionDialogEntry ede)
        {
            // Edits made in the execution window are written back into this element, and then the
            // append and send buttons are refreshed.
            UpdateClassFromGui();
            Global.menuSequences.UpdateAppendSendButtons();
        }

    }
}
