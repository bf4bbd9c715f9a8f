using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Laufzeit-Eigenschaft für Datensätze des Typs ProPhotoGradient.
    /// </summary>
    internal sealed class ProPhotoGradientRuntimeProperty : RuntimeProperty<Scripting.Compatibility.ProPhotoGradient>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoGradientRuntimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        public ProPhotoGradientRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
            : base(owner, description, description.InitialValue)
        {
        }

        /// <summary>
        /// Ruft eine persistente Darstellung des Eigenschaftswerts in Form einer Zeichenfolge ab.
        /// </summary>
        /// <returns>Die Zeichenfolgendarstellung des Eigenschaftswerts.</returns>
        public override string GetTextValue()
        {
            // a gradient cannot be defined by a string
            return null;
        }

        /// <summary>
        /// Analysiert die angegebene Zeichenfolgendarstellung und weist das Ergebnis der Laufzeit-Eigenschaft zu.
        /// </summary>
        /// <param name="textValue">Die zu analysierende Zeichenfolgendarstellung.</param>
        /// <returns>true, wenn die Analyse erfolgreich war, andernfalls false.</returns>
        public override bool TryParse(string textValue)
        {
            // a gradient cannot be defined by a string
            return false;
        }
    }
}
