using System.Diagnostics;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus
{
    /// <summary>
    /// Identifier of a value to be re-read, with the delay in milliseconds after the owning value
    /// changes.
    /// </summary>
    internal sealed class ValueRefreshTime : IValueRefreshTime
    {
        public ValueRefreshTime(string identifier, long timeInMilliseconds)
        {
            this.identifier = identifier;
            this.timeInMilliseconds = timeInMilliseconds;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string identifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long timeInMilliseconds;

        public string Identifier
        {
            get => identifier;
        }

        public long TimeInMilliseconds
        {
            get => timeInMilliseconds;
        }
    }
}
