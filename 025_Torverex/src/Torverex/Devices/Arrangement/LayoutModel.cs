using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Arrangement
{
    /// <summary>
    /// Holds the layouts of the show in order, marks the model dirty on every change and passes on
    /// the group list changes of all its layouts.
    /// </summary>
    public class LayoutModel
    {
        #region Variables

        private readonly List<Layout> layoutList = new List<Layout>();
        private readonly ReadOnlyCollection<Layout> layoutsView;

        #endregion

        #region Events

        /// <summary>
        /// Raised after layouts were added, removed or all cleared (Reset).
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> LayoutsListChanged;

        /// <summary>
        /// Raised when the group list of any layout of the model changed; the sender is the layout.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> LayoutGroupsListChanged;

        #endregion

        public LayoutModel()
        {
            this.layoutsView = this.layoutList.AsReadOnly();
        }

        #region Properties

        /// <summary>
        /// The layouts in their order.
        /// </summary>
        public ReadOnlyCollection<Layout> Layouts
        {
            get { return this.layoutsView; }
        }

        /// <summary>
        /// Set by every change of a layout, a group or the layout list; cleared by whoever saves.
        /// </summary>
        public bool IsDirty { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the layout of the id, or null.
        /// </summary>
        public Layout GetLayout(Guid id)
        {
            foreach (Layout layout in this.layoutList)
            {
                if (layout.ID == id)
                {
                    return layout;
                }
            }
            return null;
        }

        public void AddLayout(Layout layout)
        {
            this.InsertLayout(this.layoutList.Count, layout);
        }

        public void InsertLayout(int index, Layout layout)
        {
            if (layout == null)
            {
                throw new ArgumentNullException(nameof(layout));
            }
            if (this.layoutList.Contains(layout))
            {
                return;
            }
            this.layoutList.Insert(index, layout);
            layout.LayoutGroupsListChanged += this.OnLayoutGroupsListChanged;
            this.IsDirty = true;
            this.LayoutsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Layout> { layout }, index));
        }

        public bool RemoveLayout(Layout layout)
        {
            int index = this.layoutList.IndexOf(layout);
            if (index < 0)
            {
                return false;
            }
            this.layoutList.RemoveAt(index);
            layout.LayoutGroupsListChanged -= this.OnLayoutGroupsListChanged;
            this.IsDirty = true;
            this.LayoutsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<Layout> { layout }, index));
            return true;
        }

        /// <summary>
        /// Removes and disposes all layouts.
        /// </summary>
        public void Clear()
        {
            List<Layout> removed = new List<Layout>(this.layoutList);
            this.layoutList.Clear();
            foreach (Layout layout in removed)
            {
                layout.LayoutGroupsListChanged -= this.OnLayoutGroupsListChanged;
            }
            this.IsDirty = true;
            this.LayoutsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            foreach (Layout layout in removed)
            {
                layout.Dispose();
            }
        }

        /// <summary>
        /// Gives the layout a wildcard group for every function class connected to the devices of
        /// the new elements that has none yet. The groups are filled by the layout afterwards.
        /// </summary>
        public void AddNecessaryWildcardGroups(Layout layout, List<List<IDeviceFunction>> functions, int[] newIndices)
        {
            if (layout == null || newIndices == null)
            {
                return;
            }
            List<LayoutGroup> newGroups = new List<LayoutGroup>();
            HashSet<IDeviceFunctionClass> handled = new HashSet<IDeviceFunctionClass>();
            foreach (int index in newIndices)
            {
                LayoutItem item = index >= 0 && index < layout.Elements.Count ? layout.Elements[index] as LayoutItem : null;
                if (item?.Device?.Type?.ConnectedFunctionClasses == null)
                {
                    continue;
                }
                foreach (IDeviceFunctionClass functionClass in item.Device.Type.ConnectedFunctionClasses)
                {
                    if (functionClass == null || !handled.Add(functionClass) || layout.GetWildcardGroup(functionClass) != null)
                    {
                        continue;
                    }
                    newGroups.Add(new LayoutGroup(layout, functionClass.Name, layout.GetWildcardGuid(functionClass), functionClass, true, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0));
                }
            }
            if (newGroups.Count > 0)
            {
                layout.AddGroups(newGroups.ToArray());
            }
        }

        private void OnLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.LayoutGroupsListChanged?.Invoke(sender, e);
        }

        #endregion
    }
}
