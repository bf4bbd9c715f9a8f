/*
 * Low-level RDM access that its attributes hide from property browsers and editor completion. It
 * schedules commands to a target device, with or without a sender id. It also lists a controller's
 * port indices and reads or changes whether a port is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

// ReSharper disable CommentTypo

namespace Torverex.Contracts.Rdm
{
    [ Browsable( false ), EditorBrowsable( EditorBrowsableState.Never ) ]
    public interface IRdmAccessor
    {
        void ScheduleCommand(IRdmSenderId sender, IRdmDeviceId target, IRdmCommand command);                // ENet
        void ScheduleCommand(IRdmDeviceId target, IRdmCommand command);                                     // Lua

        IList<byte> GetPortIndicesForController(Guid controllerId);
        
        bool IsPortEnabled(Guid controllerId, byte portIndex);
        /// <summary>
        /// Reports the outcome of the change as a bool.
        /// </summary>
        bool ChangePortEnabledState( Guid controllerId, byte portIndex, bool enablePort );
    }
}
