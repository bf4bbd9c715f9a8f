using Torverex.Base.Protection;

namespace Torverex.Base
{
    /// <summary>
    /// <see cref="IDebugger"/> over the protection device manager: the level is the one the licence
    /// sources give together, read at each call.
    /// </summary>
    internal sealed class Debugger : IDebugger
    {
        private readonly EY _licenseState;

        public Debugger(EY licenseState)
        {
            _licenseState = licenseState;
        }

        public LicenseLevel LicenseLevel => _licenseState.LicenseLevel;
    }
}
