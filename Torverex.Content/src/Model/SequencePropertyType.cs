using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines a property type for <see cref="Sequence"/> references.
    /// </summary>
    internal static class SequencePropertyType
    {
        /// <summary>
        /// Singleton instance of the property type.
        /// </summary>
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType(Resources.SequencePropertyType.SequenceName, Sequence.Class);
    }
}
