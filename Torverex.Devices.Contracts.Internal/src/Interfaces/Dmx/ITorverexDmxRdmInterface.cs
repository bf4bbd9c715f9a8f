/*
 * Extends the DMX/RDM interface with offline-data events, a check for Epix ports by index, default
 * DMX data and screenshots.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public interface ITorverexDmxRdmInterface : IDmxRdmInterface
    {
        event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared;
        
        bool IsEpixPort(int portIndex);
        
        void SetDefaultDmxData(byte[][] dmxData);

        void TakeScreenshot(int index);
    }
}
