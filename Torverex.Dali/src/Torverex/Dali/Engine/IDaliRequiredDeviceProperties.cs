/*
 * Members a device exposes for property handling: short address, protocol type, id, property set
 * and a settable observer. It also has hooks called when a property changes, is written to the
 * device, or is read from it.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
namespace Torverex.Dali.Engine
{
    internal interface IDaliRequiredDeviceProperties
    {
        IDaliPropertyObserver PropertyObserver { get; set; }
        byte ShortAddress { get; }
        DaliBaseProperties Properties { get; }
        DaliProtocolType ProtocolType { get; }
        Guid DeviceId { get; set; }

        void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e);
        void OnPropertyIsWrittenToDevice(DaliBaseProperty property);
        void OnPropertyIsReadFromDevice(DaliBaseProperty property);
    }
}
