using System;
using System.IO;
using static MyDebug.MyDbg;

namespace ControllerCore766
{
    /// <summary>
    /// Wraps a FileSystemWatcher for one file in one folder.
    /// </summary>
    public class Notify
    {
        public FileSystemWatcher watcher;

        public Notify(string path, string fileName, FileSystemEventHandler handler)
        {

            watcher = Create(path, fileName, handler);

        }

        FileSystemWatcher Create(string path, string filter, FileSystemEventHandler handler)
        {

            // A null handler falls back to one that only logs the event.
            if (handler == null)
                handler = OnChanged;

            // Create a new FileSystemWatcher and set its properties. No LastAccess: reading the
            // file on a reload would report it again.
            FileSystemWatcher newWatcher = new FileSystemWatcher(path, filter)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                    | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            // Add event handlers.
            newWatcher.Changed += handler;
            newWatcher.Created += handler;
            newWatcher.Deleted += handler;
            newWatcher.Disposed += OnDisposed;

            return newWatcher;

        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
  
            WriteLine(string.Format("Default-Handler Notify on File: {0} {1}", e.FullPath, e.ChangeType));

        }

        private void OnDisposed(object source, EventArgs e)
        {

            WriteLine(string.Format("Default-Handler Notify Disposed"));

        }


        /// <summary>
        /// Switches the watcher back on after Stop.
        /// </summary>
        public void Start()
        {
            watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {

            // Only stops raising events; the watcher itself is not disposed.
            watcher.EnableRaisingEvents = false;
            WriteLine("Watcher stopped at '" + watcher.Path + "' for '" + watcher.Filter + "'");
        }

    }
}
