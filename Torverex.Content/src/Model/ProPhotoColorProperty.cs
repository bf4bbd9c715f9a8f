using System;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Stellt den Datentyp ProPhotoColor als öffentliches statisches Feld zur Verfügung.
    /// </summary>
    public static class ProPhotoColorProperty
    {
        /// <summary>
        /// Ruft den Datentyp ProPhotoColor ab.
        /// </summary>
        public static readonly ValueTypePropertyType<ProPhotoColor> Type = ProPhotoColorPropertyType.Instance;
    }
}
