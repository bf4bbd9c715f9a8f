using System.Globalization;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Design-Zeit-Eigenschaft für Datensätze des Typs RgbwColor.
    /// </summary>
    public sealed class RgbwColorCollectionDesignTimeProperty :
        CollectionDesignTimeProperty<Torverex.Scripting.Compatibility.RgbwColor>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der RgbwColorCollectionDesignTimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        internal RgbwColorCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Scripting.Compatibility.RgbwColor>, CollectionPropertyValue<Scripting.Compatibility.RgbwColor>> description)
            : base(owner, description)
        {
        }

        /// <summary>
        /// Gibt eine persistente Zeichenfolgendarstellung des angegebenen Sammlungswerts zurück.
        /// </summary>
        /// <param name="value">Der Wert, für den die persistente Zeichenfolgendarstellung ermittelt werden soll.</param>
        /// <param name="result">Die persistente Zeichenfolgendarstellung des angegebenen Sammlungswerts.</param>
        /// <returns>true, wenn die Operation erfolgreich war, andernfalls false.</returns>
        protected override bool GetPersistentCollectionValue(Torverex.Scripting.Compatibility.RgbwColor value, out string result)
        {
            // Invariant culture keeps the stored text independent of the current locale.
            // ReadPersistentCollectionValue must parse with the same culture so values round-trip.
            result = value.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Gibt den von der angabegebenen persistenten Zeichenfolgendarstellung abgerufenen Sammlungswert zurück.
        /// </summary>
        /// <param name="value">Eine persistente Zeichenfolgendarstellung eines Sammlungswerts.</param>
        /// <param name="result">Gibt bei erfolgreichem Rückgabewert den abgerufenen Sammlungswert zurück.</param>
        /// <returns>true, wenn die Operation erfolgreich war, andernfalls false.</returns>
        protected override bool ReadPersistentCollectionValue(string value, out Torverex.Scripting.Compatibility.RgbwColor result)
        {
            // Parses with the invariant culture used when writing. A false return marks this
            // element as unreadable, and the base class decides what happens to it.
            return Torverex.Scripting.Compatibility.RgbwColor.TryParse(value, CultureInfo.InvariantCulture, out result);
        }
    }
}
