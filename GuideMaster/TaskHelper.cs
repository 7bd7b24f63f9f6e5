/*
 * Starts a background task and waits until it reports that it is running.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;

namespace GuideMaster
{
    public static class TaskHelper
    {
        public delegate void StartTaskDelegate(EventWaitHandle tr);

        /// <summary>
        /// The delegate receives the wait handle and must Set it once it is running; StartTask
        /// waits up to 1000 ms for that. If task is already non-null, nothing starts and true is
        /// returned, so the caller must clear the field when the task ends. On a timeout the task
        /// stays assigned and keeps running, and false is returned.
        /// </summary>
        public static bool StartTask(ref Task task, TaskHelper.StartTaskDelegate startTask, object inChargeFor)
        {
            EventWaitHandle taskRunning = new EventWaitHandle(false, EventResetMode.AutoReset);
            if (task != null)
            {
                MyDebug.MyDbg.WriteLine("Task already running");
                return true;
            }

            Stopwatch sw = new Stopwatch();
            MyDebug.MyDbg.WriteLine($"starting Task {startTask.Method.Name} for {inChargeFor}");
            sw.Start();
            task = Task.Run(() => startTask(taskRunning));

            var result = taskRunning.WaitOne(1000);
            sw.Stop();
            if (!result)
            {
                MyDebug.MyDbg.WriteLine(System.ConsoleColor.Red, $"### starting task timed out after {sw.ElapsedMilliseconds} ms ###");
                return false;
            }
            MyDebug.MyDbg.WriteLine($"started Task {startTask.Method.Name} for {inChargeFor} within {sw.ElapsedMilliseconds} ms");
            return true;
        }
    }
}
