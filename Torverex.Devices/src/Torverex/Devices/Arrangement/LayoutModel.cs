using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Scripting.Compatibility;

namespace Torverex.Devices.Arrangement
{
    /// <summary>
    /// Holds the layouts of the show in order, marks the model dirty on every change and passes on
    /// the group list changes of all its layouts.
    /// </summary>
    public class LayoutModel : IEditableModel
    {
        #region Variables

        private readonly ObservableCollection<Layout> layoutList = new ObservableCollection<Layout>();
        private readonly ReadOnlyObservableCollection<Layout> layoutsView;
        /// <summary>
        /// Display name of the wildcard group for each function class registered through
        /// AddWildcardGroup.
        /// </summary>
        private readonly Dictionary<IDeviceFunctionClass, string> wildcardGroupNames = new Dictionary<IDeviceFunctionClass, string>();
        private bool isDirty;
        private long lastChange;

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

        /// <summary>
        /// Raised when <see cref="IsDirty"/> flips.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        #endregion

        public LayoutModel()
        {
            this.layoutsView = new ReadOnlyObservableCollection<Layout>(this.layoutList);
        }

        #region Properties

        /// <summary>
        /// The layouts in their order. The collection raises CollectionChanged
        /// (INotifyCollectionChanged) on every change of the list.
        /// </summary>
        public ReadOnlyCollection<Layout> Layouts
        {
            get { return this.layoutsView; }
        }

        /// <summary>
        /// Set by every change of a layout, a group or the layout list; cleared by whoever saves.
        /// Setting true stamps LastChange; IsDirtyChanged is raised only when the value flips.
        /// </summary>
        public bool IsDirty
        {
            get { return this.isDirty; }
            set
            {
                if (value)
                {
                    this.LastChange = HighResolutionCounter.ClockMicroseconds;
                }
                bool changed = this.isDirty != value;
                this.isDirty = value;
                if (changed)
                {
                    this.IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public long LastChange
        {
            get { return this.lastChange; }
            set
            {
                this.lastChange = value;
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        public bool ModifiedDuringLoad { get; set; }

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

        /// <summary>
        /// Creates a layout with no visible or locked layers, appends it to the model and returns
        /// it. An empty id gets a new one; checkName makes the name unique.
        /// </summary>
        public Layout CreateLayout(Guid id, string name, int dimensions, double gridCellSizeX, double gridCellSizeY, bool checkName)
        {
            Layout layout = new Layout(this, name, id == Guid.Empty ? Guid.NewGuid() : id, dimensions, gridCellSizeX, gridCellSizeY, LayoutRootLayers.None, LayoutRootLayers.None, checkName);
            this.AddLayout(layout);
            return layout;
        }

        /// <summary>
        /// Registers the display name of the wildcard group of a function class and gives every
        /// layout that holds elements of that class and has no such group yet one with all its
        /// elements.
        /// </summary>
        public void AddWildcardGroup(IDeviceFunctionClass functionClass, string name)
        {
            if (functionClass == null)
            {
                throw new ArgumentNullException(nameof(functionClass));
            }
            this.wildcardGroupNames[functionClass] = name;
            foreach (Layout layout in new List<Layout>(this.layoutList))
            {
                if (layout.GetWildcardGroup(functionClass) != null)
                {
                    continue;
                }
                bool used = false;
                foreach (LayoutElement element in layout.Elements)
                {
                    LayoutItem item = element as LayoutItem;
                    if (item?.Device?.Type?.ConnectedFunctionClasses != null && item.Device.Type.ConnectedFunctionClasses.Contains(functionClass))
                    {
                        used = true;
                        break;
                    }
                }
                if (!used)
                {
                    continue;
                }
                LayoutGroup group = new LayoutGroup(layout, name, layout.GetWildcardGuid(functionClass), functionClass, true, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0);
                layout.AddGroups(new[] { group });
                int[] all = new int[layout.Elements.Count];
                for (int i = 0; i < all.Length; i++)
                {
                    all[i] = i;
                }
                group.Add(all);
            }
        }

        /// <summary>
        /// Creates a visible, unlocked group with an auto-sized effect frame, adds it to the layout
        /// (its name made unique there) and returns it. A wildcard group takes the layout's
        /// wildcard id of the function class, so GetWildcardGroup finds it; any other group takes
        /// the given id, or a new one when it is empty.
        /// </summary>
        public LayoutGroup CreateGroup(Layout layout, string name, Guid id, IDeviceFunctionClass functionClass, bool isWildcard)
        {
            if (layout == null)
            {
                throw new ArgumentNullException(nameof(layout));
            }
            Guid groupId = isWildcard ? layout.GetWildcardGuid(functionClass) : (id == Guid.Empty ? Guid.NewGuid() : id);
            LayoutGroup group = new LayoutGroup(layout, name, groupId, functionClass, isWildcard, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0);
            layout.AddGroups(new[] { group });
            return group;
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
            // A layout that brings its groups along (a loaded one gets them before it joins the
            // model) announces them as added, as its own AddGroups does.
            if (layout.Groups.Count > 0)
            {
                this.OnLayoutGroupsListChanged(layout, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<LayoutGroup>(layout.Groups)));
            }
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
        /// Removes and disposes all layouts and releases their names, so a show loaded next can
        /// use them again.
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
                Layout.LayoutNameComponent.ReleaseName(layout.Name);
                layout.Dispose();
            }
        }

        /// <summary>
        /// Gives the layout a wildcard group for every function class connected to the devices of
        /// the new elements that has none yet, named as registered through AddWildcardGroup (else
        /// after the class). The groups are filled by the layout afterwards.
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
                    string name;
                    if (!this.wildcardGroupNames.TryGetValue(functionClass, out name))
                    {
                        name = functionClass.Name;
                    }
                    newGroups.Add(new LayoutGroup(layout, name, layout.GetWildcardGuid(functionClass), functionClass, true, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0));
                }
            }
            if (newGroups.Count > 0)
            {
                layout.AddGroups(newGroups.ToArray());
            }
        }

        /// <summary>
        /// Empties the model for a new show.
        /// </summary>
        public void Reset()
        {
            this.Clear();
            this.IsDirty = false;
        }

        private void OnLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.LayoutGroupsListChanged?.Invoke(sender, e);
        }

        #endregion
    }
}
