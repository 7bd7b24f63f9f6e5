/*
 * Describes a job as an id, a name, option settings and an ordered list of JobStep entries;
 * JobRepository stores lists of these as XML.
 */
using System;
using System.Collections.Generic;
using OpenProtocolInterpreter;
using System.Xml.Serialization;
using MyDebug;

namespace ControllerCore766
{
    [Serializable]
    public class Job
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ForcedOrder ForcedOrder { get; set; }
        public JobBatchMode JobBatchMode { get; set; }
        public bool LockAtJobDone { get; set; }
        public ToolLoosening ToolLoosening { get; set; }
        public List<JobStep> StepList { get; set; }
        /// <summary>
        /// The three [XmlIgnore] members are not written to file, so after a load BatchCounter is 0
        /// and JobStatus is NotCompleted from the constructor, while NumberOfSteps follows the
        /// loaded StepList.
        /// </summary>
        [XmlIgnore]
        public int NumberOfSteps => StepList.Count;
        [XmlIgnore]
        public int BatchCounter { get; set; }
        [XmlIgnore]
        public JobStatus JobStatus { get; set; }

        public Job()
        {
            StepList = new List<JobStep>();
            ForcedOrder = ForcedOrder.ForcedOrder;
            ToolLoosening = ToolLoosening.Disable;
            BatchCounter = 0;
            JobStatus = JobStatus.NotCompleted;
            JobBatchMode = JobBatchMode.BothOkAndNokTightenings;
        }
        public Job(int id, string name) : this()
        {
            Id = id;
            Name = name;
        }
        public void AddJobStep(JobStep jle)
        {
            StepList.Add(jle);
        }
    }
}
