/*
 * Exposes the runtime content provider's grand master value to scripts as Opacity. A license check
 * runs on every read and every write, and writes are clamped to the range 0 to 100.
 */
using Torverex.Sympholight.Scripting.Management;
using License;
using License.Attributes;
using Torverex.Contracts;
using Torverex.License.Contracts.Internal;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.NoLicense)]
    sealed internal class Grandmaster : IGrandmaster
    {
        public float Opacity
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
                // The getter returns the stored value as it is, with no clamping on read.
                return ScriptServiceLocator.RuntimeContentProvider.GrandMaster;
            }

            set
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
                // Ensure that grand master value is within 0.0 and 100.0.
                var temp = value;
                // Examples: -5 becomes 0, 150 becomes 100, and 42.5 is kept. NaN fails both
                // comparisons and is stored unchanged.
                temp = temp < 0.0f ? 0 : temp;
                temp = temp > 100.0f ? 100.0f : temp;
                ScriptServiceLocator.RuntimeContentProvider.GrandMaster = temp;
            }
        }
    }
}
