/*
 * A port attribute with no data of its own: its value always reads as true, and assignments to
 * Value or ValueText are ignored.
 */
namespace SympholightCore.Workflow.Model
{
  public class PortInputValuesUnqueuedAttribute : PortAttribute
  {
    /// <summary>
    /// Registers once per process when the type is first used; a second registration under the same
    /// name would throw.
    /// </summary>
    static PortInputValuesUnqueuedAttribute()
    {
      AttributeID = RegisterAttributeType(typeof(PortInputValuesUnqueuedAttribute));
    }

    public static int AttributeID { get; }
    public override int ID { get { return AttributeID; } }

    public override object Value
    {
      get { return true; }
      set { }
    }

    public override string ValueText
    {
      get { return bool.TrueString; }
      set { }
    }

    public override IPortAttribute Clone()
    {
      return new PortInputValuesUnqueuedAttribute();
    }
  }
}
