/*
 * Callback that takes an outgoing command frame and the Guid of its line.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public interface IDaliLineEngineObserver
    {
        void OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame);
    }
}
