/*
 * Contract with a settable Guid and methods that update a line by index and Guid, test presence by
 * Guid and reset by Guid.
 */
using System;

namespace Torverex.Dali.Engine
{
    public interface IDaliInterfaceDevice
    {
        System.Guid Id { get; set; }

        void UpdateLine(int index, System.Guid id);

        bool IsLineEnginePresent(System.Guid id);

        void ResetLineById(System.Guid id);
    }
}
