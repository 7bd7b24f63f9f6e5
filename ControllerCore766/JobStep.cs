/*
 * Holds one step of a job, mainly a pset id and a batch size, plus channel, socket, type and name
 * fields that the constructors default to 0, false or an empty string.
 */
using System;
using OpenProtocolInterpreter;

namespace ControllerCore766
{
    [Serializable]
    public class JobStep
    {
        public int ChannelId { get; set; }
        public int PsetId { get; set; }
        public bool AutoValue { get; set; }
        public int BatchSize { get; set; }
        public int Socket { get; set; }
        public string JobStepName { get; set; }
        public int JobStepType { get; set; }
        public JobStep()
        {
            ChannelId = 0;
            AutoValue = false;
            Socket = 0;
            JobStepType = 0;
            JobStepName = "";
        }
        /// <summary>
        /// Chains to the parameterless constructor first so the other defaults hold; the
        /// three-argument form adds only the name.
        /// </summary>
        public JobStep(int psetId, int batchSize) : this()
        {
            PsetId = psetId;
            BatchSize = batchSize;
        }
        public JobStep(int psetId, int batchSize, string stepName) : this(psetId, batchSize)
        {
            JobStepName = stepName;
        }
    }
}
