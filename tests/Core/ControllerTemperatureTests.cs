using System;
using System.Runtime.InteropServices;
using SympholightCore.Controllers.Temperature;
using Xunit;

namespace Torverex.Tests.Core
{
    public class ControllerTemperatureTests
    {
        /// <summary>
        /// The libsensors reader binds to the library Debian's libsensors5 installs: on a Linux host
        /// that has it, building, asking and disposing the reader reaches the library without a
        /// DllNotFoundException (the core's start resolves this reader).
        /// </summary>
        [Fact]
        public void SensorReader_Binds_To_Installed_Libsensors()
        {
            if (!OperatingSystem.IsLinux() || !NativeLibrary.TryLoad("libsensors.so.5", out IntPtr handle))
            {
                return;
            }
            NativeLibrary.Free(handle);

            using (var reader = new LinuxTemperatureSensorReader())
            {
                Assert.NotNull(reader.GetAvailableSensorLocations());
            }
        }
    }
}
