/*
 * Named RDM attribute as identifier and value strings.
 */
namespace Torverex.Contracts.Rdm
{
    public interface IRdmAttribute
    {
        string Identifier { get; }
        string Value { get; }
    }
}
