using System.Globalization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Represents the design time representation of a collection property containing <see cref="HdrIntensity" /> items.
    /// </summary>
    public sealed class HdrIntensityCollectionDesignTimeProperty : CollectionDesignTimeProperty<HdrIntensity>
    {
        internal HdrIntensityCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<HdrIntensity>, CollectionPropertyValue<HdrIntensity>> description) 
            : base(owner, description)
        {
        }

        // Method called by base class to serialize one item of the collection for the persistent layer.
        protected override bool GetPersistentCollectionValue(HdrIntensity value, out string result)
        {
            // The invariant culture keeps the stored text independent of the user's regional
            // settings, so files load on any machine.
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        // Method called by base class to deserialize one item of the collection from the persistent layer.
        protected override bool ReadPersistentCollectionValue(string value, out HdrIntensity result)
        {
            // A false return reports an item that cannot be parsed; the base class decides how
            // that is handled.
            return HdrIntensity.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }
}
