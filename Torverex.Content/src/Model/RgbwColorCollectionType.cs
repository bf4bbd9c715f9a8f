using System;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert den Datentyp von Sammlungen von RgbwColor-Werten.
    /// </summary>
    internal sealed class RgbwColorCollectionType :
        CollectionPropertyType<Torverex.Scripting.Compatibility.RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorCollectionType-Klasse mit dem angegebenen Identifizierer.
        /// </summary>
        /// <param name="identifier">Der Identifizierer des Datentyps.</param>
        private RgbwColorCollectionType(string identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Ruft die globale Repräsentation des Datentyps von Sammlungen von RgbwColor-Werten ab.
        /// </summary>
        public static readonly RgbwColorCollectionType Instance = new
            RgbwColorCollectionType("System.Collections.Generic.IList`1[[Torverex.Scripting.Compatibility.RgbwColor, Torverex.Scripting.Compatibility, Version=4.16.0.0, Culture=neutral, PublicKeyToken=null]]");

        /// <summary>
        /// Erstellt eine neue Instanz der Design-Zeit-Repräsentation einer Eigenschaft für Sammlungen von RgbwColor-Werten mit dem angegebenen Inhaltsobjekt.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Instanz.</returns>
        protected override DesignTimeProperty<CollectionPropertyValue<Scripting.Compatibility.RgbwColor>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Scripting.Compatibility.RgbwColor>, CollectionPropertyValue<Scripting.Compatibility.RgbwColor>> description)
        {
            // This type creates only the design-time property. The shown code overrides no runtime
            // counterpart, so that path is left to the base class.
            return new RgbwColorCollectionDesignTimeProperty(owner, description);
        }
    }
}
