using System;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// Defines an interface for workflow blocks that supply a mechanism
    /// to notify interested parties when the block has been fully initialized.
    /// </summary>
    public interface INotifyInitialized
    {
        /// <summary>
        /// The callback is called once the block is fully initialized.
        /// </summary>
        void SetNotificationCallback(Action callback);
    }
}
