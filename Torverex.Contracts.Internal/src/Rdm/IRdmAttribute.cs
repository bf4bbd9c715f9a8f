namespace Torverex.Contracts.Internal.Rdm
{
    /// <summary>
    /// An attribute of an element of the internal RDM model, addressed by its <see cref="IRdmAttributeId"/>.
    /// Unlike <see cref="Torverex.Contracts.Rdm.IRdmAttribute"/> it carries no text value; the value stays
    /// with the typed attribute of the model.
    /// </summary>
    public interface IRdmAttribute
    {
        /// <summary>
        /// Gets the identifier of the attribute inside its element.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets the full id of the attribute.
        /// </summary>
        IRdmAttributeId Id { get; }
    }
}
