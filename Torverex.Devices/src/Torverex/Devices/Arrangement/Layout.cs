/*
 * Keeps one arrangement of device elements: the elements themselves, the device functions of each
 * element, and a world position for each of those functions, all in lists that share one index. It
 * also keeps a map from element Id to index, the layout's groups, and one wildcard group GUID for
 * each function class. AddItems, InsertItems and RemoveItems change the lists together, recompute
 * function positions and remap each group's indices. The move, rotate, scale and resize methods
 * change element transforms and then rebuild the function positions from position, rotation, scale
 * and each function's 2D mapping offset. Most mutators set the model dirty, raise LayoutChanging
 * before the change and LayoutChanged after it, and update the effect frames of non-empty groups.
 */
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Base.Data;
using Torverex.Base.Data.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Vector2D = Torverex.Scripting.Compatibility.Vector2D;
using Vector3D = Torverex.Scripting.Compatibility.Vector3D;
namespace Torverex.Devices.Arrangement
{
    /// <summary>
    /// Indices handed to callers, groups and events all point into the element list, so they stay
    /// valid only until the next insert or remove, which renumbers them.
    /// </summary>
    public sealed class Layout : IDisposable
    {
        /// <summary>
        /// Shared by every Layout instance; FindIndices writes a warning to it for each GUID it
        /// cannot resolve.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Layout));
        /// <summary>
        /// Static, so a single name registry serves every Layout: the constructor registers each
        /// layout's name in it, the Name setter renames through it, and DeleteLayout releases the
        /// name.
        /// </summary>
        public static readonly UniqueNameComponent LayoutNameComponent = new UniqueNameComponent("Layout", '#', true, true);
        /// <summary>
        /// Groups hold element indices and not element references, so every insert or remove has to
        /// remap them with ShiftIndices.
        /// </summary>
        private readonly List<LayoutGroup> groupList;
        /// <summary>
        /// Parallel to elementList: entry i lists every bus-interface function of element i, or is
        /// empty when the element is not a LayoutItem.
        /// </summary>
        private readonly List<List<IDeviceFunction>> functionList = new List<List<IDeviceFunction>>();
        /// <summary>
        /// Main element list; its order defines the index used by functionList, positionList,
        /// indexByDevice and every group.
        /// </summary>
        private readonly List<LayoutElement> elementList;
        /// <summary>
        /// Read-only wrapper over indexByDevice, exposed as DeviceToIndex; it shows later changes
        /// to the map because it wraps the live dictionary.
        /// </summary>
        private readonly ReadOnlyDictionary<Guid, int> deviceToIndexView;
        /// <summary>
        /// Membership test for AddItems and InsertItems, which skip any element object that is
        /// already present instead of adding it twice.
        /// </summary>
        private readonly HashSet<LayoutElement> elementSet = new HashSet<LayoutElement>();
        /// <summary>
        /// Parallel to functionList: positionList[i][j] is the world position of function j of
        /// element i, so both arrays have the same length.
        /// </summary>
        private readonly List<Vector3D[]> positionList = new List<Vector3D[]>();
        private readonly ReadOnlyCollection<LayoutElement> elementsView;
        /// <summary>
        /// Holds one GUID per function class, created on first request by GetWildcardGuid;
        /// GetWildcardGroup uses it to find that class's wildcard group.
        /// </summary>
        private readonly Dictionary<IDeviceFunctionClass, Guid> wildcardGroupIds = new Dictionary<IDeviceFunctionClass, Guid>();
        private readonly Guid layoutId;

        private readonly ReadOnlyCollection<Vector3D[]> positionsView;
        private readonly ReadOnlyCollection<List<IDeviceFunction>> functionsView;
        private readonly ReadOnlyCollection<LayoutGroup> groupsView;
        /// <summary>
        /// Maps an element's Id to its current index in elementList. It must follow every reorder,
        /// either through ShiftIndices or by a full rebuild in GenerateIndexByDeviceLookup.
        /// </summary>
        private readonly Dictionary<Guid, int> indexByDevice = new Dictionary<Guid, int>();
        private string layoutName;
        private double cellSizeX;
        private double cellSizeY;
        
        private readonly LayoutModel layoutModel;
        private readonly int dimensionCount;
        /// <summary>
        /// Set to true by the only constructor, so UseCustomGridCellSize is always true for any
        /// instance built here.
        /// </summary>
        private readonly bool useCustomGridCellSize;
        
        public LayoutRootLayers IsVisible;
        public LayoutRootLayers IsLocked;
        /// <summary>
        /// Created per layout in the constructor; AddGroups names new groups through it,
        /// RemoveGroups releases their names, and DeleteLayout clears it.
        /// </summary>
        public UniqueNameComponent GroupNameComponent;
        #region Custom
        public event EventHandler LayoutChanging;
        public event EventHandler LayoutChanged;
        public event EventHandler<NotifyCollectionChangedEventArgs> LayoutElementsListChanged;
        public event EventHandler<NotifyCollectionChangedEventArgs> LayoutGroupsListChanged;
        public event EventHandler<ValueChangedEventArgs<string>> NameChanged;
        public event EventHandler LayoutDeleted;
        public event EventHandler<LayoutElementsChangedEventArgs> LayoutElementsMoved;
        public event EventHandler<LayoutElementsChangedEventArgs> LayoutElementsRotated;
        public event EventHandler<LayoutElementsChangedEventArgs> LayoutElementsScaled;
        public event EventHandler<LayoutElementsChangedEventArgs> LayoutElementsResized;
        /// <summary>
        /// Sets every event to null, so all subscribers are dropped at once; the layout's data is
        /// left unchanged.
        /// </summary>
        public void Reset()
        {
            LayoutChanging = null;
            LayoutChanged = null;
            LayoutElementsListChanged = null;
            LayoutGroupsListChanged = null;
            NameChanged = null;
            LayoutDeleted = null;
            LayoutElementsMoved = null;
            LayoutElementsRotated = null;
            LayoutElementsScaled = null;
            LayoutElementsResized = null;
        }
        /// <summary>
        /// dimensions decides which branch the rotate methods and ShiftFunctionClassIndices take: 2
        /// uses pan only, 3 uses pan, tilt and roll, and any other value leaves function positions
        /// unchanged.
        /// </summary>
        public Layout(LayoutModel model, string name, Guid id, int dimensions, double gridCellSizeX, double gridCellSizeY, LayoutRootLayers isVisible, LayoutRootLayers isLocked, bool checkName = true)
        {
            this.layoutModel = model;
            // With checkName the registry may return a name different from the one requested, so
            // the stored name can differ from the argument; without it the name is registered
            // unchanged.
            this.layoutName = checkName ? LayoutNameComponent.SuggestName(name, false) : LayoutNameComponent.RegisterNameWithoutCheck(name);
            this.dimensionCount = dimensions;
            this.useCustomGridCellSize = true;
            this.cellSizeX = gridCellSizeX;
            this.cellSizeY = gridCellSizeY;
            this.elementList = new List<LayoutElement>();
            // Each view wraps its live list, so callers see later changes but cannot change the
            // list through the view.
            this.elementsView = this.elementList.AsReadOnly();
            this.groupList = new List<LayoutGroup>();
            this.groupsView = this.groupList.AsReadOnly();
            this.positionsView = positionList.AsReadOnly();
            this.functionsView = functionList.AsReadOnly();
            this.deviceToIndexView = new ReadOnlyDictionary<Guid, int>(this.indexByDevice);
            this.layoutId = id;
            this.IsVisible = isVisible;
            this.IsLocked = isLocked;
            this.GroupNameComponent = new UniqueNameComponent("Group", '#', true, true);
        }
        #endregion
        #region Interface/Abstract implementation
        /// <summary>
        /// Disposes the group name registry, then removes every element by index through
        /// RemoveItems. That call raises LayoutChanging, LayoutElementsListChanged and
        /// LayoutChanged, and it disposes each element it removes.
        /// </summary>
        public void Dispose()
        {
            this.GroupNameComponent?.Dispose();
            // Builds the indices 0 to Count-1. RemoveItems sorts them and removes from the highest
            // down, so the lower indices stay valid while it works.
            List<int> list = new List<int>(this.elementList.Count);
            for (int i = 0; i < this.elementList.Count; i++)
            {
                list.Add(i);
            }
            this.RemoveItems(list.ToArray());
        }
        #endregion
        #region Properties
        
