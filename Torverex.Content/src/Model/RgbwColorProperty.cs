using System;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Stellt den Datentyp RgbwColor als öffentliches statisches Feld zur Verfügung.
    /// </summary>
    public static class RgbwColorProperty
    {
        /// <summary>
        /// Ruft den Datentyp RgbwColor ab.
        /// </summary>
        public static readonly ValueTypePropertyType<RgbwColor> Type = RgbwColorPropertyType.Instance;
    }
}
