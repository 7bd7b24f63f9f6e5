using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SolteLor
{
  /// <summary>
  /// Dialog to send single commands to a device (wrench, base station, RF module) and see the
  /// answers: command box with history and examples, optional target serial number, list of the
  /// exchanged commands.
  /// </summary>
  public class SendCmdDialog
  {
    /// <summary>
    /// Sends a command to the device with the given serial number and returns the answer (null:
    /// no answer).
    /// </summary>
    public delegate string SendGetDelegate(string command, int serNum);

    /// <summary>
    /// One line of the answer list.
    /// </summary>
    public class CommandEntry
    {
      public string Time { get; set; }
      public string Command { get; set; }
      public string Result { get; set; }
    }

    #region fields

    private const string historyFileName = "SendCommands.txt";

    private Window window;
    private TextBox serNumTextBox;
    private TextBox commandTextBox;
    private TextBoxHistory commandHistory;
    private Button sendButton;
    private readonly ObservableCollection<CommandEntry> entries = new ObservableCollection<CommandEntry>();

    #endregion fields

    #region properties

    /// <summary>
    /// Shows the field for the target serial number.
    /// </summary>
    public bool ShowSerNum { get; set; } = true;

    /// <summary>
    /// Serial number the field starts with.
    /// </summary>
    public string DefaultSerNum { get; set; }

    public SendGetDelegate SendGet { get; set; }

    /// <summary>
    /// Example commands offered in a list; a click takes one into the command box.
    /// </summary>
    public IEnumerable<string> Commands { get; set; }

    /// <summary>
    /// Shows green/red for each answer, if set.
    /// </summary>
    public Indicator SuccessIndicator { get; set; }

    /// <summary>
    /// Data folder; the history of the sent commands is kept in its history folder.
    /// </summary>
    public string ProgramDataPath { get; set; }

    #endregion properties

    #region methods

    /// <summary>
    /// Shows the dialog (modal) until it is closed.
    /// </summary>
    public void Show()
    {
      window = new Window
      {
        Title = Misc.GetLoc("Device_SendCommand"),
        Width = 600,
        Height = 450,
        MinWidth = 400,
        MinHeight = 300,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        ShowInTaskbar = false,
      };
      if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
      {
        window.Owner = Application.Current.MainWindow;
      }

      Grid grid = new Grid { Margin = new Thickness(8) };
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      for (int i = 0; i < 6; i++)
      {
        grid.RowDefinitions.Add(new RowDefinition { Height = i == 4 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
      }

      // row 0: explanation
      TextBlock text = new TextBlock { Text = Misc.GetLoc("Device_SendCmd_Text"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
      Grid.SetColumnSpan(text, 3);
      grid.Children.Add(text);

      // row 1: target serial number
      TextBlock serNumLabel = new TextBlock { Text = Misc.GetLoc("Device_SendCmd_Target") + " (" + Misc.GetLoc("Device_SendCmd_SerNum") + ")", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 4) };
      serNumTextBox = new TextBox { Text = DefaultSerNum ?? "", Margin = new Thickness(0, 0, 0, 4) };
      serNumTextBox.PreviewTextInput += Handler.PositiveNumberOnly;
      AddToGrid(grid, serNumLabel, 1, 0);
      AddToGrid(grid, serNumTextBox, 1, 1);
      if (!ShowSerNum)
      {
        serNumLabel.Visibility = serNumTextBox.Visibility = Visibility.Collapsed;
      }

      // row 2: command and send button
      TextBlock commandLabel = new TextBlock { Text = Misc.GetLoc("Device_SendCmd_Command"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 4) };
      commandTextBox = new TextBox { ToolTip = Misc.GetLoc("Device_SendCmd_Command_TT"), Margin = new Thickness(0, 0, 0, 4) };
      commandTextBox.PreviewTextInput += Handler.Ascii7Only;
      commandTextBox.KeyDown += CommandTextBox_KeyDown;
      sendButton = new Button { Content = Misc.GetLoc("Device_SendCmd_Send"), IsDefault = true, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(8, 0, 0, 4) };
      sendButton.Click += Send_Click;
      AddToGrid(grid, commandLabel, 2, 0);
      AddToGrid(grid, commandTextBox, 2, 1);
      AddToGrid(grid, sendButton, 2, 2);

      // row 3: examples
      TextBlock examplesLabel = new TextBlock { Text = Misc.GetLoc("Device_SendCmd_Examples"), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 8, 4) };
      WrapPanel examples = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
      if (Commands != null)
      {
        foreach (string command in Commands)
        {
          Button example = new Button { Content = command, Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(4, 0, 4, 0), Focusable = false };
          example.Click += (s, e) => { commandTextBox.Text = command; commandTextBox.Focus(); commandTextBox.CaretIndex = command.Length; };
          examples.Children.Add(example);
        }
      }
      AddToGrid(grid, examplesLabel, 3, 0);
      AddToGrid(grid, examples, 3, 1);
      Grid.SetColumnSpan(examples, 2);

      // row 4: exchanged commands
      DataGrid results = new DataGrid { ItemsSource = entries, AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, HeadersVisibility = DataGridHeadersVisibility.Column };
      results.Columns.Add(new DataGridTextColumn { Header = Misc.GetLoc("Device_SendCmd_Time"), Binding = new Binding(nameof(CommandEntry.Time)) });
      results.Columns.Add(new DataGridTextColumn { Header = Misc.GetLoc("Device_SendCmd_Command"), Binding = new Binding(nameof(CommandEntry.Command)) });
      results.Columns.Add(new DataGridTextColumn { Header = Misc.GetLoc("Device_SendCmd_Result"), Binding = new Binding(nameof(CommandEntry.Result)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
      AddToGrid(grid, results, 4, 0);
      Grid.SetColumnSpan(results, 3);

      // row 5: close
      Button closeButton = new Button { Content = Misc.GetLoc("Device_SendCmd_Close"), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(0, 8, 0, 0) };
      closeButton.Click += (s, e) => window.Close();
      AddToGrid(grid, closeButton, 5, 0);
      Grid.SetColumnSpan(closeButton, 3);

      window.Content = grid;
      if (!string.IsNullOrEmpty(ProgramDataPath))
      {
        commandHistory = new TextBoxHistory(commandTextBox, Path.Combine(ProgramDataPath, TextBoxHistory.HistoryFolderName, historyFileName));
      }
      window.Loaded += (s, e) => commandTextBox.Focus();
      window.ShowDialog();
    }

    private static void AddToGrid(Grid grid, UIElement element, int row, int column)
    {
      Grid.SetRow(element, row);
      Grid.SetColumn(element, column);
      grid.Children.Add(element);
    }

    private void CommandTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        e.Handled = true;
        Send();
      }
    }

    private void Send_Click(object sender, RoutedEventArgs e)
    {
      Send();
    }

    /// <summary>
    /// Sends the command in the background, so the window stays responsive while the device
    /// answers, and lists command and answer.
    /// </summary>
    private async void Send()
    {
      string command = commandTextBox.Text.Trim();
      if (command == "" || SendGet == null)
      {
        return;
      }
      int serNum = ShowSerNum ? Parser.ParseInt(serNumTextBox.Text) : 0;
      commandHistory?.AddEntry(commandTextBox);

      sendButton.IsEnabled = false;
      Misc.ShowBusyPointer();
      string answer;
      try
      {
        answer = await Task.Run(() => SendGet(command, serNum));
      }
      finally
      {
        Misc.ShowNormalPointer();
        sendButton.IsEnabled = true;
      }
      SuccessIndicator?.Update(answer != null);
      entries.Insert(0, new CommandEntry
      {
        Time = DateTime.Now.ToString("HH:mm:ss"),
        Command = command,
        Result = answer ?? Misc.GetLoc("Device_SendCmd_Error"),
      });
    }

    #endregion methods
  }
}
