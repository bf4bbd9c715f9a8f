/*
 * Runtime property holding a single reference to another runtime content object, and registering
 * itself as an internal reference on whichever object it holds. The constructor registers on the
 * initial value, and the setter swaps the registration under the owner's InternalReferencesLock.
 * The text form of the value is the held object's Identifier property.
 */
using System;

namespace Torverex.Content.Model
{
  #region ObjectRefRuntimeProperty
  /// <summary>
  /// Runtime-Side container ObjectRefProperty entity that holds a reference to another IContentObject value.
  /// </summary>
  internal sealed class ObjectRefRuntimeProperty : RuntimeProperty<RuntimeContentObject>
  {
    public ObjectRefRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description, RuntimeContentObject initialValue)
      : base(owner, description, initialValue)
    {
      if (initialValue != null)
        initialValue.AddInternalReference(this);
    }
    public override RuntimeContentObject Value
    {
      get
      {
        var rcv = base.Value;
        // With ManageReferenceCounterOnValueAccess set, every read adds a counted reference to the
        // object returned.
        if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
          rcv?.AddReference();
        return rcv;
      }
      set
      {
        lock (OwnerObject.Owner.InternalReferencesLock)
        {
          var oldValue = base.Value;
          var newValue = value;
          if (!ReferenceEquals(value, oldValue))
          {
            // The old object loses its registration before the new one gains it. Assigning the
            // object already held does nothing.
            oldValue?.RemoveOneInternalReferenceTo(this);
            base.Value = newValue;
            newValue?.AddInternalReference(this);
          }
        }
      }
    }
    public override String GetTextValue()
    {
      var rcv = base.Value;
      return rcv == null ? null : rcv.GetPropertyValue<String, string>(BaseContentClass.PropertyIdentifier);
    }

    public override bool TryParse(string textValue)
    {
      if (string.IsNullOrEmpty(textValue))
      {
        Value = null;
        return true;
      }
      var value = OwnerObject.Owner.GetObjectByIdentifier(textValue);
      if (value != null)
      {
        Value = value;
        // The setter has already recorded its internal reference by the time Release is called on
        // the object the lookup returned.
        value.Release();
        return true;
      }
      return false;
    }
    internal override void ClearReferencesTo(RuntimeContentObject o)
    {
      // Only the stored value is cleared here; unlike the Value setter, no internal reference is
      // removed.
      if (ReferenceEquals(base.Value, o))
        base.Value = null;
    }
  }
  #endregion
}
