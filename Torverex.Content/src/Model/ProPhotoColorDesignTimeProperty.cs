using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Design-Zeit-Eigenschaft für Werte des Typs ProPhotoColor.
    /// </summary>
    internal sealed class ProPhotoColorDesignTimeProperty : DesignTimeProperty<ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorDesignTimeProperty-Klasse für das angegebene Inhaltsobjekt und die angegebene Beschreibung.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, dem diese Eigenschaft gehört.</param>
        /// <param name="description">Die Beschreibung der Eigenschaft.</param>
        internal ProPhotoColorDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoColor, ProPhotoColor> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
