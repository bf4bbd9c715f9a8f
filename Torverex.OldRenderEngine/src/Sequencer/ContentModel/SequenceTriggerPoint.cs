using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
  /// <summary>
  /// 	This class contains the constants and utility methods to access the elements of the 
  /// 	class "SequenceTriggerPoint".
  /// </summary>
  public static class SequenceTriggerPoint
  {
    /// <summary>
    /// 	Contains the static singleton instance that represents the class "SequenceTriggerPoint" within the
    /// 	type management of the content model.
    /// </summary>
    public static readonly ContentClass Class;
    
    /// <summary>
    /// 	Contains the singleton instance that represents the class "TriggerPoint" within the type space
    /// 	of the content model. Can be used to instantiate content objects of this type.
    /// </summary>
    public static readonly ContentObjectType Type;

    // Property descriptors

    public static readonly TimePropertyDescriptor PropertyPosition;

    /// <summary>
    /// Class is built from the finished descriptor, and Type is created only after Class exists.
    /// </summary>
    static SequenceTriggerPoint()
    {
      // The position defaults to 0, the start of the timeline, and is limited to non-negative
      // values.
      PropertyPosition = new TimePropertyDescriptor(ContentObjectPropertyNames.SeqTriggerPoint_Position, ContentObjectPropertyNames.SeqTriggerPoint_Position, ContentObjectPropertyAccess.RuntimePersistentReadWrite, 0L, ContentObjectPropertyNames.SeqTriggerPoint_Position);



      // Define the content class singleton
      Class =
          new ContentClass(ContentObjectClassNames.SequenceTriggerPoint,
              ContentObjectClassIdentifiers.SequenceTriggerPoint, ContentObjectClassDescriptions.SequenceTriggerPoint,
              new ContentObjectPropertyDescriptor[]
              {
                PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                  new ContentObjectPropertyTimelineRepresentedAttribute(),
                  new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue))

              }, null);

      // Type is used to instantiate trigger point content objects.
      Type = new ContentObjectType(ContentObjectClassNames.SequenceTriggerPoint, ContentObjectClassNames.SequenceTriggerPoint, Class);
    }

  }
}
