/*
 * Node of a tree of engine tasks: each item has an id, a task type, start parameters, an optional
 * parent and ordered children. Add links children, GetRoot walks up the parent chain, and
 * GetChildItemFromRoot searches the whole tree from the top. OnEnterTask and OnExitTask are empty
 * hooks that subclasses override, for example to set JumpToId when a task ends.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    internal class DaliTaskItem
    {
        internal enum TaskItemId
        {
            NoneId = -1,
            RootId = 0,
            LoopScanAllDevicesJob = 1,
            LoopUpdateGroupPropsJob = 2,
            LoopUpdateAllPropsJob = 3,
            FastAddressOnlyUnaddressedDevicesJob = 4,
            ScanDevicesJob = 5,
            ScanDevicesAndDeleteInvalidStartAddressesJob = 6,
            FastScanDevicesJob = 7,
            AddressAllDevicesJob = 8,
            AddressOnlyUnaddressedDevicesScanJob = 9,
            AddressOnlyUnaddressedDevicesJob = 10,
            RemoveAllInputsAfterInputTypeChange = 11,
            ScanCurrentInputDevicesJob = 12
        }

        public EngineTaskType TaskType { get; set; }
        public TaskItemId JumpToId { get; set; }
        public TaskItemId Id { get; set; }
        public DaliBaseProcessor.ProcessorStartParams StartParams { get; set; }
        public readonly List<DaliTaskItem> ChildTasks = new List<DaliTaskItem>();
        public DaliTaskItem Parent { get; set; }

        internal DaliTaskItem(TaskItemId id, TaskItemId jumpToId, EngineTaskType taskType, DaliBaseProcessor.ProcessorStartParams startParams)
        {
            Parent = null;
            Id = id;
            JumpToId = jumpToId;
            TaskType = taskType;
            StartParams = startParams;
        }


        /// <summary>
        /// Depth-first, pre-order search of descendants only, skipping null children. The item it
        /// is called on is never returned, so GetChildItemFromRoot cannot find the root itself.
        /// </summary>
        public DaliTaskItem GetChildItemById(TaskItemId id)
        {
            for (var i = 0; i < ChildTasks.Count; i++)
            {
                var childTask = ChildTasks[i];
                if (childTask == null) continue;
                if (childTask.Id == id) return childTask;
                var foundChild = childTask.GetChildItemById(id);
                if (foundChild != null) return foundChild;
            }
            return null;
        }

        public DaliTaskItem Add(DaliTaskItem item)
        {
            // The item is not removed from any previous parent's ChildTasks, so adding it twice
            // leaves it listed under both while Parent names the last one.
            ChildTasks.Add(item);
            item.Parent = this;
            return item;
        }

        public DaliTaskItem GetChildItemFromRoot(TaskItemId id)
        {
            return GetRoot().GetChildItemById(id);
        }

        public DaliTaskItem GetRoot()
        {
            if (Parent != null) return Parent.GetRoot();
            return this;
        }

        public virtual void OnEnterTask()
        {
        }

        public virtual void OnExitTask()
        {
        }
    }
}
