using MyDebug;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TalriZo
{
    /// <summary>
    /// Class that manages access to a list of received commands. <br />
    /// </summary>
    public class ReceivedCommandRepository
    {
        /// <summary>
        /// Class that represent a received command.
        /// </summary>
        public class ReceiveCmd
        {
            private int num;

            public string Command { get; }
            public byte[] BinaryData { get; }

            /// <summary>
            /// Exactly one of Command and BinaryData is set; the other stays null.
            /// </summary>
            public bool IsBinary { get; }

            /// <summary>
            /// class that represent a received command
            /// </summary>
            public ReceiveCmd(string s, int c)
            {
                num = c;
                Command = s;
                IsBinary = false;
            }

            /// <summary>
            /// class that represent a received binary command
            /// </summary>
            public ReceiveCmd(byte[] buffer, int c)
            {
                num = c;
                BinaryData = buffer;
                IsBinary = true;
            }
        }

        private List<ReceiveCmd> receivedCommands;
        private Mutex listMutex;
        private EventWaitHandle eventWaitHandle;

        public int Counter { get; protected set; }

        /// <summary>
        /// Class that manages access to a list of received commands. <br />
        /// </summary>
        public ReceivedCommandRepository()
        {
            Counter = 0;
            listMutex = new Mutex();
            // Starts unsignalled; every Add signals it, and only GetReceiveCmd and Clear reset it.
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            receivedCommands = new List<ReceiveCmd>();
        }

        /// <summary>
        /// Adds strings to the list of received commands; a waiting GetReceiveCmd wakes once, when
        /// all of them are in.
        /// </summary>
        public void Add(params string[] cmds)
        {
            LockList();
            // The counter is incremented under the lock, so numbers are unique and follow arrival
            // order, starting at 0.
            foreach (string cmd in cmds) receivedCommands.Add(new ReceiveCmd(cmd, Counter++));
            // Set is called while the lock is held, so a woken reader always finds the new entries
            // already in the list.
            eventWaitHandle.Set();
            UnlockList();

        }

        public void Add(byte[] buffer)
        {
            LockList();
            receivedCommands.Add(new ReceiveCmd(buffer, Counter++));
            eventWaitHandle.Set();
            UnlockList();

        }

        /// <summary>
        /// Returns the last valid entry of the receivedcommands.
        /// If there are more entries, theese are cleared.
        /// Waits maximal the passed timeout for an entry like Console.ReadLine.
        /// </summary>
        /// <param name="timeout">max. wait time</param>
        /// <param name="includeOldEntries">yes => return the oldest; false => return the youngest and clear the rest</param>
        /// <returns>youngest or eldest entry of the received commands or null</returns>
        public ReceiveCmd GetReceiveCmd(int timeout, bool includeOldEntries = false)
        {
            ReceiveCmd result = null;
            LockList();
            if (receivedCommands.Count == 0)
            {
                // Release the lock before waiting, or Add could never take it to signal the event
                // and the wait would always time out.
                UnlockList();

                // wait for next entry with passed maximum timeout
                if (!eventWaitHandle.WaitOne(timeout))
                {
                    return null;
                }
                // The event is manual-reset and stays signalled until reset, so it is cleared here
                // before the list is read again.
                eventWaitHandle.Reset();
                LockList();
            }
            // list still empty after waiting?
            if (receivedCommands.Count == 0)
            {
                UnlockList();
                MyDbg.WriteLine("GetReceiveCmd() empty list (should never happen)");
                return null;
            }
            // return result
            if (includeOldEntries)
            {
                // we get the eldest entry; the rest of the list will be after the next call of this method
                result = receivedCommands[0];
                receivedCommands.RemoveAt(0);
            }
            else
            {
                // We back off the youngest entry and clear the rest.
                // This ensures that we always use the newest when the last access is further back.
                result = receivedCommands[^1];
                if (receivedCommands.Count > 1)
                {
                    MyDbg.WriteLine(ConsoleColor.Blue, $"clearing obsolete entries: {receivedCommands.Count - 1}");
                }
                // All older entries are dropped together with the one returned.
                receivedCommands.Clear();
            }
            // Clearing the signal after taking an entry makes the next call wait for a new Add
            // instead of returning at once.
            eventWaitHandle.Reset();
            UnlockList();
            return result;
        }

        public void Clear()
        {
            LockList();
            if (receivedCommands.Count > 0)
            {
                MyDbg.WriteLine(ConsoleColor.Blue, $"Clear obsolete entries: {receivedCommands.Count}");
                receivedCommands.Clear();
                eventWaitHandle.Reset();
            }
            UnlockList();

        }


        private void LockList()
        {
            listMutex.WaitOne();
        }
        private void UnlockList()
        {
            // ReleaseMutex must run on the same thread that called LockList.
            listMutex.ReleaseMutex();
        }
    }
}
