using System;
namespace Torverex.Devices.Contracts.Internal.Configuration.EventArgs
{
  /// <summary>
  /// AttributeEventArgs is sent when ever the value of an attribute is changed.
  /// </summary>
  public sealed class AttributeEventArgs : System.EventArgs
  {
    /// <summary>
    /// Holds the accessor object itself, not a snapshot of its value, so a handler reads the
    /// attribute's value at the time it asks.
    /// </summary>
    private readonly Accessors.IAttributeAccessorBase m_Attribute;
    
    /// <summary>
    /// Constructor for the AttributeEventArgs
    /// </summary>
    /// <param name="attribute">The attribute that changed</param>
    public AttributeEventArgs(Accessors.IAttributeAccessorBase attribute)
    {
      m_Attribute = attribute;
    }

    /// <summary>
    /// The changed attribute.
    /// </summary>
    public Accessors.IAttributeAccessorBase Attribute
    {
      get { return m_Attribute; }
    }
  }
}
