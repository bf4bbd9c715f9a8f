/*
 * Base for commands the manager executes. Each instance takes the next id from a static counter,
 * so the first command gets 1 and the next 2, and Describe combines the type name with that id.
 */
using A;
using System;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal abstract class TiUsbCommand : IDisposable
    {
        public readonly long Id;
        private static long lastId;

        internal abstract void Execute(TiUsbManager manager);

        protected TiUsbCommand()
        {
            this.Id = (TiUsbCommand.lastId += 1L);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No resources here; subclasses override to release their own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        internal virtual string Describe()
        {
            return this.GetType().Name + KAE.H(52060) + this.Id.ToString();
        }
    }
}
