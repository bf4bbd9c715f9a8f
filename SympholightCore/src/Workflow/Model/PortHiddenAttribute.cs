/*
 * A port attribute holding one boolean hidden flag. Setting a different value through Hidden,
 * Value or ValueText raises AttributeChanged, and setting the same value raises nothing.
 */
namespace SympholightCore.Workflow.Model
{
  public class PortHiddenAttribute : PortAttribute
  {
    private bool _hidden;

    static PortHiddenAttribute()
    {
      AttributeID = RegisterAttributeType(typeof(PortHiddenAttribute));
    }

    public PortHiddenAttribute(bool hidden)
    {
      _hidden = hidden;
    }

    public bool Hidden
    {
      get { return _hidden; }
      set
      {
        if (value != _hidden)
        {
          _hidden = value;
          FireAttributeChanged();
        }
      }
    }

    public static int AttributeID { get; }
    public override int ID { get { return AttributeID; } }

    public override object Value
    {
      get { return _hidden; }
      // Value must be a boxed bool, and ValueText must be text that bool.Parse accepts, such as
      // "True"; other input throws.
      set { Hidden = ((bool)value); }
    }

    public override string ValueText
    {
      get { return _hidden.ToString(); }
      set { Hidden = bool.Parse(value); }
    }

    /// <summary>
    /// The copy keeps the current flag.
    /// </summary>
    public override IPortAttribute Clone()
    {
      return new PortHiddenAttribute(_hidden);
    }
  }
}
