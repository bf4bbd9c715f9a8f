/*
 * Exposes the global grand master opacity to scripts and checks the scripting license on every
 * read and write.
 */
using System.Reflection;
using Torverex.Contracts;
using Torverex.License;
using Torverex.License.Contracts.Internal;

namespace Sympholight.Scripting
{
    [LicenseOptions(LicenseOptions.None)]
    internal sealed class Grandmaster : IGrandmaster
    {
        #region IGrandmaster Members

        public float Opacity
        {
            get
            {
                Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Component.Instance.GrandMaster;
            }
            set
            {
                Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Values are clamped to 0..100 before they are stored. For example, 150 is stored
                // as 100 and -5 as 0, while NaN fails both comparisons and passes through
                // unchanged.
                var val = value;
                val = val < 0 ? 0 : val;
                val = val > 100 ? 100 : val;
                Component.Instance.GrandMaster = val;
            }
        }

        #endregion
    }
}
