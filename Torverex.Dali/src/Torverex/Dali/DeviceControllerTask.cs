/*
 * Builds a tree of controller tasks. Each task holds an id, a jump target, an engine task type and
 * start parameters, and InsertCommand attaches children and sets their Parent. A lookup by id
 * climbs Parent links to the root, then searches depth-first in insertion order. Initialize and
 * Execute are empty hooks in the base. FastScanTask's Execute chooses the next step by setting
 * JumpToId from whether the controller's fast-scan dictionary has entries.
 */
using System.Collections.Generic;
using System.Linq;
using A;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali
{
    #region DaliDeviceController

    internal class DeviceControllerTask
    {
        internal DeviceControllerTask(TaskId id, TaskId jumpToId, EngineTaskType taskType, UH.VH startParams)
        {
            Parent = null;
            Id = id;
            JumpToId = jumpToId;
            TaskType = taskType;
            StartParams = startParams;
        }

        #region Propetries

        public EngineTaskType TaskType
        {
            get { return _taskType; }
            set { _taskType = value; }
        }

        public TaskId JumpToId
        {
            get { return _jumpToCommandId; }
            set { _jumpToCommandId = value; }
        }

        public TaskId Id
        {
            get { return _commandId; }
            set { _commandId = value; }
        }

        public UH.VH StartParams
        {
            get { return _startParams; }
            set { _startParams = value; }
        }
        public DeviceControllerTask Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Public_Methods        

        #region Command

        /// <summary>
        /// Pre-order depth-first search of descendants only: the task itself is never compared,
        /// null children are skipped, and the first match wins, which decides duplicates. For root
        /// [A(Step1)[B(Step2)], C(Step2)], a search for Step2 returns B. Returns null when nothing
        /// matches.
        /// </summary>
        public DeviceControllerTask GetAnotherCommand(TaskId commandId)
        {
            for (int n = 0; n < InverseSubTaskSequence.Count; n++)
            {
                DeviceControllerTask dalc = InverseSubTaskSequence[n];
                if (dalc != null)
                {
                    if (dalc.Id == commandId)
                        return dalc;
                    DeviceControllerTask dalcFound = dalc.GetAnotherCommand(commandId);
                    if (dalcFound != null)
                        return dalcFound;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends at the end and makes this task the parent. Inserting one task under two parents
        /// leaves it in both lists, with Parent pointing to the later one.
        /// </summary>
        public DeviceControllerTask InsertCommand(DeviceControllerTask dc)
        {
            InverseSubTaskSequence.Add(dc);
            dc.Parent = this;
            return dc;
        }

        /// <summary>
        /// Adds nothing to the tree: returns the task with this id found below the root of this
        /// task's tree, or null.
        /// </summary>
        public DeviceControllerTask InsertDaliCommand(TaskId id)
        {
            return GetParentCommand().GetAnotherCommand(id);
        }

        /// <summary>
        /// Recurses up Parent links and returns the top task, or this task when it has no parent.
        /// </summary>
        public DeviceControllerTask GetParentCommand()
        {
            return Parent != null ? Parent.GetParentCommand() : this;
        }

        #endregion

        /// <summary>
        /// The reference is readonly, but the list contents can still be changed by any caller.
        /// </summary>
        public readonly List<DeviceControllerTask> InverseSubTaskSequence = new List<DeviceControllerTask>();

        public virtual void Initialize()
        {
        }

        public virtual void Execute()
        {
        }

        #endregion        
        #region Protected_Members
        private EngineTaskType _taskType;
        private TaskId _jumpToCommandId;
        private TaskId _commandId;
        private UH.VH _startParams;
        private DeviceControllerTask _parent;
        #endregion

        internal enum TaskId : int
        {
            /// <summary>
            /// -1 means no jump target; base tasks built by FastScanTask start with it.
            /// </summary>
            None = -1,
            Step0 = 0,
            Step1 = 1,
            Step2 = 2,
            Step3 = 3,
            Step4 = 4,
            Step5 = 5,
            Step6 = 6,
            Step7 = 7,
            Step8 = 8,
            Step9 = 9,
            Step10 = 10,
            Step11 = 11,
            Step12 = 12
        }
    }

    internal sealed class FastScanTask : DeviceControllerTask
    {
        private readonly MI _daliItemController;
        public FastScanTask(TaskId id, EngineTaskType daliCommand, UH.VH startParams, MI daliItemController
            ) : base(id, TaskId.None, daliCommand, startParams)
        {
            _daliItemController = daliItemController;
        }
        
        #region Public_Methods

        public override void Initialize()
        {
        }
        /// <summary>
        /// Only sets the jump target: Step7 when the fast-scan dictionary has any entry, Step3 when
        /// it is empty.
        /// </summary>
        public override void Execute()
        {
            if (_daliItemController.Devices.FastScanDevicesDictionary.Any())
                JumpToId = TaskId.Step7;
            else
                JumpToId = TaskId.Step3;
        }
        #endregion
    }

    #endregion
}
