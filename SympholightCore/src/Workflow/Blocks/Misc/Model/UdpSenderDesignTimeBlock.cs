/*
 * Keeps the UDP sender's design-time display text in step with its target address, port and
 * encoding. The constructor builds the text once, and the property-change override rebuilds it
 * when one of those three properties changes.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class UdpSenderDesignTimeBlock : DesignTimeBlock
    {
        #region Constructor
        public UdpSenderDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, UdpSenderBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // Set here so a new block shows its target before any edit.
            TargetDisplayName = GenerateBlockInformation();
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Updates the display text when the address, port or encoding changes.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // The sender port is not part of the text, so changing it leaves the text unchanged.
            if (property.Descriptor == UdpSenderBlock.PropertyIpAddress || property.Descriptor == UdpSenderBlock.PropertyPort || property.Descriptor == UdpSenderBlock.PropertyContentEncoding)
                TargetDisplayName = GenerateBlockInformation();
        }

        private string GenerateBlockInformation()
        {
            var ip = GetPropertyValue<string, string>(UdpSenderBlock.PropertyIpAddress);
            var port = GetPropertyValue<long, long>(UdpSenderBlock.PropertyPort);
            var encoding = GetPropertyValue<Torverex.Contracts.Internal.Data.StringEncoding, Torverex.Contracts.Internal.Data.StringEncoding>(UdpSenderBlock.PropertyContentEncoding);
            return $"{ip}:{port} ({encoding})";
        }
        #endregion Methods

    }
}
