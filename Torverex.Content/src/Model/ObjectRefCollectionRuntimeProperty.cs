/*
 * Runtime property holding a list of references to other runtime content objects, and keeping
 * their internal-reference records in step with that list. Under the owner's
 * InternalReferencesLock, the setter removes one internal reference for each old entry, copies the
 * new list into a private array and adds one reference for each new entry. The constructor
 * registers on the initial array in the same way. ClearReferencesTo nulls matching slots without
 * changing any reference records.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model
{
  internal sealed class ObjectRefCollectionRuntimeProperty : RuntimeProperty<IList<RuntimeContentObject>>
  {
    public override IList<RuntimeContentObject> Value
    {
      get
      {
        var list = base.Value;
        if (list != null)
        {
          // With the flag on, each read adds one reference per non-null item. For example, reading
          // a list of three objects adds one reference to each of the three.
          for (int i = 0; i < list.Count; i++)
          {
            var itemObject = list[i];
            if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
              itemObject?.AddReference();
          }
        }

        return list;
      }

      set
      {
        lock (OwnerObject.Owner.InternalReferencesLock)
        {
          // Assigning the same list instance again does nothing, so its entries are not released
          // and then added back.
          if (!ReferenceEquals(base.Value, value))
          {
            var list = base.Value;
            if (list != null)
            {
              for (int i = 0; i < list.Count; i++)
              {
                if (list[i] != null)
                  list[i].RemoveOneInternalReferenceTo(this);
              }
            }
            if (value != null)
            {
              // Copying into a new array means later changes to the caller's list cannot bypass
              // the reference bookkeeping.
              var internalArray = new RuntimeContentObject[value.Count];
              for (int i = 0; i < value.Count; i++)
              {
                internalArray[i] = value[i];
                if (internalArray[i] != null)
                  internalArray[i].AddInternalReference(this);
              }
              base.Value = internalArray;
            }
            else
              base.Value = null;
          }
        }
      }
    }

    public ObjectRefCollectionRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>> description, RuntimeContentObject[] initialValue)
      : base(owner, description, initialValue)
    {
      if (initialValue != null)
      {
        for (int i = 0; i < initialValue.Length; i++)
        {
          if (initialValue[i] != null)
            initialValue[i].AddInternalReference(this);
        }
      }
    }

    public override string GetTextValue()
    {
      return null;
    }

    public override bool TryParse(string textValue)
    {
      return false;
    }

    internal override void ClearReferencesTo(RuntimeContentObject o)
    {
      IList<RuntimeContentObject> newList = null;
      var list = base.Value;
      if (list != null)
      {
        var none = false;
        // Builds a copy in which matching entries are set to null, keeping every position and the
        // count. The variable none becomes true on any match, and only then does the copy replace
        // the stored value.
        var internalArray = new RuntimeContentObject[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
          if (!ReferenceEquals(list[i], o))
            internalArray[i] = list[i];
          else
          {
            internalArray[i] = null;
            none = true;
          }
        }
        if (none)
          newList = internalArray;
      }
      if (newList != null)
        base.Value = newList;
    }
  }
}
