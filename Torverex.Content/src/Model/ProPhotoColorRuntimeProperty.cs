using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Laufzeit-Eigenschaft für Datensätze des Typs ProPhotoColor.
    /// </summary>
    internal sealed class ProPhotoColorRuntimeProperty : RuntimeProperty<ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorRuntimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        public ProPhotoColorRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
