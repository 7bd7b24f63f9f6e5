// Replaces the named-pipe client of the maker's base library (AlredorBasics.CliftonPipes), which is
// not available. Written from the caller (SolteLor Pipes/PipeMaster.cs); only the members it calls.
// Framing: every string travels as a 4-byte little-endian byte count followed by its UTF-8 bytes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
//==========================================================================================================================================
namespace AlredorBasics.CliftonPipes
{
	/// <summary>
	/// One received string.
	/// </summary>
	public class PipeEventArgs : EventArgs
	{
		public string String { get; }

		public PipeEventArgs(string s)
		{
			String = s;
		}
	}

	/// <summary>
	/// Client end of a named pipe that sends and receives strings.
	/// </summary>
	public class ClientPipe
	{
		private readonly string serverName;
		private readonly string pipeName;
		private readonly Action<ClientPipe> onConnect;
		private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
		private NamedPipeClientStream pipe;
		// 1 once PipeClosed was raised for the current connection
		private int closedRaised;

		/// <summary>
		/// Raised for every received string (on a worker thread).
		/// </summary>
		public event EventHandler<PipeEventArgs> DataReceived;
		/// <summary>
		/// Raised once when the connection ends, by Close() or by the other side.
		/// </summary>
		public event EventHandler PipeClosed;

		//---------------------------------------------------------------------------
		public ClientPipe(string serverName, string pipeName, Action<ClientPipe> onConnect)
		{
			this.serverName = serverName;
			this.pipeName = pipeName;
			this.onConnect = onConnect;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Connects to the server, waiting at most timeoutMs; then calls the connect action.
		/// </summary>
		public bool Connect(int timeoutMs)
		{
			NamedPipeClientStream newPipe = null;
			try
			{
				newPipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
				newPipe.Connect(timeoutMs);
			}
			catch (Exception)
			{
				newPipe?.Dispose();
				return false;
			}
			pipe = newPipe;
			Interlocked.Exchange(ref closedRaised, 0);
			onConnect?.Invoke(this);
			return true;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Starts reading strings in the background; each one raises DataReceived.
		/// </summary>
		public Task StartStringReaderAsync()
		{
			NamedPipeClientStream readPipe = pipe;
			return Task.Run(async () =>
			{
				try
				{
					byte[] header = new byte[4];
					while (true)
					{
						if (!await ReadExactly(readPipe, header))
						{
							break;
						}
						int length = BitConverter.ToInt32(header, 0);
						if (length < 0)
						{
							break;
						}
						byte[] data = new byte[length];
						if (!await ReadExactly(readPipe, data))
						{
							break;
						}
						DataReceived?.Invoke(this, new PipeEventArgs(Encoding.UTF8.GetString(data)));
					}
				}
				catch (Exception)
				{
					// connection broken or closed
				}
				RaisePipeClosed(readPipe);
			});
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Sends the string. Throws if not connected; the task completes when it was written.
		/// </summary>
		public Task WriteString(string s)
		{
			NamedPipeClientStream writePipe = pipe;
			if (writePipe == null || !writePipe.IsConnected)
			{
				throw new InvalidOperationException("pipe not connected");
			}
			byte[] data = Encoding.UTF8.GetBytes(s ?? "");
			byte[] frame = new byte[4 + data.Length];
			BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
			data.CopyTo(frame, 4);
			return WriteFrame(writePipe, frame);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Closes the connection and raises PipeClosed.
		/// </summary>
		public void Close()
		{
			NamedPipeClientStream closePipe = pipe;
			if (closePipe == null)
			{
				return;
			}
			try
			{
				closePipe.Dispose();
			}
			catch (Exception)
			{
			}
			RaisePipeClosed(closePipe);
		}

		//---------------------------------------------------------------------------
		private async Task WriteFrame(NamedPipeClientStream writePipe, byte[] frame)
		{
			// frames of concurrent writes must not interleave
			await writeLock.WaitAsync();
			try
			{
				await writePipe.WriteAsync(frame, 0, frame.Length);
				await writePipe.FlushAsync();
			}
			finally
			{
				writeLock.Release();
			}
		}

		//---------------------------------------------------------------------------
		private static async Task<bool> ReadExactly(Stream stream, byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = await stream.ReadAsync(buffer, offset, buffer.Length - offset);
				if (read == 0)
				{
					return false;
				}
				offset += read;
			}
			return true;
		}

		//---------------------------------------------------------------------------
		private void RaisePipeClosed(NamedPipeClientStream closedPipe)
		{
			// only for the current connection, and only once
			if (closedPipe != pipe || Interlocked.Exchange(ref closedRaised, 1) != 0)
			{
				return;
			}
			try
			{
				closedPipe.Dispose();
			}
			catch (Exception)
			{
			}
			PipeClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
