using System.Globalization;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Design-Zeit-Eigenschaft für Datensätze des Typs ProPhotoColor.
    /// </summary>
    public sealed class ProPhotoColorCollectionDesignTimeProperty :
        CollectionDesignTimeProperty<Torverex.Scripting.Compatibility.ProPhotoColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoColorCollectionDesignTimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        internal ProPhotoColorCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Scripting.Compatibility.ProPhotoColor>, CollectionPropertyValue<Scripting.Compatibility.ProPhotoColor>> description)
            : base(owner, description)
        {
        }

        /// <summary>
        /// Gibt eine persistente Zeichenfolgendarstellung des angegebenen Sammlungswerts zurück.
        /// </summary>
        /// <param name="value">Der Wert, für den die persistente Zeichenfolgendarstellung ermittelt werden soll.</param>
        /// <param name="result">Die persistente Zeichenfolgendarstellung des angegebenen Sammlungswerts.</param>
        /// <returns>true, wenn die Operation erfolgreich war, andernfalls false.</returns>
        protected override bool GetPersistentCollectionValue(Torverex.Scripting.Compatibility.ProPhotoColor value, out string result)
        {
            // Invariant culture keeps the stored text independent of the machine's locale, so a
            // value saved on one system reads back the same on another.
            // ReadPersistentCollectionValue must parse with the same culture.
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Gibt den von der angabegebenen persistenten Zeichenfolgendarstellung abgerufenen Sammlungswert zurück.
        /// </summary>
        /// <param name="value">Eine persistente Zeichenfolgendarstellung eines Sammlungswerts.</param>
        /// <param name="result">Gibt bei erfolgreichem Rückgabewert den abgerufenen Sammlungswert zurück.</param>
        /// <returns>true, wenn die Operation erfolgreich war, andernfalls false.</returns>
        protected override bool ReadPersistentCollectionValue(string value, out Torverex.Scripting.Compatibility.ProPhotoColor result)
        {
            // Parses with the same invariant culture that GetPersistentCollectionValue writes
            // with. A false return reports that this element could not be read, and result then
            // holds whatever TryParse leaves in it.
            return Torverex.Scripting.Compatibility.ProPhotoColor.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }
}
