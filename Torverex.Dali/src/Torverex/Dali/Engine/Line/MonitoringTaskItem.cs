using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// The monitoring node: the device check runs again and again; when a device waits for a scan
    /// (new, reset or readdressed) the line is scanned again first.
    /// </summary>
    internal sealed class MonitoringTaskItem : TaskItem
    {
        #region Fields

        private readonly DaliLineEngine _lineEngine;

        #endregion

        #region Constructors

        public MonitoringTaskItem(ItemId id, EngineTaskType taskType, EngineTaskItemBase.TaskParameters startParams, DaliLineEngine lineEngine)
            : base(id, id, taskType, startParams)
        {
            _lineEngine = lineEngine;
        }

        #endregion

        #region Properties

        public override ItemId JumpToId => _lineEngine.Devices.IsAnyScanPending() ? ItemId.Rescanning : ItemId.Monitoring;

        #endregion
    }
}
