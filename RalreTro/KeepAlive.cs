/*
 * Runs two watchdogs. The cyclic one is created with auto reset and calls cyclicAction every 7000
 * ms. The timeout one has auto reset off and calls timeoutAction after 10000 ms unless
 * RestartTimeout pushes it back first. Start and Stop always act on both watchdogs together.
 */
using MyDebug;
using AlredorBasics;
using System;

namespace RalreTro
    {
    public class KeepAlive
        {
        /// <summary>
        /// the watchdog for a keepalive-read-timeout 
        /// </summary>
        private readonly WatchDog keepAliveTimeout;
        private readonly WatchDog keepAliveCyclic;
        /// <summary>
        /// The 7000 ms cycle is 3000 ms shorter than the 10000 ms timeout.
        /// </summary>
        private const int cyclicMs = 7000;
        private const int timeoutMs = 10000;
        private readonly Action cyclicAction;
        private readonly Action timeoutAction;

        public KeepAlive(Action cyclicAction, Action timeoutAction)
            {
            this.cyclicAction = cyclicAction;
            this.timeoutAction = timeoutAction;

            keepAliveTimeout = new WatchDog( "KeepAlive-Watchdog", timeoutMs, KeepAliveTimedOut, false );   // auto reset off
            keepAliveCyclic = new WatchDog( "KeepAlive-Cyclic", cyclicMs, KeepAliveCyclic, true );
            }

       

        public void Start()
            {
            keepAliveTimeout.Start();
            keepAliveCyclic.Start();
            }
        public void Stop()
            {
            keepAliveTimeout.Stop();
            keepAliveCyclic.Stop();
            }

        public void RestartTimeout() => keepAliveTimeout.Restart();
        public void RestartCyclic() => keepAliveCyclic.Restart();

        /// <summary>
        /// If cyclicAction is null, each tick does nothing.
        /// </summary>
        private void KeepAliveCyclic() => cyclicAction?.Invoke();

        private void KeepAliveTimedOut()
            {
            MyDbg.WriteLine( $"KeepAliveTimedOut()" );
            timeoutAction?.Invoke();
            }

        /// <summary>
        /// Interval shows cyclicMs, while Timeout shows whatever the timeout WatchDog's ToString
        /// returns, not timeoutMs.
        /// </summary>
        public override string ToString() => $"VxWatchDog: Interval: {cyclicMs}, Timeout: {keepAliveTimeout}";
        }
    }
