/*
 * Describes one job on a device property: which kind of operation to run, the property id it
 * targets, an optional value, a priority to apply afterwards and an initialize flag, all held as
 * plain mutable state without validation.
 */
namespace Torverex.Dali.Engine
{
    internal class DaliDeviceUpdateJob
    {
        public enum JobType
        {
            WriteProperty,
            ReadProperty,
            ChangePriority,
            ReadMemoryBanks
        }

        /// <summary>
        /// Only job and propertyId are required; value, the later priority and the initialize flag
        /// default to null, None and false.
        /// </summary>
        public DaliDeviceUpdateJob(JobType job, string propertyId, object value = null, DaliBaseProperty.UpdatePriority changePriorityAfterExecJob = DaliBaseProperty.UpdatePriority.None, bool isFireInitialize = false)
        {
            Job = job;
            PropertyId = propertyId;
            Value = value;
            ChangePriorityAfterExecJob = changePriorityAfterExecJob;
            IsFireInitialize = isFireInitialize;
        }

        public JobType Job
        {
            get;
            set;
        }

        public string PropertyId
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

        public DaliBaseProperty.UpdatePriority ChangePriorityAfterExecJob
        {
            get;
            set;
        }

        public bool IsFireInitialize;
    }
}
