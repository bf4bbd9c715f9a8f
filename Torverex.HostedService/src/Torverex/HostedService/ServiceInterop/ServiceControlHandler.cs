using Torverex.HostedService.ServiceInterop;
using System;

namespace Torverex.HostedService.ServiceInterop
{
    internal delegate int ServiceControlHandler(ServiceControlCommand control, uint eventType, IntPtr eventData, IntPtr eventContext);
}
