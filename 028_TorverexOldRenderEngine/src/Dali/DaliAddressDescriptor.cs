using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// Carries no data of its own beyond what the base descriptor provides.
    /// </summary>
    public sealed class DaliAddressDescriptor : DeviceFunctionAddressDescriptor
    {
        #region Construction/Destruction
        public DaliAddressDescriptor()
        {
        }
        #endregion
    }
}
