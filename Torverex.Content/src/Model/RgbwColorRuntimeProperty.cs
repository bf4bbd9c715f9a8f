using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Laufzeit-Eigenschaft für Datensätze des Typs RgbwColor.
    /// </summary>
    internal sealed class RgbwColorRuntimeProperty : RuntimeProperty<RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorRuntimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        public RgbwColorRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<RgbwColor, RgbwColor> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
