/*
 * Base class for port attributes, with a static name registry that gives each attribute type its
 * numeric id. Each subclass registers itself once, through RegisterAttributeType in its static
 * constructor. That constructor runs before the first instance is built, so the registration check
 * in this constructor passes. Ids are registry positions, so they depend on registration order.
 */
using System.Collections.Generic;

namespace SympholightCore.Workflow.Model
{
  public abstract class PortAttribute : IPortAttribute
  {
    /// <summary>
    /// Keyed by the simple type Name, so two registered types with the same name in different
    /// namespaces cannot both be registered.
    /// </summary>
    private static readonly List<string> _attributeTypes = new List<string>();

    public abstract int ID { get; }

    protected PortAttribute()
    {
      // Creating an instance of an unregistered subclass throws InvalidOperationException.
      if (!_attributeTypes.Contains(GetType().Name))
      {
        throw new System.InvalidOperationException("Every subclass of PortAttribute must be registered.");
      }

      Name = GetType().Name;
    }

    public string Name { get; }

    public abstract object Value { get; set; }
    public abstract string ValueText { get; set; }

    public event System.EventHandler<System.EventArgs> AttributeChanged;

    /// <summary>
    /// Returns -1 for a type or name that was never registered.
    /// </summary>
    public static int GetAttributeId(System.Type attributeType)
    {
      return _attributeTypes.IndexOf(attributeType.Name);
    }

    public static int GetAttributeId(string attributeName)
    {
      return _attributeTypes.IndexOf(attributeName);
    }

    public abstract IPortAttribute Clone();

    protected void FireAttributeChanged()
    {
      AttributeChanged?.Invoke(this, System.EventArgs.Empty);
    }

    protected static int RegisterAttributeType(System.Type attributeType)
    {
      if (!attributeType.IsSubclassOf(typeof(PortAttribute)))
      {
        throw new System.ArgumentException("Can only register subclasses of PortAttribute");
      }
      else if (_attributeTypes.Contains(attributeType.Name))
      {
        throw new System.ArgumentException("Attribute type " + attributeType.Name + " is already registered");
      }

      _attributeTypes.Add(attributeType.Name);
      // The new id is the index just appended, so the first type registered gets 0, the next 1,
      // and so on.
      return _attributeTypes.Count - 1;
    }
  }
}
