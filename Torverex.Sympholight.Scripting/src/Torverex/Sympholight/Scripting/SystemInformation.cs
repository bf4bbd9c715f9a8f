/*
 * Exposes host system details to scripts through the ISystemInformation contract. Each getter
 * first calls CheckMethodLicense with the licence area and its own accessor's MethodBase, then
 * returns the matching value from ScriptServiceLocator.SystemInformation. Nothing is cached, so
 * each read queries the host again and reflects the current state. Nullable values such as CpuLoad
 * come back null exactly when the host returns null.
 */
using System;

using Autofac;

using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.License.Contracts.Internal;

using System.Reflection;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class SystemInformation : Torverex.Contracts.ISystemInformation
    {
        internal SystemInformation()
        {
        }

        public string Name
        {
            get
            {
                // Inside a property getter, GetCurrentMethod returns that accessor (get_Name
                // here), so each property is licensed under its own accessor rather than under the
                // class.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.Name;
            }
        }

        public string HardwareDescription
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.HardwareDescription;
            }
        }

        public string SystemVersion
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.SystemVersion;
            }
        }

        public float EngineFps
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // A frame rate is read fresh from the host on every access, so two reads in a row
                // can differ.
                return ScriptServiceLocator.SystemInformation.EngineFps;
            }
        }

        public long LatePacketsCount
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.LatePacketsCount;
            }
        }

        public double? CpuLoad
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // Null from the host passes straight through; the value is not defaulted or
                // converted.
                return ScriptServiceLocator.SystemInformation.CpuLoad;
            }
        }

        public double? MemoryUsage
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.MemoryUsage;
            }
        }

        public double? MemoryTotal
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.MemoryTotal;
            }
        }

        public TimeSpan SystemUpTime
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                // Both the licence check and the host read run on each access, so a script polling
                // uptime pays for both every time.
                return ScriptServiceLocator.SystemInformation.SystemUpTime;
            }
        }

        public int UsedDiskSpace
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.UsedDiskSpace;
            }
        }

        public string AvailableDiskSpaceDescription
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.AvailableDiskSpaceDescription;
            }
        }
    }


}
