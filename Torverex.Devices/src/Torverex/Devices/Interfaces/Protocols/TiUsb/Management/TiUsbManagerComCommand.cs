/*
 * Base for commands executed against a TiUsbManager. Each instance takes the next number from a
 * static counter shared by all subclasses, and GetInfo prints it after the concrete type name.
 */
using System;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal abstract class TiUsbManagerComCommand : IDisposable
    {
        private static long _lastInstanceCounter = 0;
        public readonly long InstanceNo;

        internal abstract void Execute(TiUsbManager comUsbManager); 

        protected TiUsbManagerComCommand()
        {
            // Pre-increment makes numbering start at 1, so the third command constructed gets
            // InstanceNo 3.
            InstanceNo = ++_lastInstanceCounter;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        internal virtual string GetInfo()
        {
            return GetType().Name + " InstanceNo:" + InstanceNo;
        }
    }
}
