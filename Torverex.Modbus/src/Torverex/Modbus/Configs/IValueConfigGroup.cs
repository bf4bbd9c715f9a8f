namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// A named set of value identifiers.
    /// </summary>
    public interface IValueConfigGroup
    {
        string Identifier { get; }

        bool AddValueIdentifier(string identifier);

        bool RemoveValueIdentifier(string identifier);

        string[] GetAllValueIdentifiers();

        bool IsValueIdentifierInGroup(string identifier);
    }
}
