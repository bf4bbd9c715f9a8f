using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Devices.Arrangement
{
    /// <summary>
    /// Base for views that follow the layout model: activation reports the layouts and groups
    /// present and then passes on the changes of the model, its layouts and their groups until
    /// deactivation.
    /// </summary>
    public abstract class LayoutModelObserver
    {
        #region Variables

        private readonly LayoutModel layoutModel;
        private readonly List<Layout> observedLayouts = new List<Layout>();
        private readonly List<LayoutGroup> observedGroups = new List<LayoutGroup>();
        private bool isActive;

        #endregion

        protected LayoutModelObserver(LayoutModel layoutModel)
        {
            this.layoutModel = layoutModel ?? throw new ArgumentNullException(nameof(layoutModel));
        }

        public LayoutModel Model
        {
            get { return this.layoutModel; }
        }

        #region Activation

        /// <summary>
        /// Reports the present layouts and groups, then follows the changes; a second call does
        /// nothing.
        /// </summary>
        public void Activate()
        {
            if (this.isActive)
            {
                return;
            }
            foreach (Layout layout in this.layoutModel.Layouts.ToList())
            {
                this.AttachLayout(layout);
            }
            this.layoutModel.LayoutsListChanged += this.ModelLayoutsListChanged;
            this.isActive = true;
        }

        /// <summary>
        /// Stops following the changes; what was reported stays.
        /// </summary>
        public void Deactivate()
        {
            if (!this.isActive)
            {
                return;
            }
            this.layoutModel.LayoutsListChanged -= this.ModelLayoutsListChanged;
            foreach (Layout layout in this.observedLayouts.ToList())
            {
                this.DetachLayout(layout);
            }
            this.isActive = false;
        }

        #endregion

        #region Overridables

        protected virtual void OnLayoutAdded(Layout layout)
        {
        }

        protected virtual void OnLayoutRemoved(Layout layout)
        {
        }

        protected virtual void OnLayoutNameChanged(Layout layout, string oldName, string newName)
        {
        }

        protected virtual void OnLayoutsCleared()
        {
        }

        protected virtual void OnLayoutGroupsAdded(IEnumerable<LayoutGroup> layoutGroups)
        {
        }

        protected virtual void OnLayoutGroupsRemoved(IEnumerable<LayoutGroup> layoutGroups)
        {
        }

        protected virtual void OnLayoutGroupAdded(LayoutGroup layoutGroup)
        {
        }

        protected virtual void OnLayoutGroupRemoved(LayoutGroup layoutGroup)
        {
        }

        protected virtual void OnElementsMoved(Layout layout, IList<int> affectedItems)
        {
        }

        protected virtual void OnItemsAddedToGroup(LayoutGroup group, IList newItems)
        {
        }

        protected virtual void OnItemsRemovedFromGroup(LayoutGroup layoutGroup, IList oldItems)
        {
        }

        #endregion

        #region Subscription

        private void AttachLayout(Layout layout)
        {
            if (this.observedLayouts.Contains(layout))
            {
                return;
            }
            this.observedLayouts.Add(layout);
            layout.NameChanged += this.LayoutNameChanged;
            layout.LayoutGroupsListChanged += this.LayoutGroupsListChanged;
            layout.LayoutElementsMoved += this.LayoutElementsMoved;
            this.OnLayoutAdded(layout);
            this.AttachGroups(layout.Groups.ToList());
        }

        private void DetachLayout(Layout layout)
        {
            if (!this.observedLayouts.Remove(layout))
            {
                return;
            }
            layout.NameChanged -= this.LayoutNameChanged;
            layout.LayoutGroupsListChanged -= this.LayoutGroupsListChanged;
            layout.LayoutElementsMoved -= this.LayoutElementsMoved;
            foreach (LayoutGroup group in this.observedGroups.Where(g => ReferenceEquals(g.Layout, layout)).ToList())
            {
                this.DetachGroup(group);
            }
        }

        private void AttachGroups(IList<LayoutGroup> groups)
        {
            List<LayoutGroup> added = new List<LayoutGroup>();
            foreach (LayoutGroup group in groups)
            {
                if (!this.observedGroups.Contains(group))
                {
                    this.observedGroups.Add(group);
                    group.GroupItemsListChanged += this.GroupItemsListChanged;
                    added.Add(group);
                }
            }
            if (added.Count > 0)
            {
                this.OnLayoutGroupsAdded(added);
                foreach (LayoutGroup group in added)
                {
                    this.OnLayoutGroupAdded(group);
                }
            }
        }

        private void DetachGroup(LayoutGroup group)
        {
            if (this.observedGroups.Remove(group))
            {
                group.GroupItemsListChanged -= this.GroupItemsListChanged;
            }
        }

        private void ModelLayoutsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Layout layout in e.NewItems)
                    {
                        this.AttachLayout(layout);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Layout layout in e.OldItems)
                    {
                        this.DetachLayout(layout);
                        this.OnLayoutRemoved(layout);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (Layout layout in this.observedLayouts.ToList())
                    {
                        this.DetachLayout(layout);
                    }
                    this.OnLayoutsCleared();
                    break;
            }
        }

        private void LayoutNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            this.OnLayoutNameChanged((Layout)sender, e.OldValue, e.NewValue);
        }

        private void LayoutElementsMoved(object sender, LayoutElementsChangedEventArgs e)
        {
            this.OnElementsMoved((Layout)sender, e.AffectedItems);
        }

        private void LayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                this.AttachGroups(e.NewItems.Cast<LayoutGroup>().ToList());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                List<LayoutGroup> removed = e.OldItems.Cast<LayoutGroup>().ToList();
                foreach (LayoutGroup group in removed)
                {
                    this.DetachGroup(group);
                }
                this.OnLayoutGroupsRemoved(removed);
                foreach (LayoutGroup group in removed)
                {
                    this.OnLayoutGroupRemoved(group);
                }
            }
        }

        private void GroupItemsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LayoutGroup group = (LayoutGroup)sender;
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                this.OnItemsAddedToGroup(group, e.NewItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                this.OnItemsRemovedFromGroup(group, e.OldItems);
            }
        }

        #endregion
    }
}
