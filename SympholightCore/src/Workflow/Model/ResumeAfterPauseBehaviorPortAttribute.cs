/*
 * A port attribute holding one ResumeAfterPauseBehavior value. Changes raise AttributeChanged only
 * when the new value differs from the stored one, whichever of the three setters is used.
 */
namespace SympholightCore.Workflow.Model
{
  public class ResumeAfterPauseBehaviorPortAttribute : PortAttribute
  {
    private ResumeAfterPauseBehavior _resumeAfterPauseBehavior;

    static ResumeAfterPauseBehaviorPortAttribute()
    {
      AttributeID = RegisterAttributeType(typeof(ResumeAfterPauseBehaviorPortAttribute));
    }

    public ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior resumeAfterPauseBehavior)
    {
      _resumeAfterPauseBehavior = resumeAfterPauseBehavior;
    }

    public ResumeAfterPauseBehavior ResumeAfterPauseBehavior
    {
      get { return _resumeAfterPauseBehavior; }
      set
      {
        if (value != _resumeAfterPauseBehavior)
        {
          _resumeAfterPauseBehavior = value;
          FireAttributeChanged();
        }
      }
    }

    public static int AttributeID { get; }
    public override int ID { get { return AttributeID; } }

    public override object Value
    {
      get { return _resumeAfterPauseBehavior; }
      // Value must be a boxed ResumeAfterPauseBehavior, or a value castable to it by unboxing; a
      // wrong type throws InvalidCastException.
      set { ResumeAfterPauseBehavior = ((ResumeAfterPauseBehavior)value); }
    }

    public override string ValueText
    {
      get { return _resumeAfterPauseBehavior.ToString(); }
      // ValueText accepts the enum member name as produced by ToString, so text read back from
      // ValueText round-trips. Unknown names throw from Enum.Parse.
      set { ResumeAfterPauseBehavior = (ResumeAfterPauseBehavior)System.Enum.Parse(typeof(ResumeAfterPauseBehavior), value); }
    }

    /// <summary>
    /// The clone gets its own copy of the current behavior value.
    /// </summary>
    public override IPortAttribute Clone()
    {
      return new ResumeAfterPauseBehaviorPortAttribute(_resumeAfterPauseBehavior);
    }
  }
}
