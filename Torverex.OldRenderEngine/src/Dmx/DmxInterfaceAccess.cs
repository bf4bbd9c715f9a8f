/*
 * Wraps one DMX interface with one universe slot per port. The public methods only check the port
 * index and queue set or unset requests on the dispatcher. The internal SetUniverse and Unset are
 * what actually write the slot array.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.OldRenderEngine.Dmx
{
    sealed class DmxInterfaceAccess
    {
        private readonly DmxDispatcher dispatcher;
        private readonly IDmxInterface dev;
        private readonly DmxOutputUniverse[] universes;
        
        internal DmxInterfaceAccess(DmxDispatcher parent, IDmxInterface dev)
        {
            this.dispatcher = parent;
            this.dev = dev;
            // Sized from the interface's port count; Interface returns dev, which is assigned just
            // above.
            this.universes = new DmxOutputUniverse[Interface.NumPorts];
        }

        public IDmxInterface Interface { get { return dev; } }

        internal DmxOutputUniverse[] Universes
        {
            get { return universes; }
        }

        public void SetOutput(int portIndex, DmxOutputUniverse universe)
        {
            // Port indexes outside 0..NumPorts-1 are ignored without any error.
            if (0 <= portIndex && portIndex < Universes.Length)
            {
                dispatcher.QueueSetUniverse(this, portIndex, universe);
            }
        }

        public void ClearOutput(int portIndex)
        {
            if (0 <= portIndex && portIndex < Universes.Length)
            {
                dispatcher.QueueUnsetUniverse(this, portIndex);
            }
        }

        public void ClearOutputs()
        {
            // Queues an unset for every port, whether or not a universe is currently assigned.
            for (int i = 0; i < Universes.Length; i++)
            {
                dispatcher.QueueUnsetUniverse(this, i);
            }
        }

        /// <summary>
        /// No bounds check is made here; callers must pass a valid port index.
        /// </summary>
        internal void SetUniverse(int portIndex, DmxOutputUniverse universe)
        {
            Universes[portIndex] = universe;
        }

        internal void Unset(int portIndex)
        {
            Universes[portIndex] = null;
        }
    }
}
