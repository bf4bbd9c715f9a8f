namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents a port of a runtime block.
    /// </summary>
    public interface IRuntimePort
    {
    }
}
