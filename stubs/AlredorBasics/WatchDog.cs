// Replaces the maker's base library (class WatchDog of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.Collections.Generic;
using System.Timers;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Named timer that calls an action after the interval (milliseconds), once or repeatedly.
	/// The action runs on a worker thread. A started WatchDog keeps itself alive until stopped.
	/// </summary>
	public class WatchDog
	{
		// started WatchDogs, so that one held only in a local variable is not collected
		private static readonly HashSet<WatchDog> running = new HashSet<WatchDog>();

		private readonly string name;
		private readonly double interval;
		private readonly Action elapsed;
		private readonly bool autoReset;
		private readonly Timer timer;

		//---------------------------------------------------------------------------
		public WatchDog(string name, double ms, Action elapsed, bool autoReset = true)
		{
			this.name = name;
			this.interval = ms;
			this.elapsed = elapsed;
			this.autoReset = autoReset;
			timer = new Timer(ms);
			timer.AutoReset = autoReset;
			timer.Elapsed += Timer_Elapsed;
		}

		//---------------------------------------------------------------------------
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!autoReset)
			{
				lock (running)
				{
					running.Remove(this);
				}
			}
			elapsed?.Invoke();
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Starts the timer (no effect while it runs).
		/// </summary>
		public void Start()
		{
			lock (running)
			{
				running.Add(this);
			}
			timer.Start();
		}

		//---------------------------------------------------------------------------
		public void Stop()
		{
			timer.Stop();
			lock (running)
			{
				running.Remove(this);
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Stops and starts again, the interval counting from now.
		/// </summary>
		public void Restart()
		{
			timer.Stop();
			Start();
		}

		//---------------------------------------------------------------------------
		public override string ToString()
		{
			return $"WatchDog '{name}': {interval} ms, {(autoReset ? "cyclic" : "once")}, {(timer.Enabled ? "running" : "stopped")}";
		}
	}
}
