/*
 * Describes one step of a job: number, channel, parameter set id, auto flag, batch size, socket,
 * name and type. Each setter notifies only on a real change. The step keeps a non-serialized link
 * to its owning job, and every notification with listeners sets that job's ChangeState to Changed,
 * which ties step edits to the job's update control.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace GuideMaster
{
    [Serializable]
    public class GmJobStep: INotifyPropertyChanged
    {
        public int Number { get; set; }

        /// <summary>
        /// Not written to XML. GmJobRepository.Load sets it after reading and the constructor that
        /// takes a job sets it, while the parameterless constructor leaves it null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public GmJob gmJob;

        private int channelId;

        public int ChannelId
        {
            get { return channelId; }
            set
            {
                if (value != channelId)
                {
                    channelId = value;
                    NotifyPropertyChanged();
                    
                };  
            }
        }
        private int psetId;

        public int PsetId
        {
            get { return psetId; }
            set
            {
                if (value != psetId)
                {
                    psetId = value;
                    NotifyPropertyChanged();
                    
                };  
            }
        }
        private bool autoValue;
        public bool AutoValue
        {
            get { return autoValue; }
            set
            {
                if (value != autoValue)
                {
                    autoValue = value;
                    NotifyPropertyChanged();
                };
            }
        }
        private int batchSize;

        public int BatchSize
        {
            get { return batchSize; }
            set
            {
                if (value != batchSize)
                {
                    batchSize = value;
                    NotifyPropertyChanged();
                };
            }
        }
        private int socket;

        public int Socket
        {
            get { return socket; }
            set
            {
                if (value != socket)
                {
                    socket = value;
                    NotifyPropertyChanged();
                };
            }
        }

        private string jobStepName;
        public string JobStepName
        {
            get { return jobStepName; }
            set
            {
                if (value != jobStepName)
                {
                    jobStepName = value;
                    NotifyPropertyChanged();
                };  
            }
        }
        private int jobStepType;
        public int JobStepType
        {
            get { return jobStepType; }
            set
            {
                if (value != jobStepType)
                {
                    jobStepType = value;
                    NotifyPropertyChanged();
                };  
            }
        }

        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // Changed is assigned directly, so unlike the job's own notifications this also
                // turns a New job into Changed. gmJob must be set before any handler is attached,
                // because with it null this line throws.
                gmJob.ChangeState = GmChangeState.Changed;

            }
        }
        #endregion


        #region ctor

        /// <summary>
        /// Used by XmlSerializer. The name starts as "" and the other values stay at 0 or false
        /// until the reader fills them.
        /// </summary>
        public GmJobStep()
        {
            jobStepName = "";
        }

        /// <summary>
        /// Fields are set directly, so no notification fires. A null name becomes "", and Number,
        /// ChannelId, AutoValue, Socket and JobStepType keep their defaults.
        /// </summary>
        public GmJobStep(GmJob gmJob, int psetId, int batchSize, string jobStepName)
        {
            this.gmJob = gmJob;
            this.psetId = psetId;
            this.batchSize = batchSize;
            this.jobStepName = jobStepName == null ? "" : jobStepName;
        }

        #endregion  // ctor

    }
}
