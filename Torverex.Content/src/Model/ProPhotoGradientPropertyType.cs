using System;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert den Datentyp ProPhotoGradient
    /// </summary>
    internal sealed class ProPhotoGradientPropertyType : ValueTypePropertyType<ProPhotoGradient>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoGradientPropertyType-Klasse.
        /// </summary>
        private ProPhotoGradientPropertyType()
            : base("Torverex.Scripting.Compatibility.ProPhotoGradient, Torverex.Scripting.Compatibility, Version=4.16.0.0, Culture=neutral, PublicKeyToken=null", null)
        {
        }

        /// <summary>
        /// Ruft eine Instanz der ProPhotoGradientPropertyType-Klasse ab.
        /// </summary>
        public static readonly ProPhotoGradientPropertyType Instance = new ProPhotoGradientPropertyType();

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Design-Zeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override DesignTimeProperty<ProPhotoGradient> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
        {
            // Each call builds a new design-time property, which stores the gradient as paired key
            // and value lists.
            return new ProPhotoGradientDesignTimeProperty(owner, description);
        }

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Laufzeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override RuntimeProperty<ProPhotoGradient> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
        {
            // The runtime property does not convert to or from a single string. Its GetTextValue
            // returns null and its TryParse returns false.
            return new ProPhotoGradientRuntimeProperty(owner, description);
        }
    }
}
