/*
 * Stores each RgbwColor of a collection property as a string and reads it back. The invariant
 * culture is used in both directions, so the stored text does not vary with the machine's locale.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using System.Globalization;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public sealed class RgbwColorCollectionDesignTimeProperty : CollectionDesignTimeProperty<RgbwColor>
    {
        internal RgbwColorCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<RgbwColor>, CollectionPropertyValue<RgbwColor>> descriptor) : base(owner, descriptor)
        {
        }
        protected override bool GetPersistentCollectionValue(RgbwColor value, out string result)
        {
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }
        /// <summary>
        /// Returns TryParse's result, so a string that TryParse rejects yields false.
        /// </summary>
        protected override bool ReadPersistentCollectionValue(string value, out RgbwColor result)
        {
            return RgbwColor.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }
}
