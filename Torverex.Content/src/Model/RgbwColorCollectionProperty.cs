using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Stellt den Datentyp für Sammlungen von RgbwColor-Werten als statisches Feld zur Verfügung.
    /// </summary>
    internal static class RgbwColorCollectionProperty
    {
        /// <summary>
        /// Ruft den Datentyp für Sammlungen von RgbwColor-Werten ab.
        /// </summary>
        public static readonly CollectionPropertyType<RgbwColor> Type = RgbwColorCollectionType.Instance;
    }
}
