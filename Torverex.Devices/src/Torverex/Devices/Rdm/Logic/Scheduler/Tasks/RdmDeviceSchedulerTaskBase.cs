/*
 * Base for tasks aimed at one parameter of one device: stores the target identifier, port and
 * parameter id passed to the constructor, reports every such task as executable unless a subclass
 * overrides that, and mixes those values into the hash code.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks
{
    /// <summary>
    ///     Implements the base functional for a RDM device scheduler task.
    /// </summary>
    internal abstract class RdmDeviceSchedulerTaskBase : RdmSchedulerTaskBase
    {
        protected RdmDeviceSchedulerTaskBase(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId)
        {
            Identifier = identifier;
            Port = port;
            ParameterId = parameterId;
        }

        public RdmIdentifier Identifier { get; private set; }

        public RdmPortDevice Port { get; private set; }

        public RdmParameterId ParameterId { get; private set; }

        public override bool CanExecute
        {
            // Always true, so the scheduler never passes over these tasks as not executable.
            get { return true; }
        }

        #region Overrides of Object

        public override int GetHashCode()
        {
            // Multiplies by 397 and XORs the identifier's hash, the port's hash (0 when the port
            // is null) and the Id-based base hash; Equals still compares only Id.
            return (Identifier.GetHashCode()*397 ^ (Port == null ? 0 : Port.GetHashCode()))*397 ^ base.GetHashCode();
        }

        #endregion
    }
}
