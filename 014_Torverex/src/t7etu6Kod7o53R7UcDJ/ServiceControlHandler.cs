using Torverex.HostedService.ServiceInterop;
using System;

namespace t7etu6Kod7o53R7UcDJ
{
    internal delegate int ServiceControlHandler(ServiceControlCommand control, uint eventType, IntPtr eventData, IntPtr eventContext);
}
