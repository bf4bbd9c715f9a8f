/*
 * Converts each element of an HdrIntensity collection property to and from text for persistence.
 * Both directions use the invariant culture, so the stored text does not depend on the current
 * culture of the machine that saves or loads it.
 */
using System.Globalization;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects
{
    public sealed class HdrIntensityCollectionDesignTimeProperty : CollectionDesignTimeProperty<HdrIntensity>
    {
        internal HdrIntensityCollectionDesignTimeProperty(DesignTimeContentObject obj, ContentObjectPropertyDescriptor<CollectionPropertyValue<HdrIntensity>, CollectionPropertyValue<HdrIntensity>> descriptor) : base(obj, descriptor)
        { }

        protected override bool GetPersistentCollectionValue(HdrIntensity value, out string result)
        {
            // Never reports failure. The invariant culture here matches the one used by the parser
            // below, so a value written here reads back as the same value.
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        protected override bool ReadPersistentCollectionValue(string value, out HdrIntensity result)
        {
            // Returns false rather than throwing when the text does not parse. In that case result
            // holds whatever TryParse assigned.
            return HdrIntensity.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }
}
