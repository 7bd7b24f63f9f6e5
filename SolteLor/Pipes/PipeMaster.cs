/*
 * Wraps a client connection to a local named pipe, chosen by PipeType, as a request and response
 * channel. The constructor hooks the pipe's DataReceived and PipeClosed events. Every incoming
 * string then lands in a blocking receive buffer, and every close clears IsConnected. SendGet
 * clears stale entries, writes the request with a trailing carriage return, and waits on the
 * buffer until an answer arrives or Timeout milliseconds pass, retrying as configured. Disconnect
 * closes the pipe and waits for the close event. Test starts a separate thread that plays the
 * server side of the Wrench766 pipe using StreamString framing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using MyDebug;
using AlredorBasics;
using AlredorBasics.CliftonPipes;

namespace SolteLor.Pipes
{
  //*************************************************************************
  public class PipeMaster
  {
    #region Constants

    /// <summary>
    /// These are the pipe names the constructor picks by PipeType; the Wrench766 name is also used
    /// by the server thread started from Test.
    /// </summary>
    public const string BluetoothMasterPipeNameWrench766 = "BluetoothMaster_Pipe766";
    public const string BluetoothMasterPipeNameSmartCheck = "BluetoothMaster_PipeSCH";
  
    #endregion

    #region Properties...

    /// <summary>
    /// Connect sets this and PipeClosed clears it; Disconnect polls it to know when the close has
    /// finished.
    /// </summary>
    public bool IsConnected { get; private set; }
    /// <summary>
    /// PipeClosed invokes this only when the pipe closes without Disconnect having been called.
    /// </summary>
    public Action ConnectionLost { get; set; }
    /// <summary>
    /// Milliseconds IntSendGet waits for an answer; Connect uses its own timeout argument instead
    /// of this value.
    /// </summary>
    public int Timeout { get; set; } = 1000;
    /// <summary>
    /// Extra attempts after the first one, so SendGet tries Retries + 1 times in all.
    /// </summary>
    public int Retries { get; set; } = 1;

    #endregion

    #region Private fields...

    private string bluetoothMasterPipeName;
    private Task testTask;
    private readonly ClientPipe clientPipe;
    /// <summary>
    /// The DataReceived event fills this buffer and IntSendGet consumes it; BlockingCollection lets
    /// the waiting Take be cancelled by the timeout token.
    /// </summary>
    private readonly BlockingCollection<string> receiveBuffer;
    /// <summary>
    /// Marks a close started by Disconnect so PipeClosed does not report it as a lost connection.
    /// </summary>
    private bool manualDisconnectPending;

    #endregion

    //***********************************************************************
    public PipeMaster(PipeType pipeType)
    {
      // Any value outside the two named cases falls back to an empty pipe name.
      switch (pipeType)
      {
        case PipeType.Wrench766:
          bluetoothMasterPipeName = BluetoothMasterPipeNameWrench766;
          break;

        case PipeType.SmartCheck:
          bluetoothMasterPipeName = BluetoothMasterPipeNameSmartCheck;
          break;

        default:
          bluetoothMasterPipeName = "";
          break;
      }

      // "." addresses the local machine; the callback handed to the pipe starts its asynchronous
      // string reader.
      clientPipe = new ClientPipe(".", bluetoothMasterPipeName, p => { p.StartStringReaderAsync(); });

      receiveBuffer = new BlockingCollection<string>();

      clientPipe.DataReceived += DataReceived;
      clientPipe.PipeClosed += PipeClosed;
    }

    //***********************************************************************
    public void WriteTest()
    {
      "sending test data".WriteLine();
      clientPipe.WriteString("#Hallo,");
      clientPipe.WriteString("#liebe");
      clientPipe.WriteString("#Greta");
      clientPipe.WriteString("819091428VER\r");
    }


    //***********************************************************************
    // called if byte stream is received by pipe
    private void DataReceived(object sndr, PipeEventArgs args)
    {
      ("Pipe received '" + args.String + "'").WriteLine();

      // Each received string becomes one buffer entry, and IntSendGet takes the next entry as the
      // answer to its request.
      receiveBuffer.Add(args.String);
    }


    //***********************************************************************
    // called if pipe is closed
    private void PipeClosed(object sndr, EventArgs args)
    {
      "Pipe closed".WriteLine();

      // connection was lost ==> event
      if (manualDisconnectPending == false)
      {
        // Cleared before the handler runs so ConnectionLost already sees the disconnected state.
        IsConnected = false;
        ConnectionLost?.Invoke();
      }

      // Also cleared for a manual close, which is what ends the wait loop in Disconnect.
      IsConnected = false;
    }

   
    //***********************************************************************
    private void TestTask(EventWaitHandle taskRunning)
    {
      taskRunning.Set();
    }


    //***********************************************************************
    public bool Connect(int timeout = 1000)
    {
      "Connect()...".WriteLine();

      // A second Connect while connected returns true without touching the pipe.
      if (IsConnected)
      {
        "  already connected".WriteLine();
        return true;
      }

      if (clientPipe.Connect(timeout) == false)
      {
        "  connect failed".WriteLine();
        return false;
      }

      // Set only after clientPipe.Connect reports success within the given timeout.
      IsConnected = true;

      "  connect done".WriteLine();

      return true;
    }


    //***********************************************************************
    public void Disconnect()
    {
      "Disconnect()...".WriteLine();

      if (IsConnected == false)
      {
        "  already disconnected".WriteLine();
        return;
      }

      // Must be set before Close so the resulting PipeClosed event skips ConnectionLost.
      manualDisconnectPending = true;

      clientPipe.Close();

      // wait until closed
      while (IsConnected)
      {
        // Polls every 50 ms until PipeClosed clears IsConnected.
        Thread.Sleep(50);
      }

      // Reset so that a later unexpected close is reported again.
      manualDisconnectPending = false;

      "  disconnect done".WriteLine();
    }


    //***********************************************************************
    // schreibt asynchron, sollte also sehr schnell zurückkehren
    // (Timeout ist unklar!)
    // true = OK, false = Fehler
    public bool WriteWithCr(string text)
    {
      // Appends a carriage return, so "VER" is sent as "VER\r".
      return Write(text + "\r");
    }


    //***********************************************************************
    // schreibt asynchron, sollte also sehr schnell zurückkehren
    // (Timeout ist unklar!)
    // true = OK, false = Fehler
    public bool Write(string text)
    {
      Task task = null;

      try
      {
        // Success means only that a write task was obtained; the task is not awaited, so a later
        // write failure is not seen here.
        task = clientPipe.WriteString(text);
      }
      catch (Exception)
      {
        // do not care
      }

      // An exception from WriteString leaves task null, which gives false.
      return task != null;
    }


    //***********************************************************************
    // Sendet asynchron, wartet aber auf Antwort bis zum in Timeout vordef.wert
    public string SendGet(string text)
    {
      string answer = null;

      // With Retries = 1 the loop runs for i = 0 and i = 1, so at most two requests are sent; it
      // stops at the first non-null answer.
      for (int i = 0; i <= Retries; i++)
      {
        answer = IntSendGet(text);

        if (answer != null)
          break;

        if (i < Retries)
        {
          "IntSendGet() failed, ==> retry".WriteLine();
        }
      }

      // Returns null when every attempt either failed to write or timed out.
      return answer;
    }


    //***********************************************************************
    // Sendet asynchron, wartet aber auf Antwort bis zum in Timeout vordef.wert
    private string IntSendGet(string text)
    {
      string answer = null;
      CancellationTokenSource cts;

      // clear receive buffer
      if (receiveBuffer.Count > 0)
      {
        ($"PipeMaster.IntSendGet removes {receiveBuffer.Count} old entries from receiveBuffer:").WriteLine();

        // Removes leftovers, such as a late reply to an earlier timed-out request, so they are not
        // taken as the answer to this one.
        while (true)
        {
          string str;

          if (receiveBuffer.TryTake(out str) == false)
            break;

          ("  '" + str + "'").WriteLine();
        }
      }

      ("PipeMaster.IntSendGet sends '" + text + "'").WriteLine();

      // A write failure returns null at once, which SendGet counts as a failed attempt.
      if (WriteWithCr(text) == false)
      {
        "PipeMaster.WriteWithCr failed".WriteLine();

        return null;
      }

      // prepare cancellation
      cts = new CancellationTokenSource(Timeout);

      // Take blocks until an entry arrives; when Timeout expires, the token cancels it and the
      // exception is caught, leaving answer null.
      try
      {
        // wait for answer...
        answer = receiveBuffer.Take(cts.Token);
        answer = answer.NoCrlf();
      }
      catch (Exception)
      {
        "PipeMaster.IntSendGet receive timed out".WriteLine();
      }

      ("PipeMaster.IntSendGet received '" + answer + "'").WriteLine();

      return answer;
    }


    #region Experimental...

    /// <summary>
    /// Bluetooth is an alias with the same value as Wrench766, so it selects the Wrench766 pipe
    /// name.
    /// </summary>
    public enum PipeType
    {
      Wrench766,
      SmartCheck,
      Bluetooth = Wrench766
    }

    //***********************************************************************
    public void Test()
    {
      "Waiting for client connect...".WriteLine();

      // The server runs on its own thread because WaitForConnection blocks until a client
      // connects.
      var serverThread = new Thread(ServerThread);
      serverThread.Start();
    }


    //***********************************************************************
    private static void ServerThread(object data)
    {
      NamedPipeServerStream pipeServer;

      try
      {
#pragma warning disable CA1416
        // Creates the server end of the Wrench766 pipe; if creation fails, the error is logged and
        // the thread ends.
        pipeServer = new NamedPipeServerStream(BluetoothMasterPipeNameWrench766, PipeDirection.InOut);
#pragma warning restore CA1416
      }
      catch (Exception exc)
      {
        ($"new NamedPipeServerStream() failed: {exc}").WriteLine();
        return;
      }

      pipeServer.WaitForConnection();

      "Client connected to BluetoothMaster_Pipe766".WriteLine();

      try
      {
        // Messages use StreamString framing: a two-byte byte count, high byte first, followed by
        // UTF-16 text.
        StreamString ss = new StreamString(pipeServer);

        "sende '819091428VER'".WriteLine();
        ss.WriteString("819091428VER\r");

        // Blocks for one framed reply; null means the stream ended before a full message arrived.
        string answer = ss.ReadString();

        if (answer == null)
        {
          "ss.ReadString() returned null - connection lost?".WriteLine();
        }
        else
        {
          $"Antwort: '{answer.Crlf()}'".WriteLine();
        }
      }
      // Catch the IOException that is raised if the pipe is broken
      // or disconnected.
      catch (IOException exc)
      {
        ("ERROR: " + exc.Message).WriteLine();
      }

      "closing...".WriteLine();

      // The pipe is closed whether the exchange succeeded or threw an IOException.
      pipeServer.Close();

      "closed".WriteLine();
    }

    #endregion
  }
}
