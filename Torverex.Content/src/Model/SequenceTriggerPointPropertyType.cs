using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines a property type for <see cref="SequenceTriggerPoint"/> references.
    /// </summary>
    /// <seealso cref="ObjectRefPropertyType"/>
    internal static class SequenceTriggerPointPropertyType
    {
        /// <summary>
        /// Singleton instance of the property type.
        /// </summary>
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType(Resources.SequenceTriggerPoint.ClassIdentifier, SequenceTriggerPoint.Class);
    }
}
