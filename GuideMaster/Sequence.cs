/*
 * A Sequence is a named, numbered list of SequenceElement steps that XmlSerializer stores and
 * restores, with a batch size and read-only texts for list columns. Start and end times are
 * gathered from the elements, and ClearResults wipes each element's outcome so that these times
 * fall back to DateTime.MinValue. The parameterless constructor is the one XmlSerializer needs.
 * The other constructors build a named empty sequence, a copy with cloned elements, or a one-step
 * sequence around a single tightening. Some setters only act as triggers that refresh dependent
 * texts, and the type text is taken from how menuSequences classifies the element list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ControllerCore766;
using MyDebug;
using static GuideMaster.Global;

namespace GuideMaster
{
	/// <summary>
	/// XmlInclude lists the element subclasses so the serializer can write and read them inside
	/// ElementList.
	/// </summary>
	[System.Serializable]
	[XmlInclude(typeof(SE_Wait))]
	[XmlInclude(typeof(SE_Text))]
	[XmlInclude(typeof(SE_Tightening))]
	[XmlInclude(typeof(SE_Condition))]
	[XmlInclude(typeof(SE_Action))]
	[XmlInclude(typeof(SE_Dialog))]
	public class Sequence : INotifyPropertyChanged
	{
		/// <summary>
		/// Origin is read-only and marked XmlIgnore. Only the copy and tightening constructors set
		/// it, so default-built and loaded sequences stay Unset.
		/// </summary>
		public enum SequenceOrigin
		{
			Unset = 0,
			Sequence = 1,
			Tightening = 2
		}

		public ObservableCollection<SequenceElement> ElementList { get; set; }
        private string name;
        private int batchSize;

        public int Id { get; set; }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int BatchSize
        {
            get
            {
                return batchSize;
            }

            set
            {
                if (value != batchSize)
                {
                    batchSize = value;
                    // Only BatchSizeString is raised, because the list shows the text form and not
                    // the number.
                    NotifyPropertyChanged("BatchSizeString");
                }
            }
        }

        [XmlIgnore]
        public string BatchSizeString
        {
            get
            {
                // Example: -1 shows "∞", 0 shows an empty cell, 5 shows "5".
                if (BatchSize < 0)
                {
                    return "∞";
                }
                else if (BatchSize == 0)
                {
                    return "";
                }
                else
                {
                    return BatchSize.ToString();
                }
            }
        }

        [XmlIgnore]
        public DateTime ExecutionTimeStart
        {
            get
            {
                // An empty list gives MinValue. Elements never sent (skipped branches, conditions)
                // keep MinValue from ClearResults and are left out.
                if (ElementList.Count <= 0)
                {
                    return DateTime.MinValue;
                }
                return ElementList.Select(e => e.ExecutionTimeStart).Where(t => t != DateTime.MinValue).DefaultIfEmpty(DateTime.MinValue).Min();
            }
        }

        [XmlIgnore]
        public DateTime ExecutionTimeEnd
        {
            get
            {
                if (ElementList.Count <= 0)
                {
                    return DateTime.MinValue;
                }
                // MinValue entries never raise the maximum. Example: ends MinValue and 10:05 give
                // 10:05, and all MinValue gives MinValue.
                return ElementList.Max(e => e.ExecutionTimeEnd);
            }
        }

		[XmlIgnore]
		public int Entries
		{
			get
			{
				return this.ElementList.Count;
			}
			// The value is ignored. Assigning anything only refreshes Entries and IsVisible.
			set
			{
				NotifyPropertyChanged("Entries");
				NotifyPropertyChanged("IsVisible");
			}
		}

		[XmlIgnore]
		public int VisibleEntries
		{
			get
			{
				return this.ElementList.Count(s => s.VisibleInExecution == true);
			}
		}

		[XmlIgnore]
		public string EntriesString
		{
			get
			{
				int visibleEntries = VisibleEntries;
				// Example: 5 entries with 3 visible shows "3/5". With all 5 visible it shows "5".
				return (Entries == visibleEntries) ? string.Format("{0}", visibleEntries) : string.Format("{0}/{1}", visibleEntries, Entries);
			}
		}

		[XmlIgnore]
		public string EntriesEye
		{
			get
			{
				int visibleEntries = this.ElementList.Count(s => s.VisibleInExecution == true);
				// "N " marks a sequence in which at least one element is hidden in execution. It
				// stays blank when every element is visible.
				return (Entries == visibleEntries) ? "" : "N ";
			}
		}

		[XmlIgnore]
		public bool VisibleInExecutionChanged
		{
			// A write-only trigger. Any assignment refreshes the entry count texts.
			set
			{
				NotifyPropertyChanged("EntriesString");
				NotifyPropertyChanged("EntriesEye");
			}
		}

		
		[XmlIgnore]
		public string TypeString
		{
			get
			{
				return GetTypeString();
			}
		}

		[XmlIgnore]
		public bool UserCanSelect
		{
			get
			{
				return Global.menuSequences.UserCanSelectRow(this);
			}
		}

		[XmlIgnore]
		public SequenceOrigin Origin { get; }

		[XmlIgnore]
		public bool IsTightening { get; set; }

		[XmlIgnore]
		public int UniqueExecutionId { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public Sequence()
		{
			ElementList = new ObservableCollection<SequenceElement>();
            // These assignments run before any handler can subscribe, so no notification is
            // raised. A sequence built this way starts with batch size 1.
            Name = "0";
			Id = 0;
			BatchSize = 1;
		}

		/// <summary>
		/// Chaining keeps BatchSize at 1 from the default constructor. A null or empty name is
		/// replaced by the localized unnamed text.
		/// </summary>
		public Sequence(string name, int id) : this()
		{
			if (string.IsNullOrEmpty(name))
			{
				name = GetLoc("Misc_Unnamed");
			}
			ElementList = new ObservableCollection<SequenceElement>();
			Name = name;
			Id = id;
		}

		/// <summary>
		/// This does not chain to the default constructor. BatchSize is copied, and each element
		/// goes through Clone() rather than being shared.
		/// </summary>
		public Sequence(Sequence sequence, string name, int id)
		{
			ElementList = new ObservableCollection<SequenceElement>();
			foreach (SequenceElement element in sequence.ElementList)
			{
				// Clone gives the copy its own elements, so clearing results or editing steps in
				// the copy leaves the source sequence untouched.
				ElementList.Add(element.Clone());
			}
			Id = id;
			Name = name;
            BatchSize = sequence.BatchSize;
			Origin = SequenceOrigin.Sequence;
		}

		/// <summary>
		/// BatchSize is not set here, so it stays 0 and BatchSizeString shows empty.
		/// </summary>
		public Sequence(GmTightening tightening, string name, int id)
		{
			ElementList = new ObservableCollection<SequenceElement>();
			// The single tightening becomes step number 1 and is the only element in the list.
			var seTightening = new SE_Tightening();
			seTightening.Tightening = tightening;
			seTightening.Number = 1;
			ElementList.Add(seTightening);
			Id = id;
			Name = name;
			Origin = SequenceOrigin.Tightening;
		}

		public void ClearResults()
		{
			foreach (var se in this.ElementList)
			{
				// ExecutionSuccess becomes null, meaning no outcome yet, rather than false. The
				// cleared times drop the element out of the start calculation and out of the end
				// maximum.
				se.ExecutionSuccess = null;
				se.ExecutionTimeStart = DateTime.MinValue;
				se.ExecutionTimeEnd = DateTime.MinValue;
				se.ResultConditionSubType = SequenceElement.ConditionSubType.Unset;
			}
		}

		private string GetTypeString()
		{
			// Any classification other than Standard or Controller falls through to the unspecific
			// text.
			switch (Global.menuSequences.GetSequenceElementListType(this))
			{
				case MenuSequences.SequenceElementListType.Standard:
					return GetLoc("Sequences_Type_Standard");
				case MenuSequences.SequenceElementListType.Controller:
					return GetLoc("Sequences_Type_Controller");
				default:
					return GetLoc("Sequences_Type_Unspecific");
			}
		}
	}
}
