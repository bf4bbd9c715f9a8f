using Torverex.Base.Data.Serialization;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines a property type for collections of <see cref="SequenceItem"/> references.
    /// </summary>
    internal static class SequenceItemPropertyType
    {
        /// <summary>
        /// Singleton instance of the property type.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType(Resources.SequenceItemPropertyType.SequenceName, SequenceItem.Class);
    }
}
