using Torverex.Base;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.EventArgs;
using Newtonsoft.Json.Serialization;
using SympholightCore.Workflow.Blocks.Misc.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// Defines a particular instance of a workflow target.
    /// </summary>
    public sealed class TargetInstance
    {
        /// <summary>
        /// Defaults to Guid.Empty when no device id is passed in.
        /// </summary>
        public readonly Guid SystemDeviceId;
        private HierarchyElement _treeHierarchy;
        private string? _displayName;

        /// <summary>
        /// Initializes an instance of the TargetInstance class.
        /// </summary>
        /// <param name="id">A string identifier for the target. It should be unique per instanse.</param>
        /// <param name="displayName">The display name for instance. It cannot be empty or null.</param>
        /// <param name="type">The string that identifies the type. <see cref="IBlockType.Prefix"/>.</param>
        public TargetInstance(string id, string displayName, string type, IBlockType blockType, 
            HierarchyElement treeHierarchy, Guid systemDeviceId = default) 
            : this (id, null, displayName, type, blockType, treeHierarchy, systemDeviceId)
        {
        }

        /// <summary>
        /// Initializes an instance of the TargetInstance class.
        /// </summary>
        /// <param name="id">A string identifier for the target. It should be unique per instanse.</param>
        /// <param name="displayName">The display name for instance. It cannot be empty or null.</param>
        /// <param name="type">The string that identifies the type. <see cref="IBlockType.Prefix"/>.</param>
        public TargetInstance(string id, string? hardwareIdentifier, string displayName, string type,
            IBlockType blockType, HierarchyElement treeHierarchy, Guid systemDeviceId = default)
        {
            Id = id;
            HardwareIdentifier = hardwareIdentifier;
            _treeHierarchy = treeHierarchy;
            DisplayName = displayName;
            // This subscribes after DisplayName is set, so the initial assignment cannot come back
            // in through the hierarchy handler.
            _treeHierarchy.DisplayNameChanged += TreeHierarchyNameChanged;
            Type = type;
            BlockType = blockType;
            SystemDeviceId = systemDeviceId;
        }

        /// <summary>
        /// An id that is unique per instance with the same <see cref="Type"/>.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// For device bases targets, it stores the id of the <see cref="IDevice"/> instance.
        /// </summary>
        public string? HardwareIdentifier { get; }

        /// <summary>
        /// A string that should be shown in the user's view.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_displayName))
                {
                    return _displayName;
                }
                // Readers never see an empty name; an empty or null name is returned as
                // "Anonymous".
                return "Anonymous";
            }
            set
            {
                // This compares against the stored field, not the getter, so assigning "Anonymous"
                // to an unnamed instance still counts as a change.
                if (value != _displayName)
                {
                    string? tempHolder = _displayName;
                    _displayName = value;
                    DisplayNameChanged?.Invoke(this, new ValueChangedEventArgs<string>(tempHolder, _displayName));
                    // The hierarchy is only written when its name differs, which breaks the loop
                    // back through TreeHierarchyNameChanged; a snapshot of the old hierarchy goes
                    // into the event.
                    if(_treeHierarchy.DisplayName != value)
                    {
                        HierarchyElement oldHierarchy = new HierarchyElement(_treeHierarchy);
                        _treeHierarchy.DisplayName = value;
                        TreeHierarchyChanged?.Invoke(this, new ValueChangedEventArgs<HierarchyElement>(oldHierarchy, _treeHierarchy));
                    }
                }
            }
        }

        /// <summary>
        /// A string that indicates the type of device this target is an instance of.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// The block type this target is an instance of.
        /// </summary>
        public IBlockType BlockType { get; }

        /// <summary>
        /// Moves the name subscription from the old element to the new one. The old value in the
        /// event is the replaced element itself, not a copy.
        /// </summary>
        public HierarchyElement TreeHierarchy 
        {
            get { return _treeHierarchy; }
            set 
            {
                HierarchyElement oldHierarchy = _treeHierarchy;
                _treeHierarchy.DisplayNameChanged -= TreeHierarchyNameChanged;
                _treeHierarchy = value;
                _treeHierarchy.DisplayNameChanged += TreeHierarchyNameChanged;
                TreeHierarchyChanged?.Invoke(this, new ValueChangedEventArgs<HierarchyElement>(oldHierarchy, _treeHierarchy));
            }
        }

        /// <summary>
        /// Raised when the <see cref="DisplayName"/> property is changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>>? DisplayNameChanged;
        public event EventHandler<ValueChangedEventArgs<HierarchyElement>>? TreeHierarchyChanged;

        /// <summary>
        /// Detaches from the hierarchy and drops every DisplayNameChanged subscriber, including
        /// blocks that never unsubscribed.
        /// </summary>
        public void DeleteAllDisplayNameChangedDelegates()
        {
            _treeHierarchy.DisplayNameChanged -= TreeHierarchyNameChanged;
            DisplayNameChanged = null;
        }

        private void TreeHierarchyNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // This is in case the display name is modified in an external form
            DisplayName = e.NewValue;
        }
    }

    /// <summary>
    /// Collection-change arguments that also carry the block type, so handlers can skip changes for
    /// other types.
    /// </summary>
    public sealed class TargetInstanceCollectionChangedEventArgs : System.Collections.Specialized.NotifyCollectionChangedEventArgs
    {
        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action) : base(action)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, object changedItem) : base(action, changedItem)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, object changedItem, int index) : base(action, changedItem, index)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.IList changedItems) : base(action, changedItems)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.IList changedItems, int startingIndex) : base(action, changedItems, startingIndex)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, object newItem, object oldItem) : base(action, newItem, oldItem)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, object newItem, object oldItem, int index) : base(action, newItem, oldItem, index)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.IList newItems,
            System.Collections.IList oldItems) : base(action, newItems, oldItems)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.IList newItems, 
            System.Collections.IList oldItems, int startingIndex) : base(action, newItems, oldItems, startingIndex)
        {
            Type = type;
        }


        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex) : base(action, changedItem, index, oldIndex)
        {
            Type = type;
        }

        public TargetInstanceCollectionChangedEventArgs(IBlockType type,
            System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.IList changedItems, int index, int oldIndex) : base(action, changedItems, index, oldIndex)
        {
            Type = type;
        }

        public IBlockType Type { get; }
    }
}
