namespace Torverex.Contracts.Internal.Rdm
{
    /// <summary>
    /// Names one attribute by an identifier string together with the element and the topology node that hold it.
    /// </summary>
    public interface IRdmAttributeId : IRdmElementId
    {
        string AttributeIdentifier { get; }
    }
}
