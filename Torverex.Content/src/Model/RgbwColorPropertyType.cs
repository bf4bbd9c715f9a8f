using System;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Repräsentiert den Datentyp RgbwColor
    /// </summary>
    internal sealed class RgbwColorPropertyType : ValueTypePropertyType<RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorPropertyType-Klasse.
        /// </summary>
        private RgbwColorPropertyType()
            : base("Torverex.Scripting.Compatibility.RgbwColor, Torverex.Scripting.Compatibility, Version=4.16.0.0, Culture=neutral, PublicKeyToken=null", RgbwColorSerializer.Instance)
        {
        }

        /// <summary>
        /// Ruft eine Instanz der RgbwColorPropertyType-Klasse ab.
        /// </summary>
        public static readonly RgbwColorPropertyType Instance = new RgbwColorPropertyType();

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Design-Zeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override DesignTimeProperty<RgbwColor> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
        {
            // Each call creates a new property bound to the given owner. The start value comes
            // from description.InitialValue.
            return new RgbwColorDesignTimeProperty(owner, description);
        }

        /// <summary>
        /// Wenn in einer abgeleiteten Klasse überschrieben, wird eine neue Instanz der abgeleiteten Laufzeit-Eigenschaftsklasse erstellt, die zum angegebenen Inhaltsobjekt gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem die Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        /// <returns>Die erstellte Eigenschaft.</returns>
        protected override RuntimeProperty<RgbwColor> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
        {
            // The runtime property takes its start value from description.InitialValue. A
            // descriptor built without one starts at default(RgbwColor).
            return new RgbwColorRuntimeProperty(owner, description);
        }
    }
}
