/*
 * Models a job: an id, a name, ordering, batch-mode, lock and tool-loosening settings, and a list
 * of steps, all XML-serializable except the derived and state members. Setters notify only on real
 * changes. Each notification with listeners moves ChangeState to Changed unless the job is New,
 * and any state other than Unchanged enables Global.menuJobs.UpdateController. The *String
 * properties turn the numeric and boolean settings into localized text, and the setters of the
 * underlying values also notify for them so bound labels refresh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace GuideMaster
{
    [Serializable]
    public class GmJob :INotifyPropertyChanged
    {
        public int Id { get; set; }

        private string name ;

        public string Name
        {
            get { return name; }
            set { if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged();
                };  
            }
        }

        private int forcedOrder ;
        public int ForcedOrder
        {
            get { return forcedOrder; }
            set { if (value != forcedOrder)
                {
                    forcedOrder = value;
                    NotifyPropertyChanged();
                };  
            }
        }

        private int jobBatchMode;
        public int JobBatchMode
        {
            get { return jobBatchMode; }
            set
            {
                if (value != jobBatchMode)
                {
                    jobBatchMode = value;
                    NotifyPropertyChanged();
                    // Raising for the derived text lets a bound label update. This second raise
                    // finds ChangeState already settled, so it causes no further state change.
                    NotifyPropertyChanged( "JobBatchModeString" );
                }
            }
        }

        private bool lockAtJobDone;
        public bool LockAtJobDone
        {
            get { return lockAtJobDone; }
            set
            {
                if (value != lockAtJobDone)
                {
                    lockAtJobDone = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("LockAtJobDoneString");
                }
            }
        }

        private int toolLoosening;
        public int ToolLoosening
        {
            get { return toolLoosening; }
            set
            {
                if (value != toolLoosening)
                {
                    toolLoosening = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ToolLooseningString");
                }
            }
        }
        public List<GmJobStep> StepList { get; set; }

        /// <summary>
        /// The count is read from the step list. The setter ignores its value and only raises a
        /// notification, so assigning anything refreshes bindings of the count and, with listeners,
        /// marks the job Changed unless it is New.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int NumberOfSteps 
        { 
            get { return StepList.Count; }
            set { NotifyPropertyChanged(); }
        }

        private GmChangeState changeState;

        /// <summary>
        /// Not stored in XML, so every loaded job starts with the default value of GmChangeState.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public GmChangeState ChangeState
        {
            get { return changeState; }
            set
            {
                if (value != changeState)
                {
                    changeState = value;
                    // Only ChangeStateString is raised. NotifyPropertyChanged skips the state
                    // update for that name, which keeps this setter from calling itself again.
                    NotifyPropertyChanged("ChangeStateString");
                    ChangeStateSet();
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string ChangeStateString
        {
            get { return Global.GetChangeStateName(ChangeState); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string ToolLooseningString
        {
            get 
            {
                // 0 means allowed and 1 means not allowed. 2 means allowed after a fail, with the
                // placeholder %1 filled from SolteLor.Synonym.FailValue. Any other value gives an
                // empty text.
                switch (ToolLoosening)
                {
                    case 0:
                        return Global.GetLoc("Jobs_Combo_Allowed");
                    case 1: 
                        return Global.GetLoc("Jobs_Combo_NotAllowed");
                    case 2: 
                        return Global.GetLoc("Jobs_Combo_AllowedAfterFail").Replace("%1", SolteLor.Synonym.FailValue);
                    default: return "";
                }
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string JobBatchModeString
        {
            get { 
                // 0 shows only the pass value in %1, and 1 shows the pass and fail values in %1
                // and %2. Other values give an empty text.
                switch (JobBatchMode)
                {
                    case 0: 
                        return Global.GetLoc("Jobs_Combo_OnlyPass").Replace("%1", SolteLor.Synonym.PassValue);
                    case 1: 
                        return Global.GetLoc("Jobs_Combo_PassAndFail")
                            .Replace("%1", SolteLor.Synonym.PassValue)
                            .Replace("%2", SolteLor.Synonym.FailValue);
                    default: return "";
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string LockAtJobDoneString
        {
            get
            {
                if (LockAtJobDone)
                    return Global.GetLoc("Jobs_Lock_Yes");
                else
                    return Global.GetLoc("Jobs_Lock_No");
            }
        }
        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // Example: setting Name on an Unchanged job raises Name, then sets ChangeState to
                // Changed, which raises ChangeStateString and enables the update control. A New
                // job stays New.
                if (propertyName != "ChangeStateString")
                    if (ChangeState != GmChangeState.New)
                        ChangeState = GmChangeState.Changed;
            }
        }
        #endregion
        /// <summary>
        /// Only enables the button. Setting Unchanged leaves it as it was.
        /// </summary>
        void ChangeStateSet()
        {
            if (ChangeState != GmChangeState.Unchanged)
                Global.menuJobs.UpdateController.IsEnabled = true;
        }

        #region ctor

        /// <summary>
        /// Name is set through its setter while no handler is attached, so it turns null into ""
        /// without notifying or touching ChangeState.
        /// </summary>
        public GmJob()
        {
            StepList = new List<GmJobStep>();
            Name = "";
        }

        public GmJob(int id): this ()
        {
            Id = id;
        }

        #endregion  // ctor

    }
}
