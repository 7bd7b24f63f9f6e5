/*
 * Turns characters arriving at the window into barcode commands and runs them. A PreChar starts a
 * capture and moves the focus to the hidden capture box; later characters are added to the current
 * command, and each further PreChar closes it into the pending list. A one-shot timer, restarted
 * by each character, tells a scanner from typing: for scanned input a pause ends the capture, for
 * typed input only Enter does. Execute then finds each command by name and applies its argument to
 * the registered element or calls its delegate, reporting success or failure to the indicator.
 * Timer events come back to the UI thread through the window's dispatcher.
 */
using System;
using System.Linq;
using System.Text;
using MyDebug;
using SolteLor;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace BelriRia
{
  public partial class Barcode
  {
    /// <summary>
    /// Focus owner when the first PreChar arrived; it gets the focus back when the capture is
    /// cancelled.
    /// </summary>
    private IInputElement focusedElementAtCommandStart;
    private KeyStrokeTypes keyStrokeSource;

    //##########################################################################
    private void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (verbose)
        MyDbg.WriteLine("LostKeyboardFocus()");
      // All capture state is reset; commands already in receivedList are kept.
      incoming = false;
      inputTextBox.Text = "";
      receivedString = "";
      keyStrokeSource = KeyStrokeTypes.Unknown;
    }

    //##########################################################################
    public void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Only Space is handled here; all other characters come through Window_PreviewTextInput.
      if (!BarcodeIsActive)
        return;
      if (e.Key != Key.Space)
        return;
      if (verbose)
        MyDbg.WriteLine(string.Format("Window_PreviewKeyDown ' '  {0}", (int)' '));
      // ReceivedChar returns false for a space, so the key event stays unhandled.
      if (ReceivedChar(' '))
        e.Handled = true;
    }

    //##########################################################################
    public void Window_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Each character of the composition is passed on; the event is handled if any of them
      // returns true, which only a closing Enter does.
      string txt = e.Text;
      if (!BarcodeIsActive)
        return;
      if (string.IsNullOrEmpty(txt))
        return;
      if (verbose)
        MyDbg.WriteLine(string.Format("Window_PreviewTextInput '{0}'  {1}", e.Text, (int)e.Text[0]));
      foreach (char c in txt)
      {
        if (ReceivedChar(c))
          e.Handled = true;
      }
    }

    //##########################################################################
    private bool ReceivedChar(char c)
    {
      // Returns true only for an Enter that ends a running capture.
      bool rc = false;
      if (c == PreChar)
      {
        if (verbose)
          MyDbg.WriteLine("received #");
        RestartTimer();
        // The focus owner is remembered only at the first PreChar, not when a PreChar splits two
        // commands.
        if (!incoming)
        {
          focusedElementAtCommandStart = Keyboard.FocusedElement;
            MyDbg.WriteLine(String.Format("focusedElementAtCommandStart set to '{0}'", focusedElementAtCommandStart));
          if (focusedElementAtCommandStart == inputTextBox)
            MyDbg.WriteLine("its my internal TextBox");
        }
        // A PreChar right after the opening one ("##") cancels the capture and gives the focus
        // back; returning false leaves the event unhandled.
        if (incoming &&
            focusedElementAtCommandStart != null && 
            receivedString == PreChar.ToString())
        {
          MyDbg.WriteLine("resetting keyboard focus");
          Keyboard.Focus(focusedElementAtCommandStart);
          focusedElementAtCommandStart = null;
          incoming = false;
          keyStrokeSource = KeyStrokeTypes.Unknown;
          return false;
        }


        // The capture box is emptied and focused so the following characters go into it and not
        // into a form field.
        inputTextBox.Text = "";
        inputTextBox.Focus();
        // A PreChar during capture closes the current command: for "#A=1#B" "#A=1" is queued and
        // capture goes on with "#".
        if (incoming)
          AddReceivedCommand(receivedString);
        else
        {
          keyStrokeSource = KeyStrokeTypes.Unknown;
          incoming = true;
        }
        receivedString = PreChar.ToString();
      }
      else if (c == EnterChar)
      {
        // Enter outside a capture returns false and reaches the focused control as usual.
        if (!incoming)
          return false;
        if (verbose)
          MyDbg.WriteLine("received \\n");
        RestartTimer();
        rc = true;
        AddReceivedCommand(receivedString);
        incoming = false;
        keyStrokeSource = KeyStrokeTypes.Unknown;
        // Enter queues the current command and runs the whole list, so one scan can hold several
        // commands.
        ExecuteReceivedList();
      }
      else
      {
        if (!incoming)
          return false;
        if (verbose)
          MyDbg.WriteLine(string.Format("received '{0}'", c));
        RestartTimer();
        // The first character after PreChar decides the source: at 10 ms it arrives before the 50
        // ms timeout and sets Scanner; at 80 ms the timeout has already set Keyboard.
        if (incoming &&
            keyStrokeSource == KeyStrokeTypes.Unknown)
        {
          keyStrokeSource = KeyStrokeTypes.Scanner;
        }
        receivedString += c.ToString();
        if (verbose)
          MyDbg.WriteLine("receivedString: '" + receivedString + "'");
      }
      return rc;
    }

    //##########################################################################
    private void TimerTimedOut()
    {
      if (verbose)
        MyDbg.WriteLine("TimerTimedOut()");
      // For typed input the timeout only records the source; the command then waits for Enter.
      if (incoming && keyStrokeSource == KeyStrokeTypes.Unknown)
      {
        keyStrokeSource = KeyStrokeTypes.Keyboard;
        if (verbose)
          MyDbg.WriteLine("  keyStrokeSource = KeyStrokeTypes.Keyboard");
      }
      else 
      if (incoming && keyStrokeSource == KeyStrokeTypes.Scanner)
      {
        if (verbose)
          MyDbg.WriteLine("Scanner Timeout");
        // For scanned input a pause ends the capture and runs the list, so scanners that send no
        // Enter still work.
        AddReceivedCommand(receivedString);
        receivedString = "";
        incoming = false;
        keyStrokeSource = KeyStrokeTypes.Unknown;
        ExecuteReceivedList();
      }
    }

    //##########################################################################
    private string ExtractCmd(string s)
    {
      string cmd;
      // The name lies between PreChar and the first '=': "#SEL=NAME" gives "SEL", "#IX" gives
      // "IX".
      int n = s.IndexOf('=');
      if(n < 0)
        cmd = s.Substring(1);
      else
        cmd = s.Substring(1, n - 1);
      return cmd;
    }

    //##########################################################################
    private void AddReceivedCommand(string s)
    {
      MyDbg.WriteLine("Barcode.AddReceivedCommand(" + s + ")");
      receivedList.Add(s);
    }

    //##########################################################################
    private void ExecuteReceivedList()
    {
      // Commands run in the order they were received; the list is emptied afterwards.
      foreach (var s in receivedList)
        Execute(s);
      receivedList.Clear();
    }

    //##########################################################################
    private void Execute(string s)
    {
      // Empty entries are skipped.
      if (string.IsNullOrEmpty(s))
        return;
      MyDbg.WriteLine("Barcode.Execute(" + s + ")");
      string cmd = ExtractCmd(s);
      // Names compare upper case; an unknown name reports failure to the indicator.
      BarcodeCommand bc = commandList.Find(b => cmd.ToUpper() == b.Command.ToUpper());
      if (bc == null)
      {
        MyDbg.WriteLine(ConsoleColor.Red, "command " + s + " not found in commandList");
        UpdateIndicator(false);
        return;
      }
      // These element checks are separate ifs, not a chain; a function command has no element and
      // goes on to the delegate below.
      if (bc.FwElement != null)
      {
        if (IsButton(bc.FwElement))
        {
          Button btn = (Button)bc.FwElement;
          if (verbose)
            MyDbg.WriteLine(string.Format("Button: {0}", btn.Content));
          if (!btn.IsEnabled)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "Button is disabled");
            UpdateIndicator(false);
            return;
          }
          if (bc.SelectFunction != null)
          {
            // A button's select function gets the text after '=', or null when there is none.
            int n = s.IndexOf('=');
            string arg = n<0 ? null : s.Substring(n+1);
            bc.SelectFunction(btn, arg);
          }
          else
          {
            UpdateIndicator(true);
            btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
          }
        }
        if (IsTextBox(bc.FwElement))
        {
          TextBox tb = (TextBox)bc.FwElement;
          int n = s.IndexOf('=');
          if (n < 0)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "no = found");
            UpdateIndicator(false);
            return;
          }
          string arg = s.Substring(n + 1);
          if (verbose)
            MyDbg.WriteLine("TextBox arg: " + arg);
          // The text is written before the select function runs; the function's result decides the
          // indicator.
          tb.Text = arg;
          bool rts = true;
          if (bc.SelectFunction != null)
            rts = bc.SelectFunction(tb, arg);

          UpdateIndicator(rts);
        }
        // Only exact ComboBox instances match here; derived types do not.
        if (bc.FwElement.GetType() == typeof(ComboBox))
        {
          ComboBox cb = (ComboBox)bc.FwElement;
          if (!cb.IsEnabled)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "ComboBox is disabled");
            UpdateIndicator(false);
            return;
          }
          int n = s.IndexOf('=');
          if (n < 0)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "no = found");
            UpdateIndicator(false);
            return;
          }
          string arg = s.Substring(n + 1);
          if (verbose)
            MyDbg.WriteLine("ComboBox arg: " + arg);
          if(!string.IsNullOrEmpty(bc.propertyName))
          {
            int idx = -1;
            if (cb.Items != null && cb.Items.Count > 0)
            {
              // The property is looked up on the first item's type and read from every item, and
              // its ToString is compared: property "Id" with argument "42" selects the first item
              // whose Id gives "42".
              PropertyInfo pi = cb.Items[0].GetType().GetProperty(bc.propertyName);
              for (int i = 0; i < cb.Items.Count; i++)
              {
                object v =  pi.GetValue(cb.Items[i]);
                if(v != null && arg == v.ToString())
                {
                  idx = i;
                  break;
                }

              }
            }
            if(idx >= 0)
            {
              cb.SelectedIndex = idx;
              UpdateIndicator(true);
            }
            else
              UpdateIndicator(false);
          }
          else
            if (bc.SelectFunction == null)
          {
            // A non-numeric argument parses as 0 and selects the first item.
            int.TryParse(arg, out int sel);
            if (verbose)
              MyDbg.WriteLine(string.Format("ComboBox sel: {0}", sel));
            if (sel < 0 || sel >= cb.Items.Count)
            {
              MyDbg.WriteLine(ConsoleColor.Red, "out of range");
              UpdateIndicator(false);
              return;
            }
            // Item containers may not exist yet when the dropdown has never been opened.
            // When no container exists, an item that is itself a ComboBoxItem is checked directly
            // for its disabled state.
            if (cb.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
              using (cb.ItemContainerGenerator.GenerateBatches())
              { }
            }

            // Without a generated container, an item that is itself a ComboBoxItem is checked
            // directly; other items pass without a disabled check.
            ComboBoxItem cbi = (ComboBoxItem)cb.ItemContainerGenerator.ContainerFromIndex(sel) ?? cb.Items[sel] as ComboBoxItem;
            if (cbi != null && !cbi.IsEnabled)
            {
              MyDbg.WriteLine(ConsoleColor.Red, "item disabled");
              UpdateIndicator(false);
              return;
            }
            cb.SelectedIndex = sel;
            UpdateIndicator(true);
          }
          else
          {
            UpdateIndicator(bc.SelectFunction(cb, arg));
          }
        }
        if(IsDataGrid(bc.FwElement))
        {
          DataGrid dg = (DataGrid)bc.FwElement;
          int n = s.IndexOf('=');
          if (n < 0)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "no = found");
            UpdateIndicator(false);
            return;
          }
          string arg = s.Substring(n + 1);
          if (verbose)
            MyDbg.WriteLine("DataGrid arg: " + arg);
          if(bc.propertyName != null && bc.propertyName.Length > 0)
          {
            int idx = -1;
            if (dg.Items != null && dg.Items.Count > 0)
            {
              // Same matching as for combo boxes: the property of the first item's type, compared
              // through ToString.
              PropertyInfo pi = dg.Items[0].GetType().GetProperty(bc.propertyName);
              for (int i = 0; i < dg.Items.Count; i++)
              {
                object v =  pi.GetValue(dg.Items[i]);
                if(v != null && arg == v.ToString())
                {
                  idx = i;
                  break;
                }

              }
            }
            if(idx >= 0)
            {
              dg.SelectedIndex = idx;
              UpdateIndicator(true);
            }
            else
              UpdateIndicator(false);
          }
          else
            if (bc.SelectFunction == null)
          {
            // As with combo boxes, a non-numeric argument parses as 0.
            int.TryParse(arg, out int sel);
            if (verbose)
              MyDbg.WriteLine(string.Format("DataGrid sel: {0}", sel));
            if (sel < 0 || sel >= dg.Items.Count)
            {
              MyDbg.WriteLine(ConsoleColor.Red, "out of range");
              UpdateIndicator(false);
              return;
            }
            dg.SelectedIndex = sel;
            UpdateIndicator(true);
          }
          else
          {
            UpdateIndicator(bc.SelectFunction(dg, arg));
          }
        }
      }
      // The presence of '=' must match the registered argument count: "#IX=5" for a function
      // without an argument is rejected.
      if (bc.Function != null)
      {
        bool rc;
        string arg = null;
        int n = s.IndexOf('=');
        if (n < 0)
        {
          if (bc.functionArgCount > 0)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "function requires an argument");
            UpdateIndicator (false);
            return;
          }
          rc = ((DelegateFunction)bc.Function)();
        }
        else
        {
          if (bc.functionArgCount == 0)
          {
            MyDbg.WriteLine(ConsoleColor.Red, "function supports no argument");
            UpdateIndicator(false);
            return;
          }
          arg = s.Substring(n + 1);
          if (verbose)
            MyDbg.WriteLine("Function arg: " + arg);
          rc = ((DelegateFunctionArg)bc.Function)(arg);
        }
        UpdateIndicator(rc);
      }
    }

    //##########################################################################
    public void UpdateIndicator(bool success)
    {
      // Without an indicator, results are not shown.
      if (Indicator == null)
        return;
      Indicator.Update(success);
    }
    #region Localized

    public static string GetLoc(string name, params object[] args)
    {
      // Missing resources give "#####"; %1, %2 and so on are replaced by the arguments, so
      // GetLoc("Context_Seq_Add", "#A=") puts "#A=" where %1 stands.
      string s = Properties.Resource.ResourceManager.GetString(name);
      if (s == null)
        return "#####";
      for (int i = 0; i < args.Length; i++)
      {
        s = s.Replace(string.Format("%{0}", i + 1), args[i].ToString());
      }
      return s;
    }
    #endregion
    #region timer
    //##########################################################################
    private void InitTimer()
    { 
      // AutoReset is false, so each start fires at most one timeout.
      timeoutTimer = new System.Timers.Timer();
      timeoutTimer.Interval = scannerTimeoutMs;
      timeoutTimer.Elapsed += TimerEvent;
      timeoutTimer.AutoReset = false;
    }
    //##########################################################################
    private void RestartTimer()
    {
      // Stop followed by Start restarts the 50 ms countdown from zero at every character.
      timeoutTimer.Stop();
      timeoutTimer.Start();
    }

    //##########################################################################
    private void TimerEvent(Object source,
      System.Timers.ElapsedEventArgs e)
    {
      // Elapsed runs on a thread-pool thread, so TimerTimedOut is queued to the UI thread, which
      // owns the capture state and the elements it changes.
      window.Dispatcher.BeginInvoke(
        new TimerDelegate(() => { TimerTimedOut(); }),
        new object[] { }
      );
    }
    #endregion timer
  }
}
