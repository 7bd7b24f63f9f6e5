using AlredorBasics;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SolteLor
{
  public class MultiStart
  {
    #region fields

    private readonly EventWaitHandle waitHandle;
    private bool allowCalled;

    #endregion

    #region properties

    public string ProgramName { get; private set; }

    public Window ProgramWindow { get; set; }

    public bool ActivateWindow { get; set; }

    public string Message { get; set; }

    public bool AlreadyRunning { get; private set; }

    /// <summary>
    /// The guard of this process (for Misc.RestartApp).
    /// </summary>
    internal static MultiStart Current { get; private set; }
    #endregion properties

    public bool WarnMultiStart { get; set; }

    /// <summary>
    /// A system-wide named event; the first process to create it owns it, and later ones find it
    /// already exists, which sets AlreadyRunning.
    /// </summary>
    public MultiStart(string programName)
    {
      ProgramName = programName;
      waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, ProgramName + "_running", out bool createdNew);
      AlreadyRunning = !createdNew;
      Current = this;
      // A background wait loop, only in the first copy: it reacts each time a later copy sets the
      // event (a waiter in the later copy could take the auto-reset signal itself).
      if (!AlreadyRunning)
      {
        Task.Run(() => { ProgramTask(); });
      }
    }

    // to use in case of single start with no window
    public void Allow()
    {
      allowCalled = true;
      waitHandle.Set();
      // Closing makes the waiting task end through ObjectDisposedException; allowCalled stops the
      // final Set from showing a message.
      waitHandle.Close();
      waitHandle.Dispose();
    }

    public void HandleDoubleRunning()
    {
      if (AlreadyRunning)
      {
        // Wakes the first copy so it can show its warning or error message.
        waitHandle.Set();
        if (!WarnMultiStart)
        {
          Application.Current.Shutdown();
        }
      }
    }

    private void ProgramTask()
    {
      while (true)
      {
        try
        {
          waitHandle.WaitOne();
        }
        catch (ObjectDisposedException)
        {
          return;
        }
        catch (Exception)
        {
          continue;
        }
        if (!allowCalled)
        {
          MyDebug.MyDbg.WriteLine("received event from second program, trying to start");
          if (ProgramWindow != null)
          {
            ProgramWindow.Dispatcher.Invoke(() =>
            {
              if (ActivateWindow)
              {
                if (ProgramWindow.WindowState == WindowState.Minimized)
                {
                  ProgramWindow.WindowState = WindowState.Normal;
                }
                ProgramWindow.Activate();
              }
              string message = Message;
              if (string.IsNullOrEmpty(message))
              {
                message = WarnMultiStart ? Misc.GetLoc("MultiStart_Warning", ProgramName) : Misc.GetLoc("MultiStart_Error", ProgramName);
              }
              if (!string.IsNullOrEmpty(message))
              {
                MsgBoxDialog.MsgBox mb = new MsgBoxDialog.MsgBox(message, WarnMultiStart ? MessageBoxImage.Warning : MessageBoxImage.Error, true);
                mb.Show();
                // Closes the box after 3 s without blocking the UI thread.
                Task.Delay(3000).ContinueWith(t => ProgramWindow.Dispatcher.Invoke(() => mb.Close(MessageBoxResult.None)));
              }
            });
          }
        }
      }
    }
  }
}
