/*
 * Task item that picks the engine's next job only when it is left. Its constructor passes NoneId
 * as the jump target, and OnExitTask sets FastScanDevicesJob while the line engine's fast-scan
 * device dictionary holds any entry, otherwise LoopUpdateAllPropsJob.
 */
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    internal class AutoLoopUpdateAllPropsTasskItem : DaliTaskItem
    {
        private readonly DaliLineEngine _lineEngine;

        public AutoLoopUpdateAllPropsTasskItem(TaskItemId id, EngineTaskType taskType, DaliBaseProcessor.ProcessorStartParams startParams, DaliLineEngine lineEngine) : base(
            id, TaskItemId.NoneId, taskType, startParams)
        {
            _lineEngine = lineEngine;
        }

        public override void OnEnterTask()
        {
        }

        public override void OnExitTask()
        {
            if (_lineEngine.Devices.FastScanDevicesDictionary.Any())
                JumpToId = TaskItemId.FastScanDevicesJob;
            else
                JumpToId = TaskItemId.LoopUpdateAllPropsJob;
        }
    }
}
