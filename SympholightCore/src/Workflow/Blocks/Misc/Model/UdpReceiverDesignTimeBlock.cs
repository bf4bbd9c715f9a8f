/*
 * Keeps the UDP receiver's design-time display text in step with its address, listen port and
 * encoding. The text is built once in the constructor and rebuilt by the property-change override
 * whenever one of those three properties changes.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class UdpReceiverDesignTimeBlock : DesignTimeBlock
    {
        #region Constructor
        public UdpReceiverDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, UdpReceiverBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // Set here so a newly placed block shows its target before any property is edited.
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

            // Changes to any other property leave the text as it is.
            if (property.Descriptor == UdpReceiverBlock.PropertyIpAddress || property.Descriptor == UdpReceiverBlock.PropertyListenPort || property.Descriptor == UdpReceiverBlock.PropertyContentEncoding)
                TargetDisplayName = GenerateBlockInformation();
        }

        private string GenerateBlockInformation()
        {
            var ip = GetPropertyValue<string, string>(UdpReceiverBlock.PropertyIpAddress);
            var port = GetPropertyValue<long, long>(UdpReceiverBlock.PropertyListenPort);
            var encoding = GetPropertyValue<Torverex.Contracts.Internal.Data.StringEncoding, Torverex.Contracts.Internal.Data.StringEncoding>(UdpReceiverBlock.PropertyContentEncoding);
            return $"{ip}:{port} ({encoding})";
        }
        #endregion Methods

    }
}
