using Torverex.Base.Protection;
using Torverex.License.Contracts.Internal;

namespace Torverex.Devices
{
    /// <summary>
    /// Reports which DirectX capabilities are available to the user interface.
    /// </summary>
    public interface IDirectXCapsUi
    {
        DirectXCapabilities AvailableCaps { get; }

        /// <summary>
        /// Raised when the rendering surface is lost and the available capabilities change.
        /// </summary>
        event System.EventHandler<Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<DirectXCapabilities>> DirectXSurfaceLost;
    }
}
