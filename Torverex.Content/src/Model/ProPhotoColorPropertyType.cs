using System;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert den Datentyp ProPhotoColor
    /// </summary>
    internal sealed class ProPhotoColorPropertyType : ValueTypePropertyType<ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorPropertyType-Klasse.
        /// </summary>
        private ProPhotoColorPropertyType()
            : base("Torverex.Scripting.Compatibility.ProPhotoColor, Torverex.Scripting.Compatibility, Version=4.16.0.0, Culture=neutral, PublicKeyToken=null", ProPhotoColorSerializer.Instance)
        {
        }

        /// <summary>
        /// Ruft eine Instanz der ProPhotoColorPropertyType-Klasse ab.
        /// </summary>
        public static readonly ProPhotoColorPropertyType Instance = new ProPhotoColorPropertyType();

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Design-Zeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override DesignTimeProperty<ProPhotoColor> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
        {
            // Each call creates a new property object bound to the given owner. Instances are
            // never shared between content objects.
            return new ProPhotoColorDesignTimeProperty(owner, description);
        }

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Laufzeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override RuntimeProperty<ProPhotoColor> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
        {
            // The runtime property takes its start value from description.InitialValue. A
            // descriptor built without one starts at default(ProPhotoColor).
            return new ProPhotoColorRuntimeProperty(owner, description);
        }
    }
}
