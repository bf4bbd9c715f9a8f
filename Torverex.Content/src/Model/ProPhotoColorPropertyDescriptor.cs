using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert die Beschreibung von Design-Zeit-Eigenschaften des Datentyps ProPhotoColor.
    /// </summary>
    public sealed class ProPhotoColorPropertyDescriptor : ValueTypePropertyDescriptor<ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorPropertyDescriptor-Klasse mit dem angegebenen Identifizierer, dem angegebenen Anzeigenamen, der angegebenen Zugriffsart sowie optional einem Anfangswert, einer Beschreibung und einer Kategorie.
        /// </summary>
        /// <param name="identifier">Der im Inhaltsobjekt eindeutige Identifizierer der Eigenschaft.</param>
        /// <param name="displayName">Der einfach lesbare, anzeigefähige Name der Eigenschaft.</param>
        /// <param name="access">Eine Kombination von Flags des ContentObjectPropertyAccess-Typs, die bestimmen, ob und auf welche Weise die Eigenschaft geschrieben und gelesen werden kann.</param>
        /// <param name="initialValue">(optional) Der anfängliche Wert der Eigenschaft.</param>
        /// <param name="description">(optional) Eine lesbare Beschreibung der Eigenschaft.</param>
        /// <param name="category">(optional) Eine Zeichenfolge zum Gruppieren nach Kategorien.</param>
        public ProPhotoColorPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            ProPhotoColor initialValue = default,
            string description = null,
            string category = null)
            : base(identifier, displayName, ProPhotoColorProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorPropertyDescriptor-Klasse mit dem angegebenen Identifizierer, der angegebenen Zugriffsart sowie optional einem Anfangswert, einer Beschreibung und einer Kategorie.
        /// </summary>
        /// <param name="name">Der im Inhaltsobjekt eindeutige, einfach lesbare, anzeigefähige Name der Eigenschaft, der auch als Identifizierer verwendet wird.</param>
        /// <param name="access">Eine Kombination von Flags des ContentObjectPropertyAccess-Typs, die bestimmen, ob und auf welche Weise die Eigenschaft geschrieben und gelesen werden kann.</param>
        /// <param name="initialValue">(optional) Der anfängliche Wert der Eigenschaft.</param>
        /// <param name="description">(optional) Eine lesbare Beschreibung der Eigenschaft.</param>
        /// <param name="category">(optional) Eine Zeichenfolge zum Gruppieren nach Kategorien.</param>
        public ProPhotoColorPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            ProPhotoColor initialValue = default(ProPhotoColor),
            string description = null,
            string category = null)
            : base(name, ProPhotoColorProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
