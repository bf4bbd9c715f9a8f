/*
 * Base factory that keeps the workflow model's target instances for its block type in step with
 * the layout groups of one device function class. The constructor subscribes to changes in the
 * layout model's group list and in its Layouts collection. Adding a matching group registers a
 * TargetInstance keyed by the group ID string and subscribes to renames of the group and its
 * layout. Removing groups or layouts drops those instances, and renames rebuild the display names.
 * _layoutGroupsByLayout tracks matching groups per layout. A layout must be in it before its
 * groups arrive, and Dispose detaches the two model-level handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Implementation of a <see cref="DesignTimeBlockFactory"/> for design time blocks that
    /// need dynamic target adaption based on modifications of the layout.
    /// </summary>
    internal abstract class LayoutBasedDesignTimeBlockFactory : DesignTimeBlockFactory, IDisposable
    {
        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly DeviceFunctionClass _deviceFunctionClass;
        /// <summary>
        /// Matching groups per layout. A layout gets an entry when it is added to Layouts, and
        /// loses it when the layout is removed or its last tracked group goes.
        /// </summary>
        private readonly Dictionary<Layout, List<LayoutGroup>> _layoutGroupsByLayout;
        private readonly LayoutModel _layoutModel;
        /// <summary>
        /// Kept so Dispose unsubscribes from the same object. The cast below throws
        /// InvalidCastException if Layouts does not implement INotifyCollectionChanged.
        /// </summary>
        private readonly INotifyCollectionChanged _notifyLayoutsChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBasedDesignTimeBlockFactory"/> class.
        /// </summary>
        /// <param name="type">The block type implemented by this factory.</param>
        /// <param name="deviceFunctionClass">The device function class to create the instances for.</param>
        /// <param name="layoutModel">The layout model.</param>
        /// <param name="workflowModel">The workflow model.</param>
        /// <param name="visualHierarchy">Definition of the position in the tree view to apply to all blocks of this type.</param>
        protected LayoutBasedDesignTimeBlockFactory(IBlockType type, DeviceFunctionClass deviceFunctionClass, LayoutModel layoutModel, IDesignTimeWorkflowModel workflowModel, HierarchyElement visualHierarchy) : base(type, visualHierarchy)
        { 
            // All three dependencies are required, because the handlers use them without further
            // checks.
            if (deviceFunctionClass == null)
            {
                throw new ArgumentNullException(nameof(deviceFunctionClass));
            }

            if (layoutModel == null)
            {
                throw new ArgumentNullException(nameof(layoutModel));
            }

            if (workflowModel == null)
            {
                throw new ArgumentNullException(nameof(workflowModel));
            }

            _workflowModel = workflowModel;
            _layoutModel = layoutModel;
            _deviceFunctionClass = deviceFunctionClass;
            _layoutGroupsByLayout = new Dictionary<Layout, List<LayoutGroup>>();

            // Only changes raised after this point reach the handlers. The constructor does not
            // enumerate the layouts or groups that already exist.
            layoutModel.LayoutGroupsListChanged += HandleLayoutModelLayoutGroupsListChanged;
            _notifyLayoutsChanged = (INotifyCollectionChanged)layoutModel.Layouts;
            _notifyLayoutsChanged.CollectionChanged += HandleLayoutsLayoutsChanged;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Both fields are assigned non-null in the constructor, so Dispose detaches both
            // handlers.
            if (_layoutModel != null)
            {
                _layoutModel.LayoutGroupsListChanged -= HandleLayoutModelLayoutGroupsListChanged;
            }

            if (_notifyLayoutsChanged != null)
            {
                _notifyLayoutsChanged.CollectionChanged -= HandleLayoutsLayoutsChanged;
            }
        }

        /// <inheritdoc />
        public override bool CreatesInstanceBasedBlocks => true;

        /// <summary>
        /// Searches every group of every layout and returns the layout that owns the group whose ID
        /// equals searchTargetId. It returns null when no group matches, including for Guid.Empty
        /// if no group carries that ID.
        /// </summary>
        protected Layout GetLayoutByTargetId(Guid searchTargetId)
        {
            foreach (var layout in _layoutModel.Layouts)
            {
                foreach (var groupInLayout in layout.Groups)
                {
                    if (groupInLayout.ID == searchTargetId)
                    {
                        return layout;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tracks layouts being added and removed. Replace and Move are not handled and throw.
        /// </summary>
        private void HandleLayoutsLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        for (var i = 0; i < e.NewItems.Count; i++)
                        {
                            var newLayout = (Layout)e.NewItems[i];
                            // The guard stops a layout that is added twice from throwing on
                            // Dictionary.Add, and keeps its existing group list.
                            if (!_layoutGroupsByLayout.ContainsKey(newLayout))
                            {
                                _layoutGroupsByLayout.Add(newLayout, new List<LayoutGroup>());
                            }
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        for (var i = 0; i < e.OldItems.Count; i++)
                        {
                            var removedLayout = (Layout)e.OldItems[i];
                            // The groups are detached before the entry is removed.
                            // RemoveAllGroupsForLayout may already remove the entry, and
                            // Dictionary.Remove on a missing key just returns false.
                            RemoveAllGroupsForLayout(removedLayout);
                            _layoutGroupsByLayout.Remove(removedLayout);
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // A reset clears every target instance of this block type in the workflow
                        // model.
                        _workflowModel.ClearAllTargetInstances(ManufacturedType);
                        break;
                    }
                default:
                    {
                        var message = $"{nameof(LayoutBasedDesignTimeBlockFactory)}::{nameof(HandleLayoutsLayoutsChanged)}";
                        throw new ArgumentOutOfRangeException(nameof(e.Action), message);
                    }
            }
        }

        /// <summary>
        /// Only Add and Remove of groups are supported. Reset, Replace and Move throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void HandleLayoutModelLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddGroups(e.NewItems);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveGroups(e.OldItems);
                    break;

                default:
                    {
                        var message = $"{nameof(LayoutBasedDesignTimeBlockFactory)}::{nameof(HandleLayoutModelLayoutGroupsListChanged)}";
                        throw new ArgumentOutOfRangeException(nameof(e.Action), message);
                    }
            }
        }

        /// <summary>
        /// Registers a target instance for each new group of the factory's function class. Groups
        /// of other classes are ignored.
        /// </summary>
        private void AddGroups(IList newGroups)
        {
            for (int i = 0; i < newGroups.Count; i++)
            {
                var newGroup = (LayoutGroup)newGroups[i];
                if (newGroup.FunctionClass == _deviceFunctionClass)
                {
                    // The indexer throws KeyNotFoundException if the group's layout was never
                    // added through HandleLayoutsLayoutsChanged.
                    _layoutGroupsByLayout[newGroup.Layout].Add(newGroup);

                    // Copies the factory's hierarchy element and overrides only its display name
                    // with the combined layout and group name.
                    var visualHierarchy = new HierarchyElement(VisualHierarchy)
                    {
                        DisplayName = CreateBlockTargetDisplayName(newGroup.Layout.Name, newGroup.Name)
                    };

                    // Subscribes once per matching group, so a layout with two matching groups
                    // holds two subscriptions. RemoveGroups undoes one subscription per removed
                    // group.
                    newGroup.Layout.NameChanged += HandleLayoutOnNameChanged;

                    // The target instance ID is the group GUID as a string. The same key is used
                    // by the removal and rename handlers to find it again.
                    var targetInstance = new TargetInstance(
                        newGroup.ID.ToString(),
                        CreateBlockTargetDisplayName(newGroup.Layout.Name, newGroup.Name),
                        null,
                        ManufacturedType,
                        visualHierarchy
                        );

                    newGroup.NameChanged += HandleLayoutGroupNameChanged;
                    _workflowModel.AddTargetInstance(ManufacturedType, targetInstance);
                }
            }
        }

        private void RemoveGroups(IList oldGroups)
        {
            for (int i = 0; i < oldGroups.Count; i++)
            {
                var oldGroup = (LayoutGroup)oldGroups[i];
                if (oldGroup.FunctionClass == _deviceFunctionClass)
                {
                    _layoutGroupsByLayout[oldGroup.Layout].Remove(oldGroup);
                    // The model's return value decides whether the name handlers are detached.
                    // When it returns null, the subscriptions remain.
                    var removedTargetInstance = _workflowModel.RemoveTargetInstance(ManufacturedType, oldGroup.ID.ToString());

                    if (removedTargetInstance != null)
                    {
                        oldGroup.Layout.NameChanged -= HandleLayoutOnNameChanged;
                        oldGroup.NameChanged -= HandleLayoutGroupNameChanged;
                    }
                }
            }
        }

        private void RemoveAllGroupsForLayout(Layout layout)
        {
            if (_layoutGroupsByLayout.TryGetValue(layout, out var deviceGroups))
            {
                // Iterates backwards so RemoveAt does not shift the entries that have not been
                // visited yet.
                for (var i = deviceGroups.Count - 1; i >= 0; i--)
                {
                    var deviceGroup = deviceGroups[i];
                    if (deviceGroup.FunctionClass == _deviceFunctionClass)
                    {
                        deviceGroups.RemoveAt(i);
                        // Each group's target instance is removed under its ID string, and its
                        // rename handler is detached.
                        _workflowModel.RemoveTargetInstance(ManufacturedType, deviceGroup.ID.ToString());
                        deviceGroup.NameChanged -= HandleLayoutGroupNameChanged;
                    }
                }

                // remove the layout when the last group was removed - prevent leak
                if (deviceGroups.Count == 0)
                {
                    // Removes the entry once the layout has no tracked groups left.
                    _layoutGroupsByLayout.Remove(layout);
                }
            }
        }

        /// <summary>
        /// On a layout rename, every group of the layout is matched against this type's target
        /// instances by ID string, and each match gets a new display name.
        /// </summary>
        private void HandleLayoutOnNameChanged(object sender, ValueChangedEventArgs<string> valueChangedEventArgs)
        {
            var layout = sender as Layout;
            if (layout != null)
            {
                if (_workflowModel.AvailableTargetInstances.TryGetValue(
                    ManufacturedType,
                    out var targetInstances
                    ))
                {
                    for (var i = 0; i < layout.Groups.Count; i++)
                    {
                        for (var j = 0; j < targetInstances.Count; j++)
                        {
                            var targetInstance = targetInstances[j];

                            // Groups with an empty ID are skipped, so they never match a target
                            // instance.
                            if (layout.Groups[i].ID == Guid.Empty)
                            {
                                continue;
                            }

                            if (layout.Groups[i].ID.ToString() == targetInstance.Id)
                            {
                                // The new layout name is combined with the group name.
                                var visualHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
                                {
                                    DisplayName = CreateBlockTargetDisplayName(layout.Name, layout.Groups[i].Name)
                                };
                                // The tree hierarchy and the display name are both rebuilt from
                                // the new layout name plus the group's current name.
                                targetInstance.TreeHierarchy = visualHierarchy;
                                targetInstance.DisplayName = CreateBlockTargetDisplayName(layout.Name, layout.Groups[i].Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a group rename, the display name is rebuilt from e.NewValue and the owning layout's
        /// current name.
        /// </summary>
        private void HandleLayoutGroupNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            var layoutGroup = sender as LayoutGroup;
            if (layoutGroup != null)
            {
                if (_workflowModel.AvailableTargetInstances.TryGetValue(
                    ManufacturedType,
                    out var targetInstances
                ))
                {
                    for (var i = 0; i < targetInstances.Count; i++)
                    {
                        var targetInstance = targetInstances[i];

                        // The search stops at the first target instance whose ID matches the
                        // group's.
                        if (layoutGroup.ID.ToString() == targetInstance.Id && targetInstance.DisplayName != e.NewValue)
                        {
                            var visualHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
                            {
                                DisplayName = CreateBlockTargetDisplayName(layoutGroup.Layout.Name, e.NewValue)
                            };
                            targetInstance.TreeHierarchy = visualHierarchy;
                            targetInstance.DisplayName = CreateBlockTargetDisplayName(layoutGroup.Layout.Name, e.NewValue);
                            break;
                        }
                    }
                }
            }
        }
    }
}
