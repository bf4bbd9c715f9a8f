using System;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines a property type for collections of <see cref="SequenceTriggerPoint"/> references.
    /// </summary>
    /// <seealso cref="ObjectRefCollectionPropertyType"/>
    internal static class SequenceTriggerPointCollectionPropertyType
    {
        /// <summary>
        /// Singleton instance of the property type.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType(Resources.SequenceTriggerPointCollectionPropertyType.SequenceTriggerPointCollectionName, SequenceTriggerPoint.Class);
    }
}
