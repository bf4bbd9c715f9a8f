/*
 * Channel manager for byte-valued channels of the SymplTrace device class, registered under the
 * given name.
 */
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.SymplTrace
{
    internal sealed class SymplTraceChannelsManager : GenericChannelsManager<byte>
    {
        #region Construction and Destruction

        public SymplTraceChannelsManager(string name) : base(name, SymplTraceDeviceTypes.SymplTraceDeviceClass)
        {

        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Clearing passes zero as the fill value to Clear.
        /// </summary>
        protected override void ClearChannelValues(ChannelsValues<byte> values)
        {
            values.Clear(0);
        }

        #endregion

    }
}
