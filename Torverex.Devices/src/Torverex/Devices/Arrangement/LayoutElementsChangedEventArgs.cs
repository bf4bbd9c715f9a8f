/*
 * Event data holding the integer items affected by a layout-elements change. The list is stored as
 * given, with no copy and no null check.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Arrangement {
    public sealed class LayoutElementsChangedEventArgs : EventArgs {
        private readonly IList<int> _affectedItems;

        public LayoutElementsChangedEventArgs(IList<int> affectedItems) {
            this._affectedItems = affectedItems;
        }

        public IList<int> AffectedItems {
            get {
                return this._affectedItems;
            }
        }
    }
}
