/*
 * Event data carrying a line's Guid and name, both read-only and set once by the constructor.
 */
using System;

namespace Torverex.Devices.Interfaces.Dali
{
    public class DaliLineEventArgs : EventArgs
    {
        public DaliLineEventArgs(Guid lineId, string name)
        {
            LineId = lineId;
            Name = name;
        }

        public readonly Guid LineId;
        public readonly string Name;
    }
}
