/*
 * Lets scripts find controllers by display name, IP, id or type, or list them all. Each method
 * first runs the license check, then queries ScriptServiceLocator.ControllerInfos. The single-item
 * lookups wrap a hit in ScriptControllerInfo and throw ControllerInfoNotFoundException on a miss,
 * so they never return null. GetControllerInfos wraps every element, while
 * GetControllerInfosByType returns the provider's array as is.
 */
namespace A {
    using Autofac;
    using License.Attributes;
    using License.Contracts;
    using Torverex.Contracts;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Providers;
    using System;
    using System.Collections.Generic;
    
    [ScriptLicense(License.LicenseOptions.BuildIn)]
    internal sealed class ScriptControllerInfos : IControllerInfos {
        
        public ScriptControllerInfos() {
        }
        
        public IControllerInfo GetControllerInfoByDisplayName(string displayName) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfos.GetControllerInfoByDisplayName(displayName);
            // A non-null result is wrapped, so scripts receive ScriptControllerInfo and not the
            // provider's object.
            if (object.ReferenceEquals(controllerInfo, null) == false) {
                return new ScriptControllerInfo(controllerInfo);
            }
            // The message is built from two fixed parts around the requested display name.
            throw new ControllerInfoNotFoundException((((EME.H(534) + displayName) + EME.H(605))));
        }
        
        public IControllerInfo GetControllerInfoByIp(string ip) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // The IP is passed through as a string. Parsing and matching are left to the provider.
            IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfos.GetControllerInfoByIp(ip);
            if (object.ReferenceEquals(controllerInfo, null) == false) {
                return new ScriptControllerInfo(controllerInfo);
            }
            throw new ControllerInfoNotFoundException((((EME.H(646) + ip) + EME.H(605))));
        }
        
        public IControllerInfo GetControllerInfoById(Guid id) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IControllerInfo controllerInfo = ScriptServiceLocator.ControllerInfos.GetControllerInfoById(id);
            if (object.ReferenceEquals(controllerInfo, null) == false) {
                return new ScriptControllerInfo(controllerInfo);
            }
            // The message comes from a format string with the id filled in.
            throw new ControllerInfoNotFoundException(string.Format(EME.H(713), id));
        }
        
        public IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter) {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // Unlike the other queries, the result is not wrapped in ScriptControllerInfo.
            return ScriptServiceLocator.ControllerInfos.GetControllerInfosByType(controllerTypeFilter);
        }
        
        public IControllerInfo[] GetControllerInfos() {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IList<IControllerInfo> controllerInfos = ScriptServiceLocator.ControllerInfos.GetControllerInfos();
            // The array is sized from the list's Count, so an empty list yields a zero-length
            // array.
            IControllerInfo[] clonedControllerInfos = new IControllerInfo[controllerInfos.Count];
            for (int i = 0; (i < controllerInfos.Count); i = (i + 1)) {
                // Each element is wrapped. A null element would make the ScriptControllerInfo
                // constructor throw ArgumentNullException.
                clonedControllerInfos[i] = new ScriptControllerInfo(controllerInfos[i]);
            }
            return clonedControllerInfos;
        }
    }
}
