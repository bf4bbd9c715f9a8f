/*
 * Design-time property referencing another design-time content object, persisted as that object's
 * ID and resolved in two steps. LoadPersistentValue only parses the Guid into _pendingReference
 * and sets needsValueResolve. ResolveValueString later looks the object up through the owner's
 * Find, so a load must come before the resolve.
 */
using System;

namespace Torverex.Content.Model
{
  #region ObjectRefDesignTimeProperty
  /// <summary>
  /// Description-Side container ObjectRefProperty entity that holds a reference to another IContentObject value.
  /// </summary>
  internal sealed class ObjectRefDesignTimeProperty : DesignTimeProperty<DesignTimeContentObject>
  {
    public ObjectRefDesignTimeProperty(DesignTimeContentObject designTimeContentObject, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description)
      : base(designTimeContentObject, description, description.InitialValue)
    {
    }
    public override bool SavePersistentValue(IPersistentContentObjectProperty target)
    {
      var value = Value;
      if (value != null)
        target.Value = value.ID.ToString();
      return true;
    }
    public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
    {
      needsValueResolve = true;
      // Value stays null between load and resolve. A failed parse returns false and leaves
      // _pendingReference unchanged.
      Value = null;
      if (string.IsNullOrEmpty(source.Value))
      {
        _pendingReference = Guid.Empty;
        return true;
      }
      Guid id;
      var success = Guid.TryParse(source.Value, out id);
      if (success)
        _pendingReference = id;
      return success;
    }
    public override bool ResolveValueString()
    {
      DesignTimeContentObject value;
      if (_pendingReference != Guid.Empty)
      {
        value = OwnerObject.Owner.Find(_pendingReference);
        // When the target is not found, Value stays null and the method returns false. Guid.Empty
        // means no reference and resolves to null.
        if (value == null)
          return false;
      }
      else
        value = null;
      Value = value;
      return true;
    }
    private Guid _pendingReference;
  }
  #endregion
}
