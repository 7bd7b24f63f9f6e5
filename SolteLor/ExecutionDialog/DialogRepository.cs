/*
 * Saves and loads a collection of execution dialog entries as XML in the file at the given path.
 * Neither method lets file errors escape: Save returns false and Load returns null, each after
 * logging the path to the debug output. Properties marked XmlIgnore on ExecutionDialogEntry, such
 * as callbacks, the window and the result text, are not written, so loaded entries come back with
 * those unset.
 */
using MyDebug;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace SolteLor.ExecutionDialog
{
    class DialogRepository
    {
        public bool Save(string name, ObservableCollection<ExecutionDialogEntry> entries)
        {
            // The serializer is built outside the try, so a failure constructing it reaches the
            // caller, unlike in Load.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ObservableCollection<ExecutionDialogEntry>));

            try
            {
                TextWriter WriteFileStream = new StreamWriter(name);
                xmlSerializer.Serialize(WriteFileStream, entries);
                WriteFileStream.Close();
                MyDbg.WriteLine("saved settings");
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine("Save Dialogs: unable to create stream writer '" + name + "'");
            }

            return false;
        }
        public ObservableCollection<ExecutionDialogEntry> Load(string name)
        {
            XmlSerializer xmlSerializer;
            try
            {
                xmlSerializer = new XmlSerializer(typeof(ObservableCollection<ExecutionDialogEntry>));
            }
            catch (Exception ex)
            {
                MyDbg.WriteLine(String.Format("new XmlSerializer() failed: {0}", ex));
                return null;
            }

            try
            {
                using (StreamReader ReadFileStream = new StreamReader(name))
                {
                    // The cast expects the file's root element to be a collection of entries; a
                    // different or malformed file throws, and the catch below turns that into a
                    // null result.
                    ObservableCollection<ExecutionDialogEntry> mydata = (ObservableCollection<ExecutionDialogEntry>)xmlSerializer.Deserialize(ReadFileStream);
                    ReadFileStream.Close();
                    MyDbg.WriteLine("loaded dialogs");
                    return mydata;
                }
            }
            catch (Exception ex)
            {
                MyDbg.WriteLine(string.Format("Load Settings: unable to create stream reader '{0}': {1}", name, ex));
            }
            return null;
        }

    }
}
