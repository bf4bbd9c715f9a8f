/*
 * Keeps an ordered, duplicate-free list of layout element indices that belong to one device
 * function class, together with an effect frame of position, size and rotation. The frame can be
 * edited freely or recomputed from the members' bounding box. Add, Replace, Remove and SortItems
 * edit the list and its shadow hash set together, then raise GroupItemsListChanged and call
 * UpdateEffectFrame, which recalculates only while auto-size is on and the group is non-empty.
 * Add, Replace and Remove also mark the owning layout's model dirty. Equality rests on members,
 * flags, function class and ID, while hashing uses the ID alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Torverex.Base.Data.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Dali.Annotations;


namespace Torverex.Devices.Arrangement
{
    public sealed class LayoutGroup : INotifyPropertyChanged, IEquatable<LayoutGroup>
    {
    /// <summary>
    /// Member indices in insertion order; _set mirrors it for constant-time duplicate checks, and
    /// every mutator must update both or membership tests drift from Items.
    /// </summary>
    private readonly List<int> _list;
    private readonly HashSet<int> _set = new HashSet<int>();
    private string _name;
    private bool _isEffectFrameAutoSize;
    private double _effectFramePosX;
    public double _effectFramePosY;
    public double _effectFramePosZ;
    public double _effectFrameSizeX;
    public double _effectFrameSizeY;
    public double _effectFrameSizeZ;
    public double _effectFrameRotX;
    public double _effectFrameRotY;
    public double _effectFrameRotZ;

    private readonly Layout _parent;
    private readonly Guid _groupID;
    private readonly IDeviceFunctionClass _functionClass;
    /// <summary>
    /// Read-only view over _list, created once, so Items shows later edits without copying.
    /// </summary>
    private readonly ReadOnlyCollection<int> _readOnlyList;
    private readonly bool _isWildcardGroup;
    private bool _isVisible;
    private bool _isLocked;

    /// <summary>
    /// The group starts with no members and takes the frame values exactly as given.
    /// </summary>
    public LayoutGroup(Layout parent, string name, Guid id, IDeviceFunctionClass functionClass, bool isWildcardGroup, bool isVisible, bool isLocked, bool effectFrameIsAutoSize, double effectFramePosX, double effectFramePosY, double effectFramePosZ, double effectFrameSizeX, double effectFrameSizeY, double effectFrameSizeZ, double effectFrameRotX, double effectFrameRotY, double effectFrameRotZ)
    {
        _parent = parent;
        _name = name;
        _groupID = id;
        _functionClass = functionClass;
        _isWildcardGroup = isWildcardGroup;
        IsVisible = isVisible;
        IsLocked = isLocked;
        _isEffectFrameAutoSize = effectFrameIsAutoSize;
        _effectFramePosX = effectFramePosX;
        _effectFramePosY = effectFramePosY;
        _effectFramePosZ = effectFramePosZ;
        _effectFrameSizeX = effectFrameSizeX;
        _effectFrameSizeY = effectFrameSizeY;
        _effectFrameSizeZ = effectFrameSizeZ;
        _effectFrameRotX = effectFrameRotX;
        _effectFrameRotY = effectFrameRotY;
        _effectFrameRotZ = effectFrameRotZ;
        _list = new List<int>();
        _readOnlyList = _list.AsReadOnly();
        if (IsEffectFrameZero() && _list.Count > 0)
            RecalcEffectFrameByGroupItems(false);
    }

    public Layout Layout => _parent;

    public string Name
        {
            get { return _name; }
            set 
            {
                String oldValue = _name;
                // The stored name is whatever the layout's name component returns for the old and
                // requested names, so Name can differ from the string just assigned.
                SetName(Layout.GroupNameComponent.ChangeName(oldValue, value));
            }
        }

    public Guid ID => _groupID;

    public IDeviceFunctionClass FunctionClass => _functionClass;

    public ReadOnlyCollection<int> Items => _readOnlyList;

    public bool IsWildcardGroup => _isWildcardGroup;

    /// <summary>
    /// IsVisible and IsLocked are plain stored flags that raise no PropertyChanged; Equals compares
    /// both.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => _isVisible = value;
    }

    public bool IsLocked
    {
        get => _isLocked;
        set => _isLocked = value;
    }

    public bool IsEffectFrameAutoSize
    {
        // An empty group never reports auto-size, even if the stored flag is true, so
        // UpdateEffectFrame does nothing for it.
        get => _list.Count != 0 && _isEffectFrameAutoSize;
        set
        {
            // Turning auto-size on for an empty group is coerced to off, and if the flag is
            // already off the setter returns without notifying.
            if (_list.Count == 0 && value)
                value = false;
            if (_isEffectFrameAutoSize == value)
                return;
            _isEffectFrameAutoSize = value;
            OnPropertyChanged("IsEffectFrameAutoSize");
            // Switching on refits the frame to the members at once, with notifications; switching
            // off keeps the last frame values.
            UpdateEffectFrame();
        }
    }

    /// <summary>
    /// Manual frame edits do not clear auto-size, so while it is on the next member change
    /// overwrites them through UpdateEffectFrame; assigning an equal value raises nothing.
    /// </summary>
    public double EffectFramePosX
    {
        get { return _effectFramePosX; }
        set
        {
            if (_effectFramePosX == value)
                return;
            _effectFramePosX = value;
            OnPropertyChanged("EffectFramePosX");
        }
    }

    public double EffectFramePosY
    {
        get { return _effectFramePosY; }
        set
        {
            if (_effectFramePosY == value) 
                return;
            _effectFramePosY = value;
            OnPropertyChanged("EffectFramePosY");
        }
    }

    public double EffectFramePosZ
    {
        get { return _effectFramePosZ; }
        set
        {
            if (_effectFramePosZ == value) 
                return;
            _effectFramePosZ = value;
            OnPropertyChanged("EffectFramePosZ");
        }
    }

    public double EffectFrameSizeX
    {
        get { return _effectFrameSizeX; }
        set
        {
            if (_effectFrameSizeX == value) 
                return;
            _effectFrameSizeX = value;
            OnPropertyChanged("EffectFrameSizeX");
        }
    }

    public double EffectFrameSizeY
    {
        get { return _effectFrameSizeY; }
        set
        {
            if (_effectFrameSizeY == value) 
                return;
            _effectFrameSizeY = value;
            OnPropertyChanged("EffectFrameSizeY");
        }
    }

    public double EffectFrameSizeZ
    {
        get { return _effectFrameSizeZ; }
        set
        {
            if (_effectFrameSizeZ == value) 
                return;
            _effectFrameSizeZ = value;
            OnPropertyChanged("EffectFrameSizeZ");
        }
    }

    public double EffectFrameRotX
    {
        get { return _effectFrameRotX; }
        set
        {
            if (_effectFrameRotX == value) 
                return;
            _effectFrameRotX = value;
            OnPropertyChanged("EffectFrameRotX");
        }
    }

    public double EffectFrameRotY
    {
        get { return _effectFrameRotY; }
        set
        {
            if (_effectFrameRotY == value) 
                return;
            _effectFrameRotY = value;
            OnPropertyChanged("EffectFrameRotY");
        }
    }

    public double EffectFrameRotZ
    {
        get { return _effectFrameRotZ; }
        set
        {
            if (_effectFrameRotZ == value) 
                return;
            _effectFrameRotZ = value;
            OnPropertyChanged("EffectFrameRotZ");
        }
    }

    public void UpdateEffectFrame()
    {
        if (IsEffectFrameAutoSize)
        {
          RecalcEffectFrameByGroupItems(true);
        }
    }

    /// <summary>
    /// Fits the frame to the members' full bounding box and zeroes the rotation. With
    /// callOnPropertyChanged false the fields are written silently; with no Layout, or Dimensions
    /// other than 2 or 3, nothing changes.
    /// </summary>
    public void RecalcEffectFrameByGroupItems(bool callOnPropertyChanged)
    {
        if (Layout != null)
        {
            bool posChanged = false;
            bool sizeChanged = false;
            bool rotChanged = false;

            switch (Layout.Dimensions)
            {
                case 2:
                {
                    Rect2D boundingRect = Layout.GetFullBoundingBox2D(_list);
                    // Example: Right 10 and Width 4 give PosX 8, the horizontal midpoint; Top 6
                    // and Height 2 give PosY 5.
                    double newPosX = boundingRect.Right - boundingRect.Width / 2.0;
                    double newPosY = boundingRect.Top - boundingRect.Height / 2.0;
                    // Change flags are computed before the fields are overwritten; the 2D case
                    // leaves PosZ, SizeZ and the X and Y rotations untouched.
                    if (callOnPropertyChanged)
                    {
                        posChanged = _effectFramePosX != newPosX || _effectFramePosY != newPosY;
                        sizeChanged = _effectFrameSizeX != boundingRect.Width || _effectFrameSizeY != boundingRect.Height;
                        rotChanged = _effectFrameRotZ != 0.0;
                    }
                    _effectFramePosX = newPosX;
                    _effectFramePosY = newPosY;
                    _effectFrameSizeX = boundingRect.Width;
                    _effectFrameSizeY = boundingRect.Height;
                    _effectFrameRotZ = 0.0;
                }
                    break;
                case 3:
                {
                    Cube3D cube = Layout.GetFullBoundingBox3D(_list);
                    if (callOnPropertyChanged)
                    {
                        posChanged = _effectFramePosX != cube.CenterX || _effectFramePosY != cube.CenterY || _effectFramePosZ != cube.CenterZ;
                        sizeChanged = _effectFrameSizeX != cube.SizeX || _effectFrameSizeY != cube.SizeY || _effectFrameSizeZ != cube.SizeZ;
                        rotChanged = _effectFrameRotX != 0.0 || _effectFrameRotY != 0.0 || _effectFrameRotZ != 0.0;
                    }
                    _effectFramePosX = cube.CenterX;
                    _effectFramePosY = cube.CenterY;
                    _effectFramePosZ = cube.CenterZ;
                    _effectFrameSizeX = cube.SizeX;
                    _effectFrameSizeY = cube.SizeY;
                    _effectFrameSizeZ = cube.SizeZ;
                    _effectFrameRotX = 0.0;
                    _effectFrameRotY = 0.0;
                    _effectFrameRotZ = 0.0;
                    break;
                }
            }
            // Notifications fire only after all fields are written, so handlers read a consistent
            // frame; Z-axis names are added only for 3D layouts, and RotZ fires whenever any
            // rotation changed.
            if (posChanged)
            {
                OnPropertyChanged("EffectFramePosX");
                OnPropertyChanged("EffectFramePosY");
                if (Layout.Dimensions == 3)
                    OnPropertyChanged("EffectFramePosZ");
            }
            if (sizeChanged)
            {
                OnPropertyChanged("EffectFrameSizeX");
                OnPropertyChanged("EffectFrameSizeY");
                if (Layout.Dimensions == 3)
                    OnPropertyChanged("EffectFrameSizeZ");
            }
            if (rotChanged)
            {
                OnPropertyChanged("EffectFrameRotZ");
                if (Layout.Dimensions == 3)
                {
                    OnPropertyChanged("EffectFrameRotX");
                    OnPropertyChanged("EffectFrameRotY");
                }
            }
        }
    }

    /// <summary>
    /// All nine components within 0.001 of zero count as an unset frame; a SizeX of 0.0005, for
    /// instance, still counts as zero.
    /// </summary>
    public bool IsEffectFrameZero()
    {
        if (System.Math.Abs(EffectFrameSizeX) < 0.001 && System.Math.Abs(EffectFrameSizeY) < 0.001 && System.Math.Abs(EffectFrameSizeZ) < 0.001 &&
            System.Math.Abs(EffectFramePosX) < 0.001 && System.Math.Abs(EffectFramePosY) < 0.001 && System.Math.Abs(EffectFramePosZ) < 0.001 &&
            System.Math.Abs(EffectFrameRotX) < 0.001 && System.Math.Abs(EffectFrameRotY) < 0.001 && System.Math.Abs(EffectFrameRotZ) < 0.001)
            return true;

        return false;
    }

    /// <summary>
    /// Each item is an index into Layout.Elements and is accepted only if it is a LayoutItem, not
    /// yet a member, and its device type lists this group's function class. A repeat within one
    /// call is skipped because _set already holds it: Add(3, 3) adds 3 once.
    /// </summary>
    public void Add(params int[] items)
        {
            if(items == null) 
                throw new ArgumentNullException("items");

            List<int> addedItems = new List<int>();

            for (int i = 0; i < items.Length; i++)
            {
                LayoutItem device = this.Layout.Elements[items[i]] as LayoutItem;
                if(device != null && !_set.Contains(items[i]) && 
                    device.Device.Type.ConnectedFunctionClasses.Contains(FunctionClass))
                {
                    _list.Add(items[i]);
                    _set.Add(items[i]);

                    addedItems.Add(items[i]);
                }
            }
            // Dirty flag, event and frame update happen only when something was accepted, and the
            // event carries just the accepted indices.
            if (addedItems.Count > 0)
            {
                Layout.Model.IsDirty = true;
                GroupItemsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems));
                UpdateEffectFrame();
            }
        }

        /// <summary>
        /// Filters like Add but starts from empty, so rejected indices leave the group. The dirty
        /// flag and the Reset event are raised even when the result equals the previous contents.
        /// </summary>
        public void Replace(IList<int> items)
        {
            if (items == null) 
                throw new ArgumentNullException("items");

            _list.Clear();
            _set.Clear();

            for (int i = 0; i < items.Count; i++)
            {
                LayoutItem device = this.Layout.Elements[items[i]] as LayoutItem;
                if (device != null && !_set.Contains(items[i]) && 
                    device.Device.Type.ConnectedFunctionClasses.Contains(FunctionClass))
                {
                    _list.Add(items[i]);
                    _set.Add(items[i]);
                }
            }

            Layout.Model.IsDirty = true;
            GroupItemsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            UpdateEffectFrame();
        }

        /// <summary>
        /// Removes by value with a linear search and no element checks; indices not in the group,
        /// or repeated in the call, are ignored.
        /// </summary>
        public void Remove(params int[] items)
        {
            if (items == null) 
                throw new ArgumentNullException("items");

            List<int> removedItems = new List<int>();

            for (int i = 0; i < items.Length; i++)
            {
                int index = _list.IndexOf(items[i]);
                if (index > -1)
                {
                    _list.RemoveAt(index);
                    _set.Remove(items[i]);

                    removedItems.Add(items[i]);
                }
            }
            if (removedItems.Count > 0)
            {
                Layout.Model.IsDirty = true;
                GroupItemsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
                UpdateEffectFrame();
            }
        }

        /// <summary>
        /// Compares count, IsLocked, IsVisible, function class by reference, members in order, then
        /// ID; Name and the effect frame are not compared. A non-LayoutGroup argument leaves count2
        /// null, so HasValue fails and the result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            LayoutGroup layoutGroup = obj as LayoutGroup;
            int? count2 = layoutGroup?.Items.Count;
            int count1 = Items.Count;
            if (!(count2.GetValueOrDefault() == count1 & count2.HasValue))
                return false;
            if (layoutGroup.IsLocked != IsLocked || layoutGroup.IsVisible != IsVisible || layoutGroup.FunctionClass != FunctionClass)
                return false;
            for (int i = 0; i < Items.Count; ++i)
            {
                count1 = Items[i];
                if (!count1.Equals(layoutGroup.Items[i]))
                    return false;
            }
            if (ID.Equals(layoutGroup.ID))
            {
                count1 = GetHashCode();
                return count1.Equals(layoutGroup.GetHashCode());
            }
            return false;
        }

	    /// <summary>
	    /// Same checks as Equals(object); a null argument leaves count2 null and returns false.
	    /// </summary>
	    public bool Equals(LayoutGroup group)
	    {
			int? count2 = group?.Items.Count;
			int count1 = Items.Count;
			if (!(count2.GetValueOrDefault() == count1 & count2.HasValue))
				return false;
			if (group.IsLocked != IsLocked || group.IsVisible != IsVisible || group.FunctionClass != FunctionClass)
				return false;
			for (int i = 0; i < Items.Count; ++i)
			{
				count1 = Items[i];
				if (!count1.Equals(group.Items[i]))
					return false;
			}
			if (ID.Equals(group.ID))
			{
				count1 = GetHashCode();
				return count1.Equals(group.GetHashCode());
			}
			return false;
		}

	    /// <summary>
	    /// Depends only on ID, so groups that Equals accepts always hash alike, and the hash stays
	    /// fixed as members change.
	    /// </summary>
	    public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// <summary>
        /// Stores the name as given; Name routes changes through the layout's name component first.
        /// Dirty flag and NameChanged are set only on a real change.
        /// </summary>
        /// <summary>
        /// Renumbers the members through an old-to-new index map of the layout's elements; members
        /// mapped to -1 (removed elements) or outside the map are dropped.
        /// </summary>
        internal void ShiftIndices(int[] indexMap)
        {
            // Example: the map {0, -1, 1} turns members [0, 1, 2] into [0, 1].
            List<int> shifted = new List<int>(_list.Count);
            foreach (int item in _list)
            {
                int newIndex = item < indexMap.Length ? indexMap[item] : -1;
                if (newIndex >= 0)
                {
                    shifted.Add(newIndex);
                }
            }

            // The rebuild drops duplicates: if two old indices map to one new index, the first
            // keeps its place. No event is raised, and the frame and dirty flag are left as they
            // are.
            _list.Clear();
            _set.Clear();
            foreach (int item in shifted)
            {
                if (_set.Add(item))
                {
                    _list.Add(item);
                }
            }
        }

        internal void SetName(String pNewValue)
        {
            string oldValue = _name;
            // The field is assigned before the comparison, so NameChanged handlers that read Name
            // already see the new value.
            _name = pNewValue;

            if (pNewValue != oldValue)
            {
                Layout.Model.IsDirty = true;
                NameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldValue, pNewValue));
            }
        }

        /// <summary>
        /// order maps each old index to its new one, and a negative entry drops the member; walking
        /// backwards keeps RemoveAt from shifting positions not yet visited. Example: order {2, -1,
        /// 0} turns members [0, 1] into [2].
        /// </summary>
        internal void SortItems(int[] order)
        {
            bool changed = false;
            for (int i = _list.Count - 1; i >= 0; --i)
            {
                int d = _list[i];
                if (order[d] < 0)
                {
                    _list.RemoveAt(i);
                    _set.Remove(d);
                    changed = true;
                }
                else if (_list[i] != order[d])
                {
                    _set.Remove(_list[i]);
                    _list[i] = order[d];
                    _set.Add(order[d]);
                    changed = true;
                }
            }
            if (changed)
            {
                // Step-by-step set edits can remove an index another member just took: swapping 0
                // and 1 leaves the set {1} for the list [1, 0]. Rebuilding from the final list
                // restores the mirror.
                _set.Clear();
                _set.UnionWith(_list);
                GroupItemsListChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                UpdateEffectFrame();
            }
        }

    public event PropertyChangedEventHandler PropertyChanged;

    public event EventHandler<ValueChangedEventArgs<string>> NameChanged;

    /// <summary>
    /// Raised by Add and Remove with the changed indices, and by Replace and SortItems as Reset;
    /// ShiftIndices does not raise it.
    /// </summary>
    public event EventHandler<NotifyCollectionChangedEventArgs> GroupItemsListChanged;

    /// <summary>
    /// CallerMemberName fills the name only when it is omitted, and every caller here passes the
    /// property name explicitly.
    /// </summary>
    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
