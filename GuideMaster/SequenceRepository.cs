/*
 * Holds the sequence list in an observable collection and saves or loads it as one XML file in the
 * data folder. Saving and loading take a static mutex, so these calls from any repository instance
 * in the process run one at a time. The list is created only by LoadList, so the other members
 * need that call first. Loaded sequences have their results cleared before the list is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using MyDebug;
using ControllerCore766;


namespace GuideMaster
{
	public class SequenceRepository : XmlRepository
	{
		ControllerCore controllerCore;
		string dataPath;

		public ObservableCollection<Sequence> observableSequenceList;
		/// <summary>
		/// Static, so every instance shares it; as a Mutex, it must be released on the same thread
		/// that acquired it.
		/// </summary>
		private static readonly Mutex loadSaveMutex = new Mutex();


		public SequenceRepository(ControllerCore controllerCore) : base()
		{
			this.controllerCore = controllerCore;
			this.dataPath = controllerCore.loadSave.GetDataPath();
		}

		public int GetFreeId()
		{
			MyDbg.WriteLine(string.Format("lowestFreeId: {0}", GetLowestFreeId(observableSequenceList.Select(x => x.Id))));
			return GetLowestFreeId(observableSequenceList.Select(x => x.Id));
		}

		public void ClearList()
		{
			observableSequenceList.Clear();
		}

		/// <summary>
		/// Returns a separate List snapshot, so changing the returned list does not change the
		/// repository.
		/// </summary>
		public List<Sequence> GetEntries()
		{
			return observableSequenceList.ToList();
		}

		public bool SaveList(string fileName = Constants.sequenceListFileName)
		{
			return SaveList(observableSequenceList, fileName);
		}

		/// <summary>
		/// Writes any given collection, not only the repository's own, to the named file in the
		/// data folder.
		/// </summary>
		public bool SaveList(ObservableCollection<Sequence> saveList, string fileName)
		{
			// wait until no other instance operates the repository database
			loadSaveMutex.WaitOne();

			bool returnValue = true;
			string path = Path.Combine(Global.dataFolderName, fileName);
			XmlSerializer x = new XmlSerializer(typeof(ObservableCollection<Sequence>));
			try
			{
				TextWriter tw = new StreamWriter(path);
				x.Serialize(tw, saveList);
				tw.Close();
				MyDbg.WriteLine(string.Format("saved {0} Sequences", saveList.Count));
			}
			catch (Exception e)
			{
				MyDbg.WriteLine(string.Format("SaveList() unable to create stream writer '{0}' {1}", path, e));
				returnValue = false;
			}

			// Released on success and failure alike, because exceptions from writing are caught
			// above.
			loadSaveMutex.ReleaseMutex();
			return returnValue;
		}

		public bool LoadList(string fileName = Constants.sequenceListFileName)
		{
			MyDbg.WriteLine("SequenceRepository.LoadList() ...");
			// wait until no other instance operates the repository database
			loadSaveMutex.WaitOne();

			bool returnValue = true;
			string path = Path.Combine(Global.dataFolderName, fileName);
			XmlSerializer x;
			try
			{
				x = new XmlSerializer(typeof(ObservableCollection<Sequence>));
			}
			catch (Exception e)
			{
				MyDbg.WriteLine(string.Format("new XmlSerializer(typeof(ObservableCollection<Sequence>)) failed: {0}", e));
				// A serializer that cannot be built is rethrown instead of being reported as
				// false.
				throw;
			}

			try
			{
				using (TextReader tr = new StreamReader(path))
				{
					observableSequenceList = (ObservableCollection<Sequence>)x.Deserialize(tr);
					tr.Close();
				}
				MyDbg.WriteLine(string.Format("loaded {0} Sequences", observableSequenceList.Count));
			}
			catch (Exception e)
			{
				MyDbg.WriteLine(string.Format("LoadList() unable to create stream reader '{0}' {1}", path, e));
				returnValue = false;
				// A failed load leaves an empty list, so callers still get a usable collection.
				observableSequenceList = new ObservableCollection<Sequence>();
			}

			// Runs even after a failed load, when it iterates over the empty list.
			PostLoad();

			loadSaveMutex.ReleaseMutex();

			MyDbg.WriteLine("SequenceRepository.LoadList() done");
			return returnValue;
		}

		void PostLoad()
		{
			foreach (var sequence in observableSequenceList)
			{
				sequence.ClearResults();
			}
		}

		public int Count()
		{
			return observableSequenceList.Count;
		}
	}
}
