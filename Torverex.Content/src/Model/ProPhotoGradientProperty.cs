using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Stellt den Datentyp ProPhotoGradient als öffentliches statisches Feld zur Verfügung.
    /// </summary>
    public static class ProPhotoGradientProperty
    {
        /// <summary>
        /// Ruft den Datentyp ProPhotoGradient ab.
        /// </summary>
        public static readonly ValueTypePropertyType<ProPhotoGradient> Type = ProPhotoGradientPropertyType.Instance;
    }
}
