/*
 * Creates RDM sender runtime blocks, giving each one the same command builder and RDM access
 * object that were passed to this factory's constructor.
 */
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    public sealed class RdmSenderRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Fields

        private readonly IRdmCommandBuilder _rdmCommandBuilder;
        private readonly IRdm _rdm;

        #endregion

        #region Ctor

        public RdmSenderRuntimeBlockFactory(IRdmCommandBuilder rdmCommandBuilder, IRdm rdm) 
            : base(RdmSenderBlock.Type)
        {
            _rdmCommandBuilder = rdmCommandBuilder;
            _rdm = rdm;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Each call returns a new block, and every block refers to the same builder and RDM
        /// instances.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new RdmSenderRuntimeBlock(owner, notifyInitialized, ManufacturedType, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _rdmCommandBuilder, _rdm);
        }

        #endregion
    }
}