        public LayoutModel Model
        {
            get { return this.layoutModel; }
        }
        /// <summary>
        /// Read-only view of Id to index; FindIndices, FindElements and LayoutElementsToIndices
        /// look up through it.
        /// </summary>
        public ReadOnlyDictionary<Guid, int> DeviceToIndex
        {
            get { return this.deviceToIndexView; }
        }
        public ReadOnlyCollection<LayoutElement> Elements
        {
            get { return this.elementsView; }
        }
        public Guid ID
        {
            get { return this.layoutId; }
        }
        /// <summary>
        /// Outer index is the element index and inner index is the function index, matching
        /// FunctionsByItem entry for entry.
        /// </summary>
        public ReadOnlyCollection<Vector3D[]> FunctionPositionsByItem
        {
            get { return this.positionsView; }
        }
        public ReadOnlyCollection<List<IDeviceFunction>> FunctionsByItem
        {
            get { return this.functionsView; }
        }
        public ReadOnlyCollection<LayoutGroup> Groups
        {
            get { return this.groupsView; }
        }
        /// <summary>
        /// The setter goes through the shared registry, which may adjust the requested value. The
        /// dirty flag and NameChanged are raised only when the resulting name differs from the old
        /// one.
        /// </summary>
        public string Name
        {
            get
            {
                return this.layoutName;
            }
            set
            {
                string oldValue = this.layoutName;
                this.layoutName = LayoutNameComponent.ChangeName(oldValue, value);
                if (oldValue != this.layoutName)
                {
                    this.Model.IsDirty = true;
                    // The event carries the old name and the stored name, which may differ from
                    // the value that was assigned.
                    this.NameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldValue, this.layoutName));
                }
            }
        }
        public int Dimensions
        {
            get { return this.dimensionCount; }
        }
        public bool UseCustomGridCellSize
        {
            get { return this.useCustomGridCellSize; }
        }
        public double GridCellSizeX
        {
            get { return this.cellSizeX; }
            set
            {
                // Changes smaller than 0.0001 are ignored and do not set the dirty flag; for
                // example, going from 1.0 to 1.00005 leaves the value at 1.0.
                if (Math.Abs(this.cellSizeX - value) > 0.0001)
                {
                    this.cellSizeX = value;
                    this.Model.IsDirty = true;
                }
            }
        }
        public double GridCellSizeY
        {
            get { return this.cellSizeY; }
            set
            {
                // Uses the same 0.0001 tolerance as GridCellSizeX.
                if (Math.Abs(this.cellSizeY - value) > 0.0001)
                {
                    this.cellSizeY = value;
                    this.Model.IsDirty = true;
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Empties the layout in place, tells listeners, then disposes. The group list is copied
        /// before it is cleared so that the Remove notification can still list the groups that were
        /// dropped.
        /// </summary>
        public void DeleteLayout()
        {
            List<LayoutGroup> list = new List<LayoutGroup>(this.groupList);
            // Frees this layout's name in the shared registry so another layout can use it.
            LayoutNameComponent.ReleaseName(this.Name);
            this.groupList.Clear();
            this.GroupNameComponent.Clear();
            this.functionList.Clear();
            this.elementList.Clear();
            this.elementSet.Clear();
            this.positionList.Clear();
            this.indexByDevice.Clear();
            this.Model.IsDirty = true;
            // A group Remove event is raised only when groups existed; LayoutDeleted is always
            // raised after it.
            if (list.Count > 0)
            {
                this.LayoutGroupsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
            }
            this.LayoutDeleted?.Invoke(this, EventArgs.Empty);
            // Runs last, after the lists and the group name registry have been cleared and after
            // LayoutDeleted has been raised.
            this.Dispose();
        }
        /// <summary>
        /// Appends elements that are new and returns only their new indices. An element object that
        /// is already present is not added again; its existing position data is recomputed and
        /// reported through LayoutElementsMoved. For example, with 5 elements present, passing one
        /// existing element and two new ones appends the two at indices 5 and 6 and returns [5, 6].
        /// </summary>
        public int[] AddItems(bool skipAutomaticGroups, params LayoutElement[] elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
            this.LayoutChanging?.Invoke(this, new EventArgs());
            List<int> list = new List<int>();
            List<LayoutElement> list2 = new List<LayoutElement>();
            for (int i = 0; i < elements.Length; i++)
            {
                // Membership is checked by object in elementSet, not by Id. A different object
                // whose Id is already mapped gets past this check but then makes indexByDevice.Add
                // throw.
                if (!this.elementSet.Contains(elements[i]))
                {
                    LayoutElement layoutElement2 = elements[i];
                    // Functions are gathered before the element is stored, so a failure while
                    // reading them leaves the parallel lists unchanged for that element.
                    List<IDeviceFunction> deviceFunctions = GetDeviceFunctions(layoutElement2);
                    this.elementList.Add(elements[i]);
                    this.elementSet.Add(elements[i]);
                    this.functionList.Add(deviceFunctions);
                    this.positionList.Add(new Vector3D[deviceFunctions.Count]);
                    list2.Add(layoutElement2);
                }
                else
                {
                    // For an element already present, its current index is looked up so its
                    // function positions can be recomputed further down.
                    list.Add(this.elementList.IndexOf(elements[i]));
                }
            }
            int[] array = new int[list2.Count];
            // The new elements were appended, so they occupy the last list2.Count slots: the first
            // new index is the count before this call.
            int num = this.elementList.Count - list2.Count;
            for (int j = 0; j < list2.Count; j++)
            {
                array[j] = num + j;
                // Dictionary.Add throws if the Id is already mapped, so the Id of each newly added
                // element must be unique in the layout.
                this.indexByDevice.Add(list2[j].Id, array[j]);
            }
            // Computes world positions for the new elements' functions. The arrays were created
            // with default vectors, so this call must run before anything reads them.
            this.ShiftFunctionClassIndices(array);
            // Recomputes positions for elements that were passed again, using their current
            // position and rotation.
            this.ShiftFunctionClassIndices(list.ToArray());
            if (!skipAutomaticGroups)
            {
                // Gives the model the chance to create wildcard groups for function classes that
                // the new elements bring in; skipAutomaticGroups skips this step.
                this.layoutModel.AddNecessaryWildcardGroups(this, this.functionList, array);
            }
            for (int k = 0; k < this.groupList.Count; k++)
            {
                LayoutGroup layoutGroup = this.groupList[k];
                // Records whether the group was empty before this call, so the effect-frame setup
                // below runs only for groups that just got their first items.
                bool flag = layoutGroup.Items.Count == 0;
                if (layoutGroup.IsWildcardGroup)
                {
                    // Every wildcard group receives all the newly added indices, whatever their
                    // function class.
                    layoutGroup.Add(array);
                }
                // An empty group with a zero effect frame is switched to auto size, so its frame
                // will follow its items from now on.
                if (flag && layoutGroup.IsEffectFrameZero())
                {
                    layoutGroup.IsEffectFrameAutoSize = true;
                }
                // If the group went from empty to filled and its frame is still zero, the frame is
                // computed once from its items right away.
                if (flag && layoutGroup.Items.Count > 0 && layoutGroup.IsEffectFrameZero())
                {
                    layoutGroup.RecalcEffectFrameByGroupItems(false);
                }
            }
            // Elements that are really new produce an Add notification; passing an element that
            // was already present produces LayoutElementsMoved instead.
            if (list2.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutElementsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list2));
            }
            if (list.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutElementsMoved?.Invoke(this, new LayoutElementsChangedEventArgs(list));
            }
            this.LayoutChanged?.Invoke(this, new EventArgs());
            // Runs after LayoutChanged, so LayoutChanged handlers still see the effect frames from
            // before this call.
            this.UpdateBoundingBoxesOfAffectedGroups();
            return array;
        }
        /// <summary>
        /// Inserts elements at given positions. indices[j] is the target index for elements[j], so
        /// indices needs at least elements.Length entries; elements already present are skipped.
        /// Unlike AddItems, this method does not update group effect frames.
        /// </summary>
        public void InsertItems(int[] indices, LayoutElement[] elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
            this.LayoutChanging?.Invoke(this, new EventArgs());
            // Maps each old index to its new index. It starts as the identity and is shifted as
            // blocks of elements are inserted, and at the end groups use it to remap their items.
            int[] array = new int[this.elementList.Count];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = i;
            }
            // num and num2 are the first and last index of the current run of consecutive inserted
            // positions; -1 means no run has started yet.
            int num = -1;
            int num2 = -1;
            Dictionary<Guid, int> insertedIndices = new Dictionary<Guid, int>();
            List<LayoutElement> list = new List<LayoutElement>();
            for (int j = 0; j < elements.Length; j++)
            {
                LayoutElement layoutElement = elements[j];
                // Each insert happens on the list as it stands after the previous inserts, so the
                // target indices refer to final positions, not to the original order.
                int num3 = indices[j];
                if (!this.elementSet.Contains(layoutElement))
                {
                    List<IDeviceFunction> deviceFunctions = GetDeviceFunctions(layoutElement);
                    this.elementList.Insert(num3, layoutElement);
                    this.elementSet.Add(layoutElement);
                    this.functionList.Insert(num3, deviceFunctions);
                    this.positionList.Insert(num3, new Vector3D[deviceFunctions.Count]);
                    list.Add(layoutElement);
                    // New Ids are held back and added to indexByDevice only after the shifts, so
                    // ShiftIndices does not move their own entries.
                    insertedIndices.Add(layoutElement.Id, num3);
                    if (num < 0)
                    {
                        num = indices[j];
                    }
                    // A target index that does not follow the previous one closes the run: the
                    // elements that already existed from the run start onward are moved up by the
                    // run length, in both the Id map and the old-to-new map.
                    if (num2 >= 0 && !indices[j].Equals(num2 + 1))
                    {
                        // Run length: for a run covering indices 1 to 2, this is 1 + 2 - 1 = 2.
                        int num4 = 1 + num2 - num;
                        this.ShiftIndices(num, num4);
                        this.ShiftIndices(num, num4, array);
                        num = indices[j];
                        num2 = indices[j];
                    }
                    else
                    {
                        num2 = indices[j];
                    }
                }
            }
            // Shifts for the last open run. Example: with [A,B,C,D], inserting X and Y at [1,2]
            // forms one run of length 2; B, C and D move from 1, 2, 3 to 3, 4, 5, and the
            // old-to-new map becomes [0,3,4,5].
            if (num2 >= 0 && num >= 0)
            {
                int num5 = 1 + num2 - num;
                this.ShiftIndices(num, num5);
                this.ShiftIndices(num, num5, array);
            }
            // Now that the old entries are shifted, the inserted elements' final indices can be
            // added without collisions.
            foreach (KeyValuePair<Guid, int> current in insertedIndices)
            {
                this.indexByDevice.Add(current.Key, current.Value);
            }
            // Recomputes function positions at every target index that was passed, including those
            // of skipped elements.
            this.ShiftFunctionClassIndices(indices);
            if (list.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutElementsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
            }
            // Unlike AddItems, wildcard handling here receives every current index, not only the
            // inserted ones.
            int[] array2 = new int[this.elementList.Count];
            for (int k = 0; k < array2.Length; k++)
            {
                array2[k] = k;
            }
            this.layoutModel.AddNecessaryWildcardGroups(this, this.functionList, array2);
            for (int l = 0; l < this.groupList.Count; l++)
            {
                LayoutGroup layoutGroup = this.groupList[l];
                // Remaps each group's stored old indices to their new values before wildcard
                // groups are given the full index list.
                layoutGroup.ShiftIndices(array);
                if (layoutGroup.IsWildcardGroup)
                {
                    layoutGroup.Add(array2);
                }
            }
            this.LayoutChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Removes elements by index and disposes each one. Indices out of range are ignored.
        /// Groups are remapped through an old-to-new map in which a removed slot is negative.
        /// </summary>
        public void RemoveItems(params int[] elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
            this.LayoutChanging?.Invoke(this, new EventArgs());
            List<int> list = new List<int>(elements);
            // Sorted, so the loop below can remove from the highest index down; removing a lower
            // index first would shift the elements that later indices point to.
            list.Sort();
            // Old-to-new map; it starts as the identity. Removing old index 1 from four elements
            // turns [0,1,2,3] into [0,-1,1,2].
            int[] array = new int[this.elementList.Count];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = i;
            }
            List<LayoutElement> list2 = new List<LayoutElement>();
            for (int j = list.Count - 1; j >= 0; j--)
            {
                int num = list[j];
                // Out-of-range indices are skipped without an error, and nothing is removed for
                // them.
                if (num >= 0 && num < this.elementList.Count)
                {
                    // The removed slot becomes -1 and every later old index moves down by one to
                    // match the shorter list.
                    array[num] = -1;
                    for (int k = num + 1; k < array.Length; k++)
                    {
                        array[k]--;
                    }
                    LayoutElement layoutElement = this.elementList[num];
                    list2.Add(layoutElement);
                    this.indexByDevice.Remove(layoutElement.Id);
                    this.elementList.RemoveAt(num);
                    this.elementSet.Remove(layoutElement);
                    this.functionList.RemoveAt(num);
                    this.positionList.RemoveAt(num);
                    // The element is disposed here, so a caller must not use it after RemoveItems.
                    layoutElement.Dispose();
                }
            }
            // Rebuilds the whole Id map from the final list; the per-element Remove above drops
            // the entry, and this rebuild corrects the indices of everything after it.
            this.GenerateIndexByDeviceLookup();
            if (list2.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutElementsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list2));
            }
            for (int l = 0; l < this.groupList.Count; l++)
            {
                // Each group translates its old indices through the map; the negative entries mark
                // items that were removed.
                this.groupList[l].ShiftIndices(array);
            }
            this.LayoutChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Adds groups whose ID is not already in the layout and renames each one through this
        /// layout's group registry. With checkName the name may be changed to keep it unique;
        /// without it the name is registered as it is.
        /// </summary>
        public void AddGroups(LayoutGroup[] groups, bool checkName = true)
        {
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }
            this.LayoutChanging?.Invoke(this, new EventArgs());
            List<LayoutGroup> list = new List<LayoutGroup>();
            for (int i = 0; i < groups.Length; i++)
            {
                // Duplicates are detected by group ID with a linear search, so a second group
                // object with the same ID is ignored.
                if (this.GetGroupByGuid(groups[i].ID) == null)
                {
                    // The name the registry returns is written back to the group, so after this
                    // call the group's Name may differ from the name it had when passed in.
                    groups[i].SetName(checkName ? this.GroupNameComponent.SuggestName(groups[i].Name, false) : this.GroupNameComponent.RegisterNameWithoutCheck(groups[i].Name));
                    this.groupList.Add(groups[i]);
                    list.Add(groups[i]);
                }
            }
            if (list.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutGroupsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
            }
            this.LayoutChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Removes the given group objects if they are present, releases their names in the
        /// registry and raises one Remove notification for all of them. Groups that are not found
        /// are ignored.
        /// </summary>
        public void RemoveGroups(LayoutGroup[] groups)
        {
            if (groups == null)
            {
                throw new ArgumentNullException(nameof(groups));
            }
            this.LayoutChanging?.Invoke(this, new EventArgs());
            List<LayoutGroup> list = new List<LayoutGroup>();
            for (int i = 0; i < groups.Length; i++)
            {
                int num = this.groupList.IndexOf(groups[i]);
                if (num > -1)
                {
                    this.groupList.RemoveAt(num);
                    // Releasing the name lets a group added later take it again.
                    this.GroupNameComponent.ReleaseName(groups[i].Name);
                    list.Add(groups[i]);
                }
            }
            if (list.Count > 0)
            {
                this.layoutModel.IsDirty = true;
                this.LayoutGroupsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
            }
            this.LayoutChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Appends to the caller's list, which is not cleared first, every function of the
        /// requested elements whose class is classFilter. Elements are visited in the given order
        /// and functions in stored order.
        /// </summary>
        public void GetFunctionsForItems(IList<int> requestedIndices, IDeviceFunctionClass classFilter, List<IDeviceFunction> functions)
        {
            for (int i = 0; i < requestedIndices.Count; i++)
            {
                List<IDeviceFunction> list = this.functionList[requestedIndices[i]];
                for (int j = 0; j < list.Count; j++)
                {
                    IDeviceFunction deviceFunction = list[j];
                    // The comparison uses ==, which on interface-typed operands is reference
                    // equality, so the filter must be the same class object the descriptors hold.
                    if (deviceFunction.Descriptor.Type.FunctionClass == classFilter)
                    {
                        functions.Add(deviceFunction);
                    }
                }
            }
        }
        /// <summary>
        /// Same filter as GetFunctionsForItems, but appends the stored X and Y of each matching
        /// function; Z is dropped.
        /// </summary>
        public void GetFunctionPositions2D(IList<int> requestedIndices, IDeviceFunctionClass classFilter, List<Vector2D> positions)
        {
            for (int i = 0; i < requestedIndices.Count; i++)
            {
                int index = requestedIndices[i];
                List<IDeviceFunction> list = this.functionList[index];
                Vector3D[] array = this.positionList[index];
                // The position array and the function list have the same length, because AddItems
                // and InsertItems create the array from the function count.
                for (int j = 0; j < array.Length; j++)
                {
                    if (list[j].Descriptor.Type.FunctionClass == classFilter)
                    {
                        positions.Add(new Vector2D(array[j].X, array[j].Y));
                    }
                }
            }
        }
        /// <summary>
        /// Appends the full stored 3D position of each matching function to the caller's list, in
        /// the same order as GetFunctionPositions2D.
        /// </summary>
        public void GetFunctionPositions3D(IList<int> requestedIndices, IDeviceFunctionClass classFilter, List<Vector3D> positions)
        {
            for (int i = 0; i < requestedIndices.Count; i++)
            {
                int index = requestedIndices[i];
                List<IDeviceFunction> list = this.functionList[index];
                Vector3D[] array = this.positionList[index];
                for (int j = 0; j < array.Length; j++)
                {
                    if (list[j].Descriptor.Type.FunctionClass == classFilter)
                    {
                        positions.Add(array[j]);
                    }
                }
            }
        }
        /// <summary>
        /// Moves each element to an absolute position. A NaN coordinate leaves that axis unchanged.
        /// Each function position is shifted by the same delta as its element, so the offsets
        /// between an element and its functions are kept.
        /// </summary>
        public void MoveAbs(int[] items, double[] posX, double[] posY, double[] posZ)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (posX == null)
            {
                throw new ArgumentNullException(nameof(posX));
            }
            if (posY == null)
            {
                throw new ArgumentNullException(nameof(posY));
            }
            if (posZ == null)
            {
                throw new ArgumentNullException(nameof(posZ));
            }
            // The four arrays are parallel: entry i of each coordinate array belongs to items[i].
            if (items.Length != posX.Length || items.Length != posY.Length || items.Length != posZ.Length)
            {
                throw new ArgumentException("Items and positions must have the same length.");
            }
            // The dirty flag is set before the loop, so an invalid index that throws partway
            // leaves the earlier items moved and the model marked dirty.
            this.layoutModel.IsDirty = true;
            for (int i = 0; i < items.Length; i++)
            {
                LayoutElement layoutElement = this.elementList[items[i]];
                Vector3D[] array = this.positionList[items[i]];
                bool flag = !double.IsNaN(posX[i]);
                bool flag2 = !double.IsNaN(posY[i]);
                bool flag3 = !double.IsNaN(posZ[i]);
                // Deltas from the current position. Example: PosX 2 and target 5 give a delta of
                // 3, so a function at X 2.5 moves to 5.5.
                double num = posX[i] - layoutElement.PosX;
                double num2 = posY[i] - layoutElement.PosY;
                double num3 = posZ[i] - layoutElement.PosZ;
                if (flag)
                {
                    layoutElement.PosX += num;
                }
                if (flag2)
                {
                    layoutElement.PosY += num2;
                }
                if (flag3)
                {
                    layoutElement.PosZ += num3;
                }
                // Function positions are moved by the delta and not recomputed from the mapping,
                // so any difference between the stored positions and the mapping is carried along.
                for (int j = 0; j < array.Length; j++)
                {
                    double num4 = array[j].X;
                    double num5 = array[j].Y;
                    double num6 = array[j].Z;
                    if (flag)
                    {
                        num4 += num;
                    }
                    if (flag2)
                    {
                        num5 += num2;
                    }
                    if (flag3)
                    {
                        num6 += num3;
                    }
                    array[j] = new Vector3D(num4, num5, num6);
                }
            }
            this.LayoutElementsMoved?.Invoke(this, new LayoutElementsChangedEventArgs(items));
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Moves each element and all its function positions by the same offset on all three axes.
        /// Unlike MoveAbs, there is no NaN handling here.
        /// </summary>
        public void Move(int[] items, double offsetX, double offsetY, double offsetZ)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            this.layoutModel.IsDirty = true;
            for (int i = 0; i < items.Length; i++)
            {
                LayoutElement layoutElement = this.elementList[items[i]];
                Vector3D[] array = this.positionList[items[i]];
                layoutElement.PosX += offsetX;
                layoutElement.PosY += offsetY;
                layoutElement.PosZ += offsetZ;
                for (int j = 0; j < array.Length; j++)
                {
                    array[j] = new Vector3D(array[j].X + offsetX, array[j].Y + offsetY, array[j].Z + offsetZ);
                }
            }
            this.LayoutElementsMoved?.Invoke(this, new LayoutElementsChangedEventArgs(items));
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Sets the absolute rotation of each element: pan goes to RotZ, tilt to RotY and roll to
        /// RotX, and a NaN keeps the current value. Function positions are then rebuilt around the
        /// unchanged element position. The element positions themselves do not move.
        /// </summary>
        public void RotateAbsolute(int[] items, double[] pan, double[] tilt, double[] roll)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (pan == null)
            {
                throw new ArgumentNullException(nameof(pan));
            }
            if (tilt == null)
            {
                throw new ArgumentNullException(nameof(tilt));
            }
            if (roll == null)
            {
                throw new ArgumentNullException(nameof(roll));
            }
            if (items.Length != pan.Length || items.Length != tilt.Length || items.Length != roll.Length)
            {
                throw new ArgumentException("Items and angles must have the same length.");
            }
            this.layoutModel.IsDirty = true;
            // Cosine and sine cache, one pair per axis. It starts at angle 0 with cos 1 and sin 0,
            // and a pair is recomputed only when the next angle differs by more than 0.001, which
            // saves trigonometry when many items share a rotation.
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 1.0;
            double num5 = 0.0;
            double num6 = 1.0;
            double num7 = 0.0;
            double num8 = 1.0;
            double num9 = 0.0;
            int dimensions = this.Dimensions;
            // Only 2 and 3 dimensions are handled; any other value changes nothing but still sets
            // the dirty flag and raises the events.
            if (dimensions != 2)
            {
                if (dimensions == 3)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        LayoutElement layoutElement = this.elementList[items[i]];
                        List<IDeviceFunction> list = this.functionList[items[i]];
                        Vector3D[] array = this.positionList[items[i]];
                        double num10 = double.IsNaN(pan[i]) ? layoutElement.RotZ : pan[i];
                        double num11 = double.IsNaN(tilt[i]) ? layoutElement.RotY : tilt[i];
                        double num12 = double.IsNaN(roll[i]) ? layoutElement.RotX : roll[i];
                        // Values are rounded to 10 decimals, so that, for example, cos(π/2)
                        // becomes exactly 0 instead of about 6e-17 and right angles give clean
                        // coordinates.
                        if (Math.Abs(num - num10) > 0.001)
                        {
                            num = num10;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                        }
                        if (Math.Abs(num3 - num12) > 0.001)
                        {
                            num3 = num12;
                            num8 = Math.Round(Math.Cos(num3), 10);
                            num9 = Math.Round(Math.Sin(num3), 10);
                        }
                        if (Math.Abs(num2 - num11) > 0.001)
                        {
                            num2 = num11;
                            num6 = Math.Round(Math.Cos(num2), 10);
                            num7 = Math.Round(Math.Sin(num2), 10);
                        }
                        layoutElement.RotZ = num10;
                        layoutElement.RotY = num11;
                        layoutElement.RotX = num12;
                        for (int j = 0; j < array.Length; j++)
                        {
                            IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                            // Only elements with more than one function and a 2D mapping get
                            // spread-out positions; every other function sits at the element's own
                            // position.
                            if (mapping2D != null && array.Length > 1)
                            {
                                double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                                double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                                double offsetZ = 0.0;
                                // First rotation: pan turns the scaled offset in the XY plane. The
                                // offset has no Z part, so Z is 0.
                                double rotatedX = num4 * offsetX - num5 * offsetY;
                                double rotatedY = num5 * offsetX + num4 * offsetY;
                                // Second rotation: roll about X. Z must be computed from the
                                // rotated Y before Y is overwritten on the next line.
                                double rotatedZ = num9 * rotatedY + num8 * offsetZ;
                                rotatedY = num8 * rotatedY - num9 * offsetZ;
                                // Third rotation: tilt about Y, which mixes X and Z. The new Z is
                                // computed from X before X is replaced by finalX.
                                double finalX = num6 * rotatedX + num7 * rotatedZ;
                                rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                                array[j] = new Vector3D(layoutElement.PosX + finalX, layoutElement.PosY + rotatedY, layoutElement.PosZ + rotatedZ);
                            }
                            else
                            {
                                array[j] = new Vector3D(layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    List<IDeviceFunction> list = this.functionList[items[i]];
                    Vector3D[] array = this.positionList[items[i]];
                    // In 2D only pan is used, and all function positions have Z set to 0.
                    double num10 = double.IsNaN(pan[i]) ? layoutElement.RotZ : pan[i];
                    if (Math.Abs(num - num10) > 0.001)
                    {
                        num = num10;
                        num4 = Math.Round(Math.Cos(num), 10);
                        num5 = Math.Round(Math.Sin(num), 10);
                    }
                    layoutElement.RotZ = num10;
                    for (int j = 0; j < array.Length; j++)
                    {
                        IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                        double posX = layoutElement.PosX;
                        double posY = layoutElement.PosY;
                        if (mapping2D != null && array.Length > 1)
                        {
                            double x;
                            // With the offset (ox, oy) this adds ox·cos − oy·sin to X and ox·sin +
                            // oy·cos to Y. For pan π/2 and offset (1,0) the function lands one
                            // unit above the element.
                            double x2 = (x = mapping2D.OffsetX * layoutElement.ScaleX) * num5;
                            double x3 = x * num4;
                            double x4 = (x = mapping2D.OffsetY * layoutElement.ScaleY) * num5;
                            double x5 = x * num4;
                            posX += x3 - x4;
                            posY += x2 + x5;
                        }
                        array[j] = new Vector3D(posX, posY, 0.0);
                    }
                }
            }
            this.LayoutElementsRotated?.Invoke(this, new LayoutElementsChangedEventArgs(items));
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Rotates each element about a center point. The rotation delta is the target angle minus
        /// the element's current angle, the element's position is turned by that delta about the
        /// center, and its rotation is set to the target. Function positions are then rebuilt from
        /// the full absolute rotation.
        /// </summary>
        public void RotateAbsoluteWithCenter(int[] items, double centerX, double centerY, double centerZ, double[] pan, double[] tilt, double[] roll)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (pan == null)
            {
                throw new ArgumentNullException(nameof(pan));
            }
            if (tilt == null)
            {
                throw new ArgumentNullException(nameof(tilt));
            }
            if (roll == null)
            {
                throw new ArgumentNullException(nameof(roll));
            }
            if (items.Length != pan.Length || items.Length != tilt.Length || items.Length != roll.Length)
            {
                throw new ArgumentException("Items and angles must have the same length.");
            }
            this.layoutModel.IsDirty = true;
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 1.0;
            double num5 = 0.0;
            double num6 = 1.0;
            double num7 = 0.0;
            double num8 = 1.0;
            double num9 = 0.0;
            int dimensions = this.Dimensions;
            if (dimensions != 2)
            {
                if (dimensions == 3)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        LayoutElement layoutElement = this.elementList[items[i]];
                        List<IDeviceFunction> list = this.functionList[items[i]];
                        Vector3D[] array = this.positionList[items[i]];
                        double num10 = pan[i];
                        // Delta for pan; a target of π/2 on an element already at π/4 turns its
                        // position by π/4 about the center.
                        double num11 = num10 - layoutElement.RotZ;
                        double num12 = tilt[i];
                        double num13 = num12 - layoutElement.RotY;
                        double num14 = roll[i];
                        double num15 = num14 - layoutElement.RotX;
                        if (Math.Abs(num - num11) > 0.001)
                        {
                            num = num11;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                        }
                        if (Math.Abs(num2 - num13) > 0.001)
                        {
                            num2 = num13;
                            num6 = Math.Round(Math.Cos(num2), 10);
                            num7 = Math.Round(Math.Sin(num2), 10);
                        }
                        if (Math.Abs(num3 - num15) > 0.001)
                        {
                            num3 = num15;
                            num8 = Math.Round(Math.Cos(num3), 10);
                            num9 = Math.Round(Math.Sin(num3), 10);
                        }
                        layoutElement.RotZ = num10;
                        layoutElement.RotY = num12;
                        layoutElement.RotX = num14;
                        // The vector from the center is rotated by the deltas in the same pan,
                        // roll, tilt order that RotateAbsolute uses, then added back to the
                        // center.
                        double num16 = layoutElement.PosX - centerX;
                        double num17 = layoutElement.PosY - centerY;
                        double num18 = layoutElement.PosZ - centerZ;
                        double rotatedX = num4 * num16 - num5 * num17;
                        double rotatedY = num5 * num16 + num4 * num17;
                        double rotatedZ = num9 * rotatedY + num8 * num18;
                        rotatedY = num8 * rotatedY - num9 * num18;
                        double finalX = num6 * rotatedX + num7 * rotatedZ;
                        rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                        layoutElement.PosX = centerX + finalX;
                        layoutElement.PosY = centerY + rotatedY;
                        layoutElement.PosZ = centerZ + rotatedZ;
                        for (int j = 0; j < array.Length; j++)
                        {
                            IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                            if (mapping2D != null && array.Length > 1)
                            {
                                double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                                double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                                double offsetZ = 0.0;
                                // Function offsets use the absolute angles and overwrite the
                                // cache. Each angle is always stored together with its cosine and
                                // sine, so the cache stays consistent for the next element's delta
                                // check.
                                num = layoutElement.RotZ;
                                num4 = Math.Round(Math.Cos(num), 10);
                                num5 = Math.Round(Math.Sin(num), 10);
                                num3 = layoutElement.RotX;
                                num8 = Math.Round(Math.Cos(num3), 10);
                                num9 = Math.Round(Math.Sin(num3), 10);
                                num2 = layoutElement.RotY;
                                num6 = Math.Round(Math.Cos(num2), 10);
                                num7 = Math.Round(Math.Sin(num2), 10);
                                rotatedX = num4 * offsetX - num5 * offsetY;
                                rotatedY = num5 * offsetX + num4 * offsetY;
                                rotatedZ = num9 * rotatedY + num8 * offsetZ;
                                rotatedY = num8 * rotatedY - num9 * offsetZ;
                                finalX = num6 * rotatedX + num7 * rotatedZ;
                                rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                                array[j] = new Vector3D(layoutElement.PosX + finalX, layoutElement.PosY + rotatedY, layoutElement.PosZ + rotatedZ);
                            }
                            else
                            {
                                array[j] = new Vector3D(layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    List<IDeviceFunction> list = this.functionList[items[i]];
                    Vector3D[] array = this.positionList[items[i]];
                    double num10 = pan[i];
                    double num11 = num10 - layoutElement.RotZ;
                    if (Math.Abs(num - num11) > 0.001)
                    {
                        num = num11;
                        num4 = Math.Round(Math.Cos(num), 10);
                        num5 = Math.Round(Math.Sin(num), 10);
                    }
                    layoutElement.RotZ = num10;
                    double num16 = layoutElement.PosX - centerX;
                    double num17 = layoutElement.PosY - centerY;
                    // 2D case: for an element at (2,0), center (0,0) and a delta of π/2, the
                    // element moves to (0,2).
                    layoutElement.PosX = num4 * num16 - num5 * num17 + centerX;
                    layoutElement.PosY = num5 * num16 + num4 * num17 + centerY;
                    for (int j = 0; j < array.Length; j++)
                    {
                        IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                        double posX = layoutElement.PosX;
                        double posY = layoutElement.PosY;
                        if (mapping2D != null && array.Length > 1)
                        {
                            num = layoutElement.RotZ;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                            double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                            double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                            posX += num4 * offsetX - num5 * offsetY;
                            posY += num5 * offsetX + num4 * offsetY;
                        }
                        array[j] = new Vector3D(posX, posY, 0.0);
                    }
                }
            }
            LayoutElementsChangedEventArgs eventArgs = new LayoutElementsChangedEventArgs(items);
            this.LayoutElementsRotated?.Invoke(this, eventArgs);
            // LayoutElementsMoved is raised only for more than one item; a single item gets only
            // LayoutElementsRotated.
            if (items.Length > 1)
            {
                this.LayoutElementsMoved?.Invoke(this, eventArgs);
            }
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Adds pan, tilt and roll to every element's rotation, rotates each element's position
        /// about the center by those same amounts, and rebuilds its function positions from the new
        /// absolute rotation.
        /// </summary>
        public void RotateRelativeWithCenter(int[] items, double centerX, double centerY, double centerZ, double pan, double tilt, double roll)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            // When all three amounts are effectively zero, the method returns without setting the
            // dirty flag or raising any event.
            if (Math.Abs(pan) < double.Epsilon && Math.Abs(tilt) < double.Epsilon && Math.Abs(roll) < double.Epsilon)
            {
                return;
            }
            this.layoutModel.IsDirty = true;
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 1.0;
            double num5 = 0.0;
            double num6 = 1.0;
            double num7 = 0.0;
            double num8 = 1.0;
            double num9 = 0.0;
            int dimensions = this.Dimensions;
            if (dimensions != 2)
            {
                if (dimensions == 3)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        LayoutElement layoutElement = this.elementList[items[i]];
                        List<IDeviceFunction> list = this.functionList[items[i]];
                        Vector3D[] array = this.positionList[items[i]];
                        // Every item rotates by the same amounts, so the cache is filled on the
                        // first item; it is refilled after each item because the function loop
                        // overwrites it with absolute angles.
                        if (Math.Abs(num - pan) > 0.001)
                        {
                            num = pan;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                        }
                        if (Math.Abs(num2 - tilt) > 0.001)
                        {
                            num2 = tilt;
                            num6 = Math.Round(Math.Cos(num2), 10);
                            num7 = Math.Round(Math.Sin(num2), 10);
                        }
                        if (Math.Abs(num3 - roll) > 0.001)
                        {
                            num3 = roll;
                            num8 = Math.Round(Math.Cos(num3), 10);
                            num9 = Math.Round(Math.Sin(num3), 10);
                        }
                        // Rotations accumulate, for example RotZ 0.5 plus a pan of 0.25 becomes
                        // 0.75; the angles are not wrapped to any range.
                        layoutElement.RotZ += pan;
                        layoutElement.RotY += tilt;
                        layoutElement.RotX += roll;
                        double num10 = layoutElement.PosX - centerX;
                        double num11 = layoutElement.PosY - centerY;
                        double num12 = layoutElement.PosZ - centerZ;
                        double rotatedX = num4 * num10 - num5 * num11;
                        double rotatedY = num5 * num10 + num4 * num11;
                        double rotatedZ = num9 * rotatedY + num8 * num12;
                        rotatedY = num8 * rotatedY - num9 * num12;
                        double finalX = num6 * rotatedX + num7 * rotatedZ;
                        rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                        layoutElement.PosX = centerX + finalX;
                        layoutElement.PosY = centerY + rotatedY;
                        layoutElement.PosZ = centerZ + rotatedZ;
                        for (int j = 0; j < array.Length; j++)
                        {
                            IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                            if (mapping2D != null && array.Length > 1)
                            {
                                double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                                double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                                double offsetZ = 0.0;
                                num = layoutElement.RotZ;
                                num4 = Math.Round(Math.Cos(num), 10);
                                num5 = Math.Round(Math.Sin(num), 10);
                                num3 = layoutElement.RotX;
                                num8 = Math.Round(Math.Cos(num3), 10);
                                num9 = Math.Round(Math.Sin(num3), 10);
                                num2 = layoutElement.RotY;
                                num6 = Math.Round(Math.Cos(num2), 10);
                                num7 = Math.Round(Math.Sin(num2), 10);
                                rotatedX = num4 * offsetX - num5 * offsetY;
                                rotatedY = num5 * offsetX + num4 * offsetY;
                                rotatedZ = num9 * rotatedY + num8 * offsetZ;
                                rotatedY = num8 * rotatedY - num9 * offsetZ;
                                finalX = num6 * rotatedX + num7 * rotatedZ;
                                rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                                array[j] = new Vector3D(layoutElement.PosX + finalX, layoutElement.PosY + rotatedY, layoutElement.PosZ + rotatedZ);
                            }
                            else
                            {
                                array[j] = new Vector3D(layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    List<IDeviceFunction> list = this.functionList[items[i]];
                    Vector3D[] array = this.positionList[items[i]];
                    if (Math.Abs(num - pan) > 0.001)
                    {
                        num = pan;
                        num4 = Math.Round(Math.Cos(num), 10);
                        num5 = Math.Round(Math.Sin(num), 10);
                    }
                    // 2D case: only RotZ accumulates, and the position is turned about the center
                    // in the XY plane.
                    layoutElement.RotZ += pan;
                    double num10 = layoutElement.PosX - centerX;
                    double num11 = layoutElement.PosY - centerY;
                    layoutElement.PosX = num4 * num10 - num5 * num11 + centerX;
                    layoutElement.PosY = num5 * num10 + num4 * num11 + centerY;
                    for (int j = 0; j < array.Length; j++)
                    {
                        IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                        double posX = layoutElement.PosX;
                        double posY = layoutElement.PosY;
                        if (mapping2D != null && array.Length > 1)
                        {
                            num = layoutElement.RotZ;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                            double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                            double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                            posX += num4 * offsetX - num5 * offsetY;
                            posY += num5 * offsetX + num4 * offsetY;
                        }
                        array[j] = new Vector3D(posX, posY, 0.0);
                    }
                }
            }
            LayoutElementsChangedEventArgs eventArgs = new LayoutElementsChangedEventArgs(items);
            this.LayoutElementsRotated?.Invoke(this, eventArgs);
            // Same rule as in RotateAbsoluteWithCenter: LayoutElementsMoved is raised only when
            // more than one item was rotated.
            if (items.Length > 1)
            {
                this.LayoutElementsMoved?.Invoke(this, eventArgs);
            }
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Sets the absolute scale of each element. Every value is checked first, so a single
        /// negative scale throws before any element is changed or the model is marked dirty.
        /// </summary>
        public void ScaleAbs(int[] items, double[] scaleX, double[] scaleY, double[] scaleZ)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (scaleX == null)
            {
                throw new ArgumentNullException(nameof(scaleX));
            }
            if (scaleY == null)
            {
                throw new ArgumentNullException(nameof(scaleY));
            }
            if (scaleZ == null)
            {
                throw new ArgumentNullException(nameof(scaleZ));
            }
            if (items.Length != scaleX.Length || items.Length != scaleY.Length || items.Length != scaleZ.Length)
            {
                throw new ArgumentException("Items and scales must have the same length.");
            }
            // Zero is allowed; only negative values are rejected.
            for (int i = 0; i < items.Length; i++)
            {
                if (scaleX[i] < 0.0)
                {
                    throw new ArgumentException("Scale must not be negative.", nameof(scaleX));
                }
                if (scaleY[i] < 0.0)
                {
                    throw new ArgumentException("Scale must not be negative.", nameof(scaleY));
                }
                if (scaleZ[i] < 0.0)
                {
                    throw new ArgumentException("Scale must not be negative.", nameof(scaleZ));
                }
            }
            this.layoutModel.IsDirty = true;
            for (int i = 0; i < items.Length; i++)
            {
                LayoutElement layoutElement = this.elementList[items[i]];
                layoutElement.ScaleX = scaleX[i];
                layoutElement.ScaleY = scaleY[i];
                layoutElement.ScaleZ = scaleZ[i];
            }
            this.LayoutElementsScaled?.Invoke(this, new LayoutElementsChangedEventArgs(items));
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Spreads the given elements about a center by a factor of scale divided by each element's
        /// current ScaleX, moving element and function positions alike. The elements' Scale values
        /// are only read here, never written.
        /// </summary>
        public void Rescale(int[] items, double centerX, double centerY, double centerZ, double scale)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (scale <= 0.0)
            {
                throw new ArgumentException("Scale must be greater than zero.", nameof(scale));
            }
            this.layoutModel.IsDirty = true;
            for (int i = 0; i < items.Length; i++)
            {
                LayoutElement layoutElement = this.elementList[items[i]];
                Vector3D[] array = this.positionList[items[i]];
                double num = 0.0;
                // An element whose ScaleX is effectively zero gets a factor of 0, so it and its
                // functions collapse onto the center.
                if (Math.Abs(layoutElement.ScaleX) > double.Epsilon)
                {
                    num = scale / layoutElement.ScaleX;
                }
                // Example: ScaleX 2 and scale 3 give a factor of 1.5, so an element 4 units right
                // of the center ends up 6 units right of it.
                layoutElement.PosX = (layoutElement.PosX - centerX) * num + centerX;
                layoutElement.PosY = (layoutElement.PosY - centerY) * num + centerY;
                layoutElement.PosZ = (layoutElement.PosZ - centerZ) * num + centerZ;
                for (int j = 0; j < array.Length; j++)
                {
                    array[j] = new Vector3D((array[j].X - centerX) * num + centerX, (array[j].Y - centerY) * num + centerY, (array[j].Z - centerZ) * num + centerZ);
                }
            }
            LayoutElementsChangedEventArgs eventArgs = new LayoutElementsChangedEventArgs(items);
            this.LayoutElementsScaled?.Invoke(this, eventArgs);
            // Only when more than one element was rescaled do listeners also receive
            // LayoutElementsMoved.
            if (items.Length > 1)
            {
                this.LayoutElementsMoved?.Invoke(this, eventArgs);
            }
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Sets the width, height and depth of each element after checking that none is negative.
        /// An invalid value throws before anything changes; zero is accepted.
        /// </summary>
        public void Resize(int[] items, double[] newSizeX, double[] newSizeY, double[] newSizeZ)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (newSizeX == null)
            {
                throw new ArgumentNullException(nameof(newSizeX));
            }
            if (newSizeY == null)
            {
                throw new ArgumentNullException(nameof(newSizeY));
            }
            if (newSizeZ == null)
            {
                throw new ArgumentNullException(nameof(newSizeZ));
            }
            if (items.Length != newSizeX.Length || items.Length != newSizeY.Length || items.Length != newSizeZ.Length)
            {
                throw new ArgumentException("Items and sizes must have the same length.");
            }
            for (int i = 0; i < items.Length; i++)
            {
                if (newSizeX[i] < 0.0)
                {
                    throw new ArgumentException("Size must not be negative.", nameof(newSizeX));
                }
                if (newSizeY[i] < 0.0)
                {
                    throw new ArgumentException("Size must not be negative.", nameof(newSizeY));
                }
                if (newSizeZ[i] < 0.0)
                {
                    throw new ArgumentException("Size must not be negative.", nameof(newSizeZ));
                }
            }
            this.layoutModel.IsDirty = true;
            for (int i = 0; i < items.Length; i++)
            {
                LayoutElement layoutElement = this.elementList[items[i]];
                layoutElement.Width = newSizeX[i];
                layoutElement.Height = newSizeY[i];
                layoutElement.Depth = newSizeZ[i];
            }
            this.LayoutElementsResized?.Invoke(this, new LayoutElementsChangedEventArgs(items));
            this.UpdateBoundingBoxesOfAffectedGroups();
        }
        /// <summary>
        /// Box around element centers only, ignoring size and rotation. An empty selection gives
        /// Rect2D.Empty.
        /// </summary>
        public Rect2D GetCenterBoundingBox2D(ReadOnlyCollection<int> items)
        {
            Rect2D result;
            if (items.Count == 0)
            {
                result = Rect2D.Empty;
            }
            else
            {
                double num = double.PositiveInfinity;
                double num2 = double.NegativeInfinity;
                double num3 = double.PositiveInfinity;
                double num4 = double.NegativeInfinity;
                int i = 0;
                int count = items.Count;
                while (i < count)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    if (num > layoutElement.PosX)
                    {
                        num = layoutElement.PosX;
                    }
                    if (num2 < layoutElement.PosX)
                    {
                        num2 = layoutElement.PosX;
                    }
                    if (num3 > layoutElement.PosY)
                    {
                        num3 = layoutElement.PosY;
                    }
                    if (num4 < layoutElement.PosY)
                    {
                        num4 = layoutElement.PosY;
                    }
                    i++;
                }
                // Passed minimum X, maximum Y, width and height. Centers (0,0) and (4,2) give (0,
                // 2, 4, 2).
                result = new Rect2D(num, num4, num2 - num, num4 - num3);
            }
            return result;
        }
        /// <summary>
        /// 3D version of the center box: the minimum and maximum of the element centers on all
        /// three axes, with Cube3D.Empty for an empty selection.
        /// </summary>
        public Cube3D GetCenterBoundingBox3D(ReadOnlyCollection<int> items)
        {
            Cube3D result;
            if (items.Count == 0)
            {
                result = Cube3D.Empty;
            }
            else
            {
                double num = double.PositiveInfinity;
                double num2 = double.NegativeInfinity;
                double num3 = double.PositiveInfinity;
                double num4 = double.NegativeInfinity;
                double num5 = double.PositiveInfinity;
                double num6 = double.NegativeInfinity;
                int i = 0;
                int count = items.Count;
                while (i < count)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    if (num > layoutElement.PosX)
                    {
                        num = layoutElement.PosX;
                    }
                    if (num2 < layoutElement.PosX)
                    {
                        num2 = layoutElement.PosX;
                    }
                    if (num3 > layoutElement.PosY)
                    {
                        num3 = layoutElement.PosY;
                    }
                    if (num4 < layoutElement.PosY)
                    {
                        num4 = layoutElement.PosY;
                    }
                    if (num5 > layoutElement.PosZ)
                    {
                        num5 = layoutElement.PosZ;
                    }
                    if (num6 < layoutElement.PosZ)
                    {
                        num6 = layoutElement.PosZ;
                    }
                    i++;
                }
                double num7 = num2 - num;
                double num8 = num4 - num3;
                double num9 = num6 - num5;
                // Passed minimum X, maximum Y, maximum Z, then width, height and depth.
                result = new Cube3D(num, num4, num6, num7, num8, num9);
            }
            return result;
        }
        /// <summary>
        /// Resolves GUIDs to indices. GUIDs that are not found are logged and skipped, so the
        /// result can be shorter than the input and its positions need not match the input
        /// positions.
        /// </summary>
        public IList<int> FindIndices(IList<Guid> guids)
        {
            List<int> list = new List<int>(guids.Count);
            foreach (Guid current in guids)
            {
                int val;
                if (DeviceToIndex.TryGetValue(current, out val))
                {
                    list.Add(val);
                }
                else
                {
                    Layout.log.Warn(string.Format("Device {0} not found in layout {1}.", current, this.Name));
                }
            }
            return list;
        }
        /// <summary>
        /// Resolves GUIDs to elements and silently skips unknown GUIDs, as well as indices the map
        /// holds that fall outside the element list.
        /// </summary>
        public IList<LayoutElement> FindElements(IList<Guid> guids)
        {
            List<LayoutElement> list = new List<LayoutElement>(guids.Count);
            foreach (Guid current in guids)
            {
                int num;
                if (this.DeviceToIndex.TryGetValue(current, out num) && num >= 0 && num < this.elementList.Count)
                {
                    list.Add(this.elementList[num]);
                }
            }
            return list;
        }
        /// <summary>
        /// Box around each element's full width and height, with the element's rotation ignored.
        /// </summary>
        public Rect2D GetFullBoundingBox2DRotationFree(IList<int> items)
        {
            Rect2D result;
            if (items.Count == 0)
            {
                result = Rect2D.Empty;
            }
            else
            {
                double num = double.PositiveInfinity;
                double num2 = double.NegativeInfinity;
                double num3 = double.PositiveInfinity;
                double num4 = double.NegativeInfinity;
                int i = 0;
                int count = items.Count;
                while (i < count)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    // Half extents: an element 4 wide at X 10 covers 8 to 12.
                    double num5 = layoutElement.Width / 2.0;
                    double num6 = layoutElement.Height / 2.0;
                    if (num > layoutElement.PosX - num5)
                    {
                        num = layoutElement.PosX - num5;
                    }
                    if (num2 < layoutElement.PosX + num5)
                    {
                        num2 = layoutElement.PosX + num5;
                    }
                    if (num3 > layoutElement.PosY - num6)
                    {
                        num3 = layoutElement.PosY - num6;
                    }
                    if (num4 < layoutElement.PosY + num6)
                    {
                        num4 = layoutElement.PosY + num6;
                    }
                    i++;
                }
                result = new Rect2D(num, num4, num2 - num, num4 - num3);
            }
            return result;
        }
        /// <summary>
        /// Thin wrapper over GetRectangleArea2DRotationFree; unknown GUIDs are logged and dropped
        /// by FindIndices.
        /// </summary>
        public Rect2D GetRectangleArea2DRotationFreeByGuid(IList<Guid> guids, double angleInRadian)
        {
            return this.GetRectangleArea2DRotationFree(this.FindIndices(guids), angleInRadian);
        }
        public Rect2D GetFullBoundingBox2DByGuid(IList<Guid> guids)
        {
            return this.GetFullBoundingBox2D(this.FindIndices(guids));
        }
        /// <summary>
        /// Box that includes each element's footprint rotated by RotZ, using the same 0.001 cosine
        /// and sine cache as the rotate methods.
        /// </summary>
        public Rect2D GetFullBoundingBox2D(IList<int> items)
        {
            Rect2D result;
            if (items.Count == 0)
            {
                result = Rect2D.Empty;
            }
            else
            {
                double num = double.PositiveInfinity;
                double num2 = double.NegativeInfinity;
                double num3 = double.PositiveInfinity;
                double num4 = double.NegativeInfinity;
                double num5 = 0.0;
                double num6 = 1.0;
                double num7 = 0.0;
                int i = 0;
                int count = items.Count;
                while (i < count)
                {
                    LayoutElement layoutElement = this.elementList[items[i]];
                    if (Math.Abs(num5 - layoutElement.RotZ) > 0.001)
                    {
                        num5 = layoutElement.RotZ;
                        num6 = Math.Round(Math.Cos(num5), 10);
                        num7 = Math.Round(Math.Sin(num5), 10);
                    }
                    double num8 = layoutElement.Width;
                    double num9 = layoutElement.Height;
                    double num10 = num7 * num8;
                    double num11 = num7 * num9;
                    double num12 = num6 * num8;
                    double num13 = num6 * num9;
                    // Rotated half extents: (|w·cos| + |h·sin|)/2 and (|w·sin| + |h·cos|)/2. For a
                    // 4×2 element at π/2 these are 1 and 2.
                    double num14 = (Math.Abs(num12) + Math.Abs(num11)) / 2.0;
                    double num15 = (Math.Abs(num10) + Math.Abs(num13)) / 2.0;
                    if (num > layoutElement.PosX - num14)
                    {
                        num = layoutElement.PosX - num14;
                    }
                    if (num2 < layoutElement.PosX + num14)
                    {
                        num2 = layoutElement.PosX + num14;
                    }
                    if (num3 > layoutElement.PosY - num15)
                    {
                        num3 = layoutElement.PosY - num15;
                    }
                    if (num4 < layoutElement.PosY + num15)
                    {
                        num4 = layoutElement.PosY + num15;
                    }
                    i++;
                }
                result = new Rect2D(num, num4, num2 - num, num4 - num3);
            }
            return result;
        }
        public Cube3D GetFullBoundingBox3DByGuid(IList<Guid> guids)
        {
            return this.GetFullBoundingBox3D(this.FindIndices(guids));
        }
        /// <summary>
        /// 3D box around each element's extents after its rotations. Unlike the 2D versions,
        /// indices outside the element list are skipped here.
        /// </summary>
        public Cube3D GetFullBoundingBox3D(IList<int> items)
        {
            Cube3D result;
            if (items.Count == 0)
            {
                result = Cube3D.Empty;
            }
            else
            {
                double num = double.PositiveInfinity;
                double num2 = double.NegativeInfinity;
                double num3 = double.PositiveInfinity;
                double num4 = double.NegativeInfinity;
                double num5 = double.PositiveInfinity;
                double num6 = double.NegativeInfinity;
                double num7 = 0.0;
                double num8 = 1.0;
                double num9 = 0.0;
                double num10 = 0.0;
                double num11 = 1.0;
                double num12 = 0.0;
                double num13 = 0.0;
                double num14 = 1.0;
                double num15 = 0.0;
                int i = 0;
                int count = items.Count;
                while (i < count)
                {
                    // Out-of-range indices are ignored instead of throwing.
                    if (items[i] >= 0 && items[i] < this.elementList.Count)
                    {
                        LayoutElement layoutElement = this.elementList[items[i]];
                        if (Math.Abs(num7 - layoutElement.RotZ) > 0.001)
                        {
                            num7 = layoutElement.RotZ;
                            num8 = Math.Round(Math.Cos(num7), 10);
                            num9 = Math.Round(Math.Sin(num7), 10);
                        }
                        if (Math.Abs(num10 - layoutElement.RotX) > 0.001)
                        {
                            num10 = layoutElement.RotX;
                            num14 = Math.Round(Math.Cos(num10), 10);
                            num15 = Math.Round(Math.Sin(num10), 10);
                        }
                        if (Math.Abs(num13 - layoutElement.RotY) > 0.001)
                        {
                            num13 = layoutElement.RotY;
                            num11 = Math.Round(Math.Cos(num13), 10);
                            num12 = Math.Round(Math.Sin(num13), 10);
                        }
                        double num16 = layoutElement.Width;
                        double num17 = layoutElement.Height;
                        double num18 = layoutElement.Depth;
                        double num19 = num9 * num16;
                        double num20 = num9 * num17;
                        double num21 = num8 * num16;
                        double num22 = num8 * num17;
                        // After pan: width and height are replaced by the axis-aligned extents of
                        // the rectangle turned about Z.
                        num16 = Math.Abs(num21) + Math.Abs(num20);
                        num17 = Math.Abs(num19) + Math.Abs(num22);
                        num19 = num15 * num17;
                        num20 = num15 * num18;
                        num21 = num14 * num17;
                        num22 = num14 * num18;
                        // After roll: the new height and depth come from turning the
                        // height-by-depth rectangle about X.
                        num17 = Math.Abs(num21) + Math.Abs(num20);
                        num18 = Math.Abs(num19) + Math.Abs(num22);
                        num19 = num12 * num16;
                        num20 = num12 * num18;
                        num21 = num11 * num16;
                        num22 = num11 * num18;
                        // After tilt: the new width and depth come from turning the width-by-depth
                        // rectangle about Y. Each step boxes the previous box, which can make the
                        // result larger than the tightest box around the rotated element.
                        num16 = Math.Abs(num21) + Math.Abs(num20);
                        num18 = Math.Abs(num19) + Math.Abs(num22);
                        // The full extents are halved so they can be added to and subtracted from
                        // the element center.
                        num16 /= 2.0;
                        num17 /= 2.0;
                        num18 /= 2.0;
                        if (num > layoutElement.PosX - num16)
                        {
                            num = layoutElement.PosX - num16;
                        }
                        if (num2 < layoutElement.PosX + num16)
                        {
                            num2 = layoutElement.PosX + num16;
                        }
                        if (num3 > layoutElement.PosY - num17)
                        {
                            num3 = layoutElement.PosY - num17;
                        }
                        if (num4 < layoutElement.PosY + num17)
                        {
                            num4 = layoutElement.PosY + num17;
                        }
                        if (num5 > layoutElement.PosZ - num18)
                        {
                            num5 = layoutElement.PosZ - num18;
                        }
                        if (num6 < layoutElement.PosZ + num18)
                        {
                            num6 = layoutElement.PosZ + num18;
                        }
                    }
                    i++;
                }
                result = new Cube3D(num, num4, num6, num2 - num, num4 - num3, num6 - num5);
            }
            return result;
        }
        /// <summary>
        /// Maps elements to indices through their Ids and throws if any element is not in the
        /// layout.
        /// </summary>
        public int[] LayoutElementsToIndices(params LayoutElement[] elements)
        {
            int[] array = new int[elements.Length];
            for (int i = 0; i < array.Length; i++)
            {
                int num;
                if (this.DeviceToIndex.TryGetValue(elements[i].Id, out num))
                {
                    array[i] = num;
                }
                else
                {
                    throw new ArgumentException("The element is not part of the layout.");
                }
            }
            // The result is sorted, so its order generally does not match the order of the
            // elements passed in.
            Array.Sort<int>(array);
            return array;
        }
        public bool HasElementByGuid(Guid guid)
        {
            int num;
            return this.indexByDevice.TryGetValue(guid, out num);
        }
        /// <summary>
        /// Returns null when the Id is unknown or when the mapped index is outside the element
        /// list.
        /// </summary>
        public LayoutElement GetElementByGuid(Guid guid)
        {
            int index;
            LayoutElement result = null;
            if (this.indexByDevice.TryGetValue(guid, out index) && index >= 0 && index < this.Elements.Count)
            {
                result = this.Elements[index];
            }
            return result;
        }
        /// <summary>
        /// Returns -1 when the Id is unknown or the mapped index is out of range, never an invalid
        /// index.
        /// </summary>
        public int GetElementIndexByGuid(Guid guid)
        {
            int result;
            if (this.indexByDevice.TryGetValue(guid, out result) && result >= 0 && result < this.Elements.Count)
            {
                return result;
            }
            return -1;
        }
        /// <summary>
        /// Linear search by ID; returns the first match or null.
        /// </summary>
        public LayoutGroup GetGroupByGuid(Guid guid)
        {
            foreach (LayoutGroup current in this.groupList)
            {
                if (current.ID.Equals(guid))
                {
                    return current;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear search by exact, case-sensitive name; returns the first match or null.
        /// </summary>
        public LayoutGroup GetGroupByName(string name)
        {
            foreach (LayoutGroup current in this.groupList)
            {
                if (current.Name == name)
                {
                    return current;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null for a null class, for a class that has no registered GUID, or when no group
        /// in the list has that GUID and is marked as a wildcard group.
        /// </summary>
        public LayoutGroup GetWildcardGroup(IDeviceFunctionClass deviceFunctionClass)
        {
            LayoutGroup result;
            if (deviceFunctionClass == null)
            {
                result = null;
            }
            else
            {
                Guid key;
                if (!this.wildcardGroupIds.TryGetValue(deviceFunctionClass, out key))
                {
                    result = null;
                }
                else
                {
                    foreach (LayoutGroup current in this.groupList)
                    {
                        // Both the ID and the wildcard flag must match, so a normal group that
                        // happens to share the GUID is not returned.
                        if (current.ID.Equals(key) && current.IsWildcardGroup)
                        {
                            return current;
                        }
                    }
                    result = null;
                }
            }
            return result;
        }
        /// <summary>
        /// Rectangle aligned to the given angle that encloses the unrotated element footprints. A
        /// NaN angle falls back to the axis-aligned rotation-free box.
        /// </summary>
        public Rect2D GetRectangleArea2DRotationFree(IList<int> items, double angleInRadian)
        {
            Rect2D result;
            if (items.Count == 0)
            {
                result = Rect2D.Empty;
            }
            else
            {
                double num = angleInRadian;
                if (double.IsNaN(num))
                {
                    result = this.GetFullBoundingBox2DRotationFree(items);
                }
                else
                {
                    // Each center is rotated by −angle into a frame whose axes follow the angle;
                    // there, width and height can be taken as plain minimum and maximum spans.
                    double negativeAngle = num * -1.0;
                    double num2 = Math.Cos(negativeAngle);
                    double num3 = Math.Sin(negativeAngle);
                    double num4 = double.PositiveInfinity;
                    double num5 = double.NegativeInfinity;
                    double num6 = double.PositiveInfinity;
                    double num7 = double.NegativeInfinity;
                    int i = 0;
                    int count = items.Count;
                    while (i < count)
                    {
                        LayoutElement layoutElement = this.elementList[items[i]];
                        double posX = layoutElement.PosX;
                        double posY = layoutElement.PosY;
                        // Only the center is rotated; each element's own Width and Height are used
                        // unrotated in this frame.
                        double num8 = posX * num2 - posY * num3;
                        double num9 = posX * num3 + posY * num2;
                        double num10 = layoutElement.Width / 2.0;
                        double num11 = layoutElement.Height / 2.0;
                        if (num4 > num8 - num10)
                        {
                            num4 = num8 - num10;
                        }
                        if (num5 < num8 + num10)
                        {
                            num5 = num8 + num10;
                        }
                        if (num6 > num9 - num11)
                        {
                            num6 = num9 - num11;
                        }
                        if (num7 < num9 + num11)
                        {
                            num7 = num9 + num11;
                        }
                        i++;
                    }
                    // Top-left corner (minimum X, maximum Y) and bottom-right corner (maximum X,
                    // minimum Y) of the box in the rotated frame.
                    double num12 = num4;
                    double num13 = num7;
                    double num14 = num5;
                    double num15 = num6;
                    double width = num5 - num4;
                    double height = num7 - num6;
                    double num16 = Math.Cos(num);
                    double num17 = Math.Sin(num);
                    // Both corners are rotated back by +angle, and their midpoint gives the box
                    // center in layout coordinates.
                    double num18 = num12 * num16 - num13 * num17;
                    double num19 = num12 * num17 + num13 * num16;
                    double num20 = num14 * num16 - num15 * num17;
                    double num21 = num14 * num17 + num15 * num16;
                    double num22 = (num20 + num18) / 2.0;
                    double num23 = (num21 + num19) / 2.0;
                    // The returned left and top are the center minus half the width and plus half
                    // the height, with the width and height measured in the rotated frame. With
                    // angle 0 this equals GetFullBoundingBox2DRotationFree.
                    num4 = num22 - width / 2.0;
                    num7 = num23 + height / 2.0;
                    result = new Rect2D(num4, num7, width, height);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns this class's wildcard GUID, creating and storing a new one on the first request,
        /// so repeated calls for the same class return the same value.
        /// </summary>
        internal Guid GetWildcardGuid(IDeviceFunctionClass deviceFunctionClass)
        {
            Guid result;
            if (this.wildcardGroupIds.TryGetValue(deviceFunctionClass, out result))
            {
                return result;
            }
            Guid guid = Guid.NewGuid();
            this.wildcardGroupIds.Add(deviceFunctionClass, guid);
            return guid;
        }
        /// <summary>
        /// Rebuilds the Id map from scratch to match the element list's current order.
        /// </summary>
        private void GenerateIndexByDeviceLookup()
        {
            this.indexByDevice.Clear();
            for (int i = 0; i < this.elementList.Count; i++)
            {
                // Assigns through the indexer instead of calling Add, so a repeated Id overwrites
                // the earlier entry instead of throwing.
                this.indexByDevice[this.elementList[i].Id] = i;
            }
        }
        /// <summary>
        /// Adds offset to every mapped index at or above startIndex; InsertItems uses it to make
        /// room for a block of inserted elements.
        /// </summary>
        private void ShiftIndices(int startIndex, int offset)
        {
            // The keys are copied first, so the loop does not change the dictionary while it is
            // enumerating the dictionary's own key collection.
            List<Guid> list = Enumerable.ToList<Guid>(this.indexByDevice.Keys);
            foreach (Guid current in list)
            {
                if (this.indexByDevice[current] >= startIndex)
                {
                    this.indexByDevice[current] += offset;
                }
            }
        }
        /// <summary>
        /// Adds offset to every entry from array position startIndex to the end. On InsertItems'
        /// old-to-new map, this moves all old elements at or after the insert point.
        /// </summary>
        private void ShiftIndices(int startIndex, int offset, int[] indices)
        {
            for (int i = startIndex; i < indices.Length; i++)
            {
                indices[i] += offset;
            }
        }
        /// <summary>
        /// Only LayoutItem elements have functions; each one contributes the functions of all its
        /// bus interfaces in interface order. Any other element gets an empty list and therefore an
        /// empty position array.
        /// </summary>
        private static List<IDeviceFunction> GetDeviceFunctions(LayoutElement element)
        {
            List<IDeviceFunction> list = new List<IDeviceFunction>();
            LayoutItem layoutItem = element as LayoutItem;
            if (layoutItem != null)
            {
                ISystemDevice device = layoutItem.Device;
                for (int i = 0; i < device.BusInterfaces.Count; i++)
                {
                    IBusInterface busInterface = device.BusInterfaces[i];
                    list.AddRange(busInterface.Functions);
                }
            }
            return list;
        }
        /// <summary>
        /// Recomputes the world positions of every function of the given elements from each
        /// element's current position, rotation, scale and the function's 2D mapping offset. It
        /// uses the same pan, roll, tilt order and the same cosine and sine cache as
        /// RotateAbsolute.
        /// </summary>
        private void ShiftFunctionClassIndices(int[] indices)
        {
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 1.0;
            double num5 = 0.0;
            double num6 = 1.0;
            double num7 = 0.0;
            double num8 = 1.0;
            double num9 = 0.0;
            int dimensions = this.Dimensions;
            if (dimensions != 2)
            {
                if (dimensions == 3)
                {
                    for (int i = 0; i < indices.Length; i++)
                    {
                        LayoutElement layoutElement = this.elementList[indices[i]];
                        List<IDeviceFunction> list = this.functionList[indices[i]];
                        Vector3D[] array = this.positionList[indices[i]];
                        if (Math.Abs(num - layoutElement.RotZ) > 0.001)
                        {
                            num = layoutElement.RotZ;
                            num4 = Math.Round(Math.Cos(num), 10);
                            num5 = Math.Round(Math.Sin(num), 10);
                        }
                        if (Math.Abs(num3 - layoutElement.RotX) > 0.001)
                        {
                            num3 = layoutElement.RotX;
                            num8 = Math.Round(Math.Cos(num3), 10);
                            num9 = Math.Round(Math.Sin(num3), 10);
                        }
                        if (Math.Abs(num2 - layoutElement.RotY) > 0.001)
                        {
                            num2 = layoutElement.RotY;
                            num6 = Math.Round(Math.Cos(num2), 10);
                            num7 = Math.Round(Math.Sin(num2), 10);
                        }
                        for (int j = 0; j < array.Length; j++)
                        {
                            IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                            // Elements with a single function, and functions without a 2D mapping,
                            // are placed at the element position itself.
                            if (mapping2D != null && array.Length > 1)
                            {
                                double offsetX = mapping2D.OffsetX * layoutElement.ScaleX;
                                double offsetY = mapping2D.OffsetY * layoutElement.ScaleY;
                                double offsetZ = 0.0;
                                double rotatedX = num4 * offsetX - num5 * offsetY;
                                double rotatedY = num5 * offsetX + num4 * offsetY;
                                double rotatedZ = num9 * rotatedY + num8 * offsetZ;
                                rotatedY = num8 * rotatedY - num9 * offsetZ;
                                double finalX = num6 * rotatedX + num7 * rotatedZ;
                                rotatedZ = num6 * rotatedZ - num7 * rotatedX;
                                array[j] = new Vector3D(layoutElement.PosX + finalX, layoutElement.PosY + rotatedY, layoutElement.PosZ + rotatedZ);
                            }
                            else
                            {
                                array[j] = new Vector3D(layoutElement.PosX, layoutElement.PosY, layoutElement.PosZ);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    LayoutElement layoutElement = this.elementList[indices[i]];
                    List<IDeviceFunction> list = this.functionList[indices[i]];
                    Vector3D[] array = this.positionList[indices[i]];
                    if (Math.Abs(num - layoutElement.RotZ) > 0.001)
                    {
                        num = layoutElement.RotZ;
                        num4 = Math.Round(Math.Cos(num), 10);
                        num5 = Math.Round(Math.Sin(num), 10);
                    }
                    for (int j = 0; j < array.Length; j++)
                    {
                        IDeviceFunction2DMapping mapping2D = list[j].Descriptor.Mapping2D;
                        double posX = layoutElement.PosX;
                        double posY = layoutElement.PosY;
                        if (mapping2D != null && array.Length > 1)
                        {
                            double x;
                            double x2 = (x = mapping2D.OffsetX * layoutElement.ScaleX) * num5;
                            double x3 = x * num4;
                            double x4 = (x = mapping2D.OffsetY * layoutElement.ScaleY) * num5;
                            double x5 = x * num4;
                            posX += x3 - x4;
                            posY += x2 + x5;
                        }
                        array[j] = new Vector3D(posX, posY, 0.0);
                    }
                }
            }
        }
        /// <summary>
        /// Asks every non-empty group to recompute its effect frame after elements changed; empty
        /// groups are skipped.
        /// </summary>
        private void UpdateBoundingBoxesOfAffectedGroups()
        {
            for (int i = 0; i < this.groupList.Count; i++)
            {
                LayoutGroup layoutGroup = this.groupList[i];
                if (layoutGroup.Items.Count > 0)
                {
                    layoutGroup.UpdateEffectFrame();
                }
            }
        }
        /// <summary>
        /// Returns the RotZ shared by all given items, or NaN when the list is empty or any two
        /// items differ.
        /// </summary>
        private double GetCommenRotationZOfItems(IList<int> items)
        {
            double rotZ = double.NaN;
            if (items.Count > 0)
            {
                rotZ = this.elementList[items[0]].RotZ;
            }
            int i = 1;
            int count = items.Count;
            while (i < count)
            {
                // The tolerance is double.Epsilon, so rotations count as equal only when they are
                // practically identical; 0.5 and 0.5000001 already count as different.
                if (Math.Abs(rotZ - this.elementList[items[i]].RotZ) > double.Epsilon)
                {
                    return double.NaN;
                }
                i++;
            }
            return rotZ;
        }
        #endregion
    }
}
