using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Design-Zeit-Eigenschaft für Werte des Typs RgbwColor.
    /// </summary>
    internal sealed class RgbwColorDesignTimeProperty : DesignTimeProperty<RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorDesignTimeProperty-Klasse für das angegebene Inhaltsobjekt und die angegebene Beschreibung.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, dem diese Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        internal RgbwColorDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
