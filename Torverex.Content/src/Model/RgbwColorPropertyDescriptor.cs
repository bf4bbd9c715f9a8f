using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert die Beschreibung von Design-Zeit-Eigenschaften des Datentyps RgbwColor.
    /// </summary>
    public sealed class RgbwColorPropertyDescriptor : ValueTypePropertyDescriptor<RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorPropertyDescriptor-Klasse mit dem angegebenen Identifizierer, dem angegebenen Anzeigenamen, der angegebenen Zugriffsart sowie optional einem Anfangswert, einer Beschreibung und einer Kategorie.
        /// </summary>
        /// <param name="identifier">Der im Inhaltsobjekt eindeutige Identifizierer der Eigenschaft.</param>
        /// <param name="displayName">Der einfach lesbare, anzeigefähige Name der Eigenschaft.</param>
        /// <param name="access">Eine Kombination von Flags des ContentObjectPropertyAccess-Typs, die bestimmen, ob und auf welche Weise die Eigenschaft geschrieben und gelesen werden kann.</param>
        /// <param name="initialValue">(optional) Der anfängliche Wert der Eigenschaft.</param>
        /// <param name="description">(optional) Eine lesbare Beschreibung der Eigenschaft.</param>
        /// <param name="category">(optional) Eine Zeichenfolge zum Gruppieren nach Kategorien.</param>
        public RgbwColorPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            RgbwColor initialValue = default,
            string description = null,
            string category = null)
            : base(identifier, displayName, RgbwColorProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorPropertyDescriptor-Klasse mit dem angegebenen Identifizierer, der angegebenen Zugriffsart sowie optional einem Anfangswert, einer Beschreibung und einer Kategorie.
        /// </summary>
        /// <param name="name">Der im Inhaltsobjekt eindeutige, einfach lesbare, anzeigefähige Name der Eigenschaft, der auch als Identifizierer verwendet wird.</param>
        /// <param name="access">Eine Kombination von Flags des ContentObjectPropertyAccess-Typs, die bestimmen, ob und auf welche Weise die Eigenschaft geschrieben und gelesen werden kann.</param>
        /// <param name="initialValue">(optional) Der anfängliche Wert der Eigenschaft.</param>
        /// <param name="description">(optional) Eine lesbare Beschreibung der Eigenschaft.</param>
        /// <param name="category">(optional) Eine Zeichenfolge zum Gruppieren nach Kategorien.</param>
        public RgbwColorPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            RgbwColor initialValue = default(RgbwColor),
            string description = null,
            string category = null)
            : base(name, RgbwColorProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
