using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Stellt den Datentyp für Sammlungen von ProPhotoColor-Werten als statisches Feld zur Verfügung.
    /// </summary>
    internal static class ProPhotoColorCollectionProperty
    {
        /// <summary>
        /// Ruft den Datentyp für Sammlungen von ProPhotoColor-Werten ab.
        /// </summary>
        public static readonly CollectionPropertyType<ProPhotoColor> Type = ProPhotoColorCollectionType.Instance;
    }
}
