using System;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Tracks which line engines, identified by Guid, belong to this interface.
    /// </summary>
    public interface IDaliInterfaceDevice
    {
        Guid Id { get; set; }

        void UpdateLine(int index, Guid id);

        bool IsLineEnginePresent(Guid id);

        void ResetLineById(Guid id);
    }
}
