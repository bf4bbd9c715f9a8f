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
    }
}
