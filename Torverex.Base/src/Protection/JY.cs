using Torverex.Base.Protection;
using Torverex.Devices;
using Torverex.License.Contracts.Internal;

namespace Torverex.Base
{
    /// <summary>
    /// Reports the capabilities of the user interface; they follow the consolidated licence level
    /// (the values of <see cref="DirectXCapabilities"/> match those of <see cref="LicenseLevel"/>).
    /// </summary>
    internal sealed class JY : IDirectXCapsUi
    {
        private readonly EY licenseState;

        public JY(EY licenseState)
        {
            this.licenseState = licenseState;
        }

        /// <summary>
        /// Never raised: the capabilities follow the licence level, which has no surface to lose.
        /// </summary>
        public event System.EventHandler<Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<DirectXCapabilities>> DirectXSurfaceLost { add { } remove { } }

        public DirectXCapabilities AvailableCaps
        {
            get { return (DirectXCapabilities)(int)this.licenseState.LicenseLevel; }
        }
    }
}
