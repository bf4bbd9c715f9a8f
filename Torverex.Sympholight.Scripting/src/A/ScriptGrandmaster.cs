/*
 * Lets scripts read and set the runtime grand master level as Opacity. Both the getter and the
 * setter first run the license check.
 */
namespace A {
    using License.Attributes;
    using License.Contracts;
    using Torverex.Contracts;
    
    [ScriptLicense(License.LicenseOptions.BuildIn)]
    internal sealed class ScriptGrandmaster : IGrandmaster {

        public ScriptGrandmaster() {
        }
        
        public float Opacity {
            get {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // Returned exactly as the runtime provider holds it, without clamping.
                return ScriptServiceLocator.RuntimeContentProvider.GrandMaster;
            }
            set {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // Clamps the value to 0 to 100 before storing it. For example, -5 becomes 0, 150
                // becomes 100 and 42.5 is kept. NaN fails both comparisons and is passed through
                // unchanged.
                float correctValue = value;
                correctValue = (correctValue < 0 ? 0 : correctValue);
                correctValue = (correctValue > 100 ? 100 : correctValue);
                ScriptServiceLocator.RuntimeContentProvider.GrandMaster = correctValue;
            }
        }
    }
}
