/*
 * Event data that carries one CZD value, set at construction and exposed read-only through
 * PreviousUser.
 */
using System;

namespace Torverex.Devices.Internal.Enet.Management
{
    internal sealed class PreviousUserEventArgs : EventArgs
    {
        private readonly CZD _previousUser;
        
        public PreviousUserEventArgs(CZD user)
        {
            _previousUser = user;
        }

        public CZD PreviousUser
        {
            get
            {
                return _previousUser;
            }
        }
    }
}
