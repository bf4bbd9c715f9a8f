using System;
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert den Datentyp von Sammlungen von ProPhotoColor-Werten.
    /// </summary>
    internal sealed class ProPhotoColorCollectionType :
        CollectionPropertyType<Torverex.Scripting.Compatibility.ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorCollectionType-Klasse mit dem angegebenen Identifizierer.
        /// </summary>
        /// <param name="identifier">Der Identifizierer des Datentyps.</param>
        private ProPhotoColorCollectionType(string identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Ruft die globale Repräsentation des Datentyps von Sammlungen von ProPhotoColor-Werten ab.
        /// </summary>
        public static readonly ProPhotoColorCollectionType Instance = new
            ProPhotoColorCollectionType("System.Collections.Generic.IList`1[[Torverex.Scripting.Compatibility.ProPhotoColor, Torverex.Scripting.Compatibility, Version=4.16.0.0, Culture=neutral, PublicKeyToken=null]]");

        /// <summary>
        /// Erstellt eine neue Instanz der Design-Zeit-Repräsentation einer Eigenschaft für Sammlungen von ProPhotoColor-Werten mit dem angegebenen Inhaltsobjekt.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Instanz.</returns>
        protected override DesignTimeProperty<CollectionPropertyValue<Scripting.Compatibility.ProPhotoColor>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Scripting.Compatibility.ProPhotoColor>, CollectionPropertyValue<Scripting.Compatibility.ProPhotoColor>> description)
        {
            // This type creates only the design-time property. The shown code overrides no runtime
            // counterpart, so that path is left to the base class.
            return new ProPhotoColorCollectionDesignTimeProperty(owner, description);
        }
    }
}
