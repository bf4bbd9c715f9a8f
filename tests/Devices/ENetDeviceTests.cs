using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Torverex.Contracts.Devices;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.DeviceManagement;
using Xunit;
using ProtocolRunlevel = Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetRunlevel;

namespace Torverex.Tests.Devices
{
    public class ENetDeviceTests : IDisposable
    {
        /// <summary>Records every call made on the proxied interface.</summary>
        public class CallRecorder : DispatchProxy
        {
            public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod.Name, args));
                var rt = targetMethod.ReturnType;
                return rt.IsValueType && rt != typeof(void) ? Activator.CreateInstance(rt) : null;
            }
        }

        private readonly string _file = Path.Combine(Path.GetTempPath(), "enetdevice_" + Guid.NewGuid().ToString("N") + ".bin");
        private readonly IManagedENetInterface _eNet = DispatchProxy.Create<IManagedENetInterface, CallRecorder>();
        private readonly ENetDevice _device;

        public ENetDeviceTests()
        {
            File.WriteAllBytes(_file, new byte[] { 1, 2, 3 });
            _device = new ENetDevice(_eNet, DispatchProxy.Create<IControllerInfo, CallRecorder>());
        }

        public void Dispose() => File.Delete(_file);

        private (string Name, object[] Args) LastUpload()
        {
            var calls = ((CallRecorder)(object)_eNet).Calls;
            Assert.Single(calls);
            Assert.Equal(nameof(IManagedENetInterface.EnqueueFileUpload), calls[0].Name);
            return calls[0];
        }

        [Fact]
        public void UpdateFirmware_UploadsFileUnderRecoveryNameInBootloader()
        {
            _device.UpdateFirmware(_file);

            var args = LastUpload().Args;
            Assert.Equal(Path.GetFileName(_file), args[1]);
            Assert.Equal(ENetFileUpdateConstants.RecoveryFirmwareFileName, args[2]);
            Assert.Equal(ProtocolRunlevel.Bootloader, args[3]);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])args[5]);
        }

        [Fact]
        public void UploadFile_MapsApplicationRunlevel()
        {
            _device.UploadFile(_file, "target.cfg", ENetRunlevel.Application, false);

            var args = LastUpload().Args;
            Assert.Equal("target.cfg", args[2]);
            Assert.Equal(ProtocolRunlevel.Application, args[3]);
            Assert.Equal(false, args[4]);
        }

        [Fact]
        public void UploadFile_MissingFileOrTarget_Throws()
        {
            Assert.Throws<FileNotFoundException>(() => _device.UploadFile(_file + ".missing", "t", ENetRunlevel.Application, true));
            Assert.Throws<ArgumentException>(() => _device.UploadFile(_file, "", ENetRunlevel.Application, true));
            Assert.Empty(((CallRecorder)(object)_eNet).Calls);
        }
    }
}
