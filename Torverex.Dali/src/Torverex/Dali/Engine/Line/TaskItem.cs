using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// A node of the line engine's task tree: which engine task runs with which parameters, and which
    /// node follows when it is done.
    /// </summary>
    internal class TaskItem
    {
        #region Enums

        public enum ItemId
        {
            Root,
            StartupScanning,
            InitialCheck,
            Monitoring,
            Rescanning,
            Scanning,
            FullScanning,
            PreAddressingScanning,
            AddressingNewDevices,
            AddressingAllDevices,
            Refresh,
            RefreshRepeat
        }

        #endregion

        #region Fields

        private readonly List<TaskItem> _children = new List<TaskItem>();

        #endregion

        #region Constructors

        public TaskItem(ItemId id, ItemId jumpToId, EngineTaskType taskType, EngineTaskItemBase.TaskParameters startParams)
        {
            Id = id;
            _jumpToId = jumpToId;
            TaskType = taskType;
            StartParams = startParams;
        }

        #endregion

        #region Properties

        public ItemId Id { get; }

        private readonly ItemId _jumpToId;

        /// <summary>
        /// The node that follows when this node's task is done.
        /// </summary>
        public virtual ItemId JumpToId => _jumpToId;

        public EngineTaskType TaskType { get; }

        public EngineTaskItemBase.TaskParameters StartParams { get; }

        public TaskItem Parent { get; private set; }

        public bool IsActive { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a child node and returns it.
        /// </summary>
        public TaskItem AddChild(TaskItem child)
        {
            child.Parent = this;
            _children.Add(child);
            return child;
        }

        /// <summary>
        /// Finds the node of this id in this node's subtree; null when there is none.
        /// </summary>
        public TaskItem GetRelatedTask(ItemId id)
        {
            if (Id == id) return this;

            foreach (var child in _children)
            {
                var found = child.GetRelatedTask(id);
                if (found != null) return found;
            }

            return null;
        }

        public virtual void Activate()
        {
            IsActive = true;
        }

        public virtual void Finish()
        {
            IsActive = false;
        }

        #endregion
    }
}
