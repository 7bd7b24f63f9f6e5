// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Job: MID 0030-0038 and the job step class ParameterSet.
// Written from the callers in GuideMaster and the public description of Open Protocol.
// Job ids are 2 digits in revision 1 and 4 digits from revision 2 on.
using System;
using System.Collections.Generic;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.Job
{
    /// <summary>
    /// One step of a job list in MID 0033.
    /// Revision 1: "ChannelId(2):TypeId(3):AutoValue(1):BatchSize(2);"; from revision 2 also
    /// ":Socket(2):JobStepName(25):JobStepType(2)" before the ';'.
    /// </summary>
    public class ParameterSet
    {
        public int ChannelId { get; set; }
        /// <summary>Parameter set id of the step.</summary>
        public int TypeId { get; set; }
        public bool AutoValue { get; set; }
        public int BatchSize { get; set; }
        public int Socket { get; set; }
        public string JobStepName { get; set; } = string.Empty;
        public int JobStepType { get; set; }

        internal string Pack(int revision)
        {
            string s = FieldText.Number(ChannelId, 2) + ":" + FieldText.Number(TypeId, 3) + ":" + (AutoValue ? "1" : "0") + ":" + FieldText.Number(BatchSize, 2);
            if (revision >= 2)
                s += ":" + FieldText.Number(Socket, 2) + ":" + FieldText.Text(JobStepName, 25) + ":" + FieldText.Number(JobStepType, 2);
            return s + ";";
        }

        internal static ParameterSet Parse(string entry, int revision)
        {
            // The step name has a fixed width, so the fields are read by position, not split at ':'.
            var p = new ParameterSet();
            p.ChannelId = FieldText.ToInt(Part(entry, 0, 2));
            p.TypeId = FieldText.ToInt(Part(entry, 3, 3));
            p.AutoValue = Part(entry, 7, 1) == "1";
            p.BatchSize = FieldText.ToInt(Part(entry, 9, 2));
            if (revision >= 2)
            {
                p.Socket = FieldText.ToInt(Part(entry, 12, 2));
                p.JobStepName = Part(entry, 15, 25);
                p.JobStepType = FieldText.ToInt(Part(entry, 41, 2));
            }
            return p;
        }

        internal static int PackedLength(int revision) => revision >= 2 ? 43 : 11;

        private static string Part(string s, int start, int size)
        {
            if (start >= s.Length)
                return string.Empty;
            return s.Substring(start, Math.Min(size, s.Length - start));
        }
    }

    internal static class JobIdWidth
    {
        internal static int Size(int revision) => revision >= 2 ? 4 : 2;
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0030 Job ID upload request. No data.
    /// </summary>
    public class Mid0030 : Mid
    {
        public const int MID = 30;

        public Mid0030() : this(2) { }
        private Mid0030(int revision) : base(MID, revision) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0031 Job ID upload reply: number of jobs, then each job id (2 digits in revision 1,
    /// 4 digits from revision 2), no prefixes.
    /// </summary>
    public class Mid0031 : Mid
    {
        public const int MID = 31;

        public int TotalJobs { get; set; }
        public List<int> JobIds { get; set; } = new List<int>();

        public Mid0031() : this(2) { }
        private Mid0031(int revision) : base(MID, revision) { }

        public override string Pack()
        {
            int size = JobIdWidth.Size(HeaderData.Revision);
            var writer = new FieldWriter().Number(0, TotalJobs, size);
            foreach (int id in JobIds)
                writer.Number(0, id, size);
            return BuildPackage(writer.ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            int size = JobIdWidth.Size(HeaderData.Revision);
            var reader = new FieldReader(package);
            TotalJobs = reader.Number(false, size);
            JobIds = new List<int>();
            for (int i = 0; i < TotalJobs && !reader.AtEnd; i++)
                JobIds.Add(reader.Number(false, size));
            return this;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0032 Job data upload request: the job id, without prefix.
    /// </summary>
    public class Mid0032 : Mid
    {
        public const int MID = 32;

        public int JobId { get; set; }

        public Mid0032() : this(3) { }
        public Mid0032(int revision) : base(MID, revision) { }

        public override string Pack()
        {
            return BuildPackage(new FieldWriter().Number(0, JobId, JobIdWidth.Size(HeaderData.Revision)).ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            JobId = new FieldReader(package).Number(false, JobIdWidth.Size(HeaderData.Revision));
            return this;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0033 Job data upload reply (also sent to a controller to store a job). Prefixed fields:
    /// 01 job id, 02 name (25), 03 forced order (1), 04 max time for first tightening (4),
    /// 05 max time to complete job (5), 06 job batch mode (1), 07 lock at job done (1),
    /// 08 use line control (1), 09 repeat job (1), 10 tool loosening (1), 11 reserved (1),
    /// 12 number of parameter sets (2), 13 job list (one <see cref="ParameterSet"/> after the other).
    /// </summary>
    public class Mid0033 : Mid
    {
        public const int MID = 33;
        private const int LAST_REVISION = 3;

        public int JobId { get; set; }
        public string JobName { get; set; } = string.Empty;
        public ForcedOrder ForcedOrder { get; set; }
        /// <summary>
        /// These header fields of MID 0033 are private in this stub, so they can be set only
        /// through the long constructor or Parse; the library has them as public properties.
        /// </summary>
        private int MaxTimeForFirstTightening { get; set; }
        private int MaxTimeToCompleteJob { get; set; }
        public JobBatchMode JobBatchMode { get; set; }
        public bool LockAtJobDone { get; set; }
        private bool UseLineControl { get; set; }
        private bool RepeatJob { get; set; }
        public ToolLoosening ToolLoosening { get; set; }
        private int Reserved { get; set; }
        private int NumberOfParameterSets { get; set; }
        public List<ParameterSet> ParameterSetList { get; set; } = new List<ParameterSet>();

        public Mid0033() : this(LAST_REVISION) { }
        private Mid0033(int revision) : base(MID, revision) { }

        public Mid0033(int jobId, string jobName, ForcedOrder forcedOrder, int maxTimeForFirstTightening,
            int maxTimeToCompleteJob, JobBatchMode jobBatchMode, bool lockAtJobDone, bool useLineControl,
            bool repeatJob, ToolLoosening toolLoosening, int reserved, int numberOfParameterSets,
            List<ParameterSet> parameterSetList, int revision = LAST_REVISION) : this(revision)
        {
            JobId = jobId;
            JobName = jobName;
            ForcedOrder = forcedOrder;
            MaxTimeForFirstTightening = maxTimeForFirstTightening;
            MaxTimeToCompleteJob = maxTimeToCompleteJob;
            JobBatchMode = jobBatchMode;
            LockAtJobDone = lockAtJobDone;
            UseLineControl = useLineControl;
            RepeatJob = repeatJob;
            ToolLoosening = toolLoosening;
            Reserved = reserved;
            NumberOfParameterSets = numberOfParameterSets;
            ParameterSetList = parameterSetList ?? new List<ParameterSet>();
        }

        public override string Pack()
        {
            int revision = HeaderData.Revision;
            var writer = new FieldWriter()
                .Number(1, JobId, JobIdSize)
                .Text(2, JobName, 25)
                .Number(3, (int)ForcedOrder, 1)
                .Number(4, MaxTimeForFirstTightening, 4)
                .Number(5, MaxTimeToCompleteJob, 5)
                .Number(6, (int)JobBatchMode, 1)
                .Number(7, LockAtJobDone ? 1 : 0, 1)
                .Number(8, UseLineControl ? 1 : 0, 1)
                .Number(9, RepeatJob ? 1 : 0, 1)
                .Number(10, (int)ToolLoosening, 1)
                .Number(11, Reserved, 1)
                .Number(12, NumberOfParameterSets, 2)
                .Raw("13");
            foreach (var p in ParameterSetList)
                writer.Raw(p.Pack(revision));
            return BuildPackage(writer.ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            int revision = HeaderData.Revision;
            var reader = new FieldReader(package);
            JobId = reader.Number(true, JobIdSize);
            JobName = reader.Text(true, 25);
            ForcedOrder = (ForcedOrder)reader.Number(true, 1);
            MaxTimeForFirstTightening = reader.Number(true, 4);
            MaxTimeToCompleteJob = reader.Number(true, 5);
            JobBatchMode = (JobBatchMode)reader.Number(true, 1);
            LockAtJobDone = reader.Number(true, 1) == 1;
            UseLineControl = reader.Number(true, 1) == 1;
            RepeatJob = reader.Number(true, 1) == 1;
            ToolLoosening = (ToolLoosening)reader.Number(true, 1);
            Reserved = reader.Number(true, 1);
            NumberOfParameterSets = reader.Number(true, 2);
            string list = reader.Rest(true);
            ParameterSetList = new List<ParameterSet>();
            int entryLength = ParameterSet.PackedLength(revision) + 1;
            for (int pos = 0; pos + ParameterSet.PackedLength(revision) <= list.Length; pos += entryLength)
                ParameterSetList.Add(ParameterSet.Parse(list.Substring(pos, ParameterSet.PackedLength(revision)), revision));
            return this;
        }

        private int JobIdSize => JobIdWidth.Size(HeaderData.Revision);
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0034 Job info subscribe. No data.
    /// </summary>
    public class Mid0034 : Mid
    {
        public const int MID = 34;

        public Mid0034() : this(1, 0) { }

        /// <param name="revision">Revision of MID 0035 wanted.</param>
        /// <param name="noAckFlag">1 = the controller shall not wait for MID 0036.</param>
        public Mid0034(int revision, int noAckFlag) : base(MID, revision)
        {
            HeaderData.NoAckFlag = noAckFlag == 1;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0035 Job info. Prefixed fields: 01 job id, 02 job status (1), 03 job batch mode (1),
    /// 04 job batch size (4), 05 job batch counter (4), 06 time stamp (19).
    /// </summary>
    public class Mid0035 : Mid
    {
        public const int MID = 35;

        private readonly IValueConverter<DateTime> _dateConverter = new DateConverter();

        public int JobId { get; set; }
        public JobStatus JobStatus { get; set; }
        private JobBatchMode JobBatchMode { get; set; }
        public int JobBatchSize { get; set; }
        public int JobBatchCounter { get; set; }
        /// <summary>
        /// TimeStamp is private here, so a parsed MID 0035 keeps its time stamp hidden from callers
        /// and Pack always sends the default value; the library's MID 0035 exposes it publicly.
        /// </summary>
        private DateTime TimeStamp { get; set; }

        public Mid0035() : this(2) { }
        private Mid0035(int revision) : base(MID, revision) { }

        public override string Pack()
        {
            return BuildPackage(new FieldWriter()
                .Number(1, JobId, JobIdWidth.Size(HeaderData.Revision))
                .Number(2, (int)JobStatus, 1)
                .Number(3, (int)JobBatchMode, 1)
                .Number(4, JobBatchSize, 4)
                .Number(5, JobBatchCounter, 4)
                .Text(6, _dateConverter.Convert(TimeStamp), 19)
                .ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            var reader = new FieldReader(package);
            JobId = reader.Number(true, JobIdWidth.Size(HeaderData.Revision));
            JobStatus = (JobStatus)reader.Number(true, 1);
            JobBatchMode = (JobBatchMode)reader.Number(true, 1);
            JobBatchSize = reader.Number(true, 4);
            JobBatchCounter = reader.Number(true, 4);
            TimeStamp = _dateConverter.Convert(reader.Text(true, 19));
            return this;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0036 Job info acknowledge. No data.
    /// </summary>
    public class Mid0036 : Mid
    {
        public const int MID = 36;

        public Mid0036() : base(MID, 1) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0037 Job info unsubscribe. No data.
    /// </summary>
    public class Mid0037 : Mid
    {
        public const int MID = 37;

        public Mid0037() : this(1) { }
        public Mid0037(int revision) : base(MID, revision) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0038 Select job: the job id (2 digits in revision 1, 4 from revision 2), no prefix.
    /// </summary>
    public class Mid0038 : Mid
    {
        public const int MID = 38;

        /// <summary>
        /// JobId is private in this stub, so callers can set it only through the constructor and
        /// can never read it back, not even after Parse; the library's MID 0038 has it as a public
        /// property.
        /// </summary>
        private int JobId { get; set; }

        public Mid0038() : this(0, 2) { }

        public Mid0038(int jobId, int revision) : base(MID, revision)
        {
            JobId = jobId;
        }

        public override string Pack()
        {
            return BuildPackage(new FieldWriter().Number(0, JobId, JobIdWidth.Size(HeaderData.Revision)).ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            JobId = new FieldReader(package).Number(false, JobIdWidth.Size(HeaderData.Revision));
            return this;
        }
    }
}
