using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using A;
using SympholightCore.AppConfiguration;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.RemoteControl;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Two Sympholight instances, each with its own remote instance manager, see each other as
    /// peers; every message goes through its datagram and the ENet parser to the other instance's
    /// manager, as the live Sympholight interface hands received messages on.
    /// </summary>
    [Collection("IoC")]
    public class RemoteInstanceTests : IDisposable
    {
        private readonly List<IENet2Message> _sentByHost = new List<IENet2Message>();
        private readonly Instance _client;
        private readonly Instance _host;
        private readonly ILiveENet2InterfaceSympholight _hostSeenByClient;
        private Action<IENet2Message> _onTheWayToHost = m => { };

        public RemoteInstanceTests()
        {
            IoC.BootstrapApplication();
            _client = new Instance(null);
            _host = new Instance(new PlatformStandIn());
            ILiveENet2InterfaceSympholight clientSeenByHost = null;
            _hostSeenByClient = PeerStandIn.Create(_host.Id, "host", m =>
            {
                _onTheWayToHost(m);
                Deliver(m, _host, clientSeenByHost);
            });
            clientSeenByHost = PeerStandIn.Create(_client.Id, "client", m =>
            {
                _sentByHost.Add(m);
                Deliver(m, _client, _hostSeenByClient);
            });
        }

        public void Dispose()
        {
            IoC.Dispose();
        }

        [Fact]
        public void AnUnlicensedHostAnswersALicenceShareRequestWithoutSharingAnything()
        {
            IRemoteControlClient client = _client.Manager.GetRemoteControl(_hostSeenByClient);
            int changes = 0;
            client.ShareLicenseChanged += (s, e) => changes++;

            client.SendShareLicenseRequest();

            // The host answered the signed request, with no licence level and no credits.
            var response = Assert.IsType<ENetSympholightShareLicenseResponseWithCredits>(_sentByHost.FindLast(m => m is ENetSympholightShareLicenseResponse));
            Assert.Equal(ENetSympholightCommandResult.Ok, response.Result);
            Assert.Equal((int)LicenseLevel.NotLicensed, response.LicenseLevel);
            Assert.Equal(0, response.DmxCredits);
            Assert.Equal(1, changes);
            // The client took nothing over.
            Assert.False(client.IsCurrentlySharingLicense);
            Assert.NotSame(client, IoC.Get<ISharedLicensingService>().GetCurrentSharingSource());
        }

        [Fact]
        public void ALicenceShareRequestWhoseLevelWasChangedOnTheWayIsDenied()
        {
            IRemoteControlClient client = _client.Manager.GetRemoteControl(_hostSeenByClient);
            int failed = 0;
            client.LoginFailed += (s, e) => failed++;
            _onTheWayToHost = m =>
            {
                if (m is ENetSympholightShareLicenseRequest request)
                {
                    request.LicenseLevel = (int)LicenseLevel.FullLicense;
                }
            };

            client.SendShareLicenseRequest();

            var response = Assert.IsType<ENetSympholightShareLicenseResponseWithCredits>(_sentByHost.FindLast(m => m is ENetSympholightShareLicenseResponse));
            Assert.Equal(ENetSympholightCommandResult.Denied, response.Result);
            Assert.Equal(1, failed);
            Assert.Null(IoC.Get<ISharedLicensingService>().GetCurrentSharingSource());
        }

        [Fact]
        public void ARestartCommandReachesTheHostOnlyWithTheRightPassword()
        {
            _host.Configuration.Password = Convert.ToBase64String(_host.Authorization.GetPasswordHash("secret"));
            IRemoteControlClient client = _client.Manager.GetRemoteControl(_hostSeenByClient);
            int failed = 0;
            int succeeded = 0;
            client.LoginFailed += (s, e) => failed++;
            client.LoginSucceeded += (s, e) => succeeded++;

            client.SendRestartCommand();

            Assert.Equal(0, _host.Platform.Restarts);
            Assert.Equal(1, failed);
            var denied = Assert.IsType<ENetSympholightCommandResponse>(_sentByHost.FindLast(m => m is ENetSympholightCommandResponse));
            Assert.Equal(MessageLayer2Sympholight.RestartCommand, denied.CommandMessageType);
            Assert.Equal(ENetSympholightCommandResult.Denied, denied.Status);

            client.SetPassword("secret");

            Assert.Equal(1, _host.Platform.Restarts);
            Assert.Equal(1, succeeded);
            var ok = Assert.IsType<ENetSympholightCommandResponse>(_sentByHost.FindLast(m => m is ENetSympholightCommandResponse));
            Assert.Equal(ENetSympholightCommandResult.Ok, ok.Status);
        }

        private static void Deliver(IENet2Message message, Instance receiver, ILiveENet2InterfaceSympholight sender)
        {
            byte[] data = ((ENet2Message)message).ToByteArray();
            receiver.Manager.HandleIncomingMessage(sender, ENet2MessageParser.Parse(data, data.Length));
        }

        private sealed class Instance
        {
            internal Instance(PlatformStandIn platform)
            {
                Configuration = new SympholightConfiguration { InstanceId = Guid.NewGuid() };
                Authorization = new UserAuthorization(Configuration);
                Configuration.Password = Convert.ToBase64String(Authorization.GetPasswordHash(string.Empty));
                Platform = platform;
                IPlatformFeatures features = platform == null ? null : PlatformStandIn.Create(platform);
                Manager = new RemoteInstanceManager(Configuration, null, null, features, null, null, null, Authorization);
            }

            internal Guid Id => Configuration.InstanceId;

            internal SympholightConfiguration Configuration { get; }

            internal UserAuthorization Authorization { get; }

            internal PlatformStandIn Platform { get; }

            internal RemoteInstanceManager Manager { get; }
        }

        /// <summary>
        /// Stands in for the platform of the host: it can restart and counts the restarts.
        /// </summary>
        public class PlatformStandIn : DispatchProxy
        {
            internal int Restarts;

            private PlatformStandIn _state;

            internal static IPlatformFeatures Create(PlatformStandIn state)
            {
                IPlatformFeatures proxy = Create<IPlatformFeatures, PlatformStandIn>();
                ((PlatformStandIn)(object)proxy)._state = state;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_CanRestart":
                        return true;
                    case "Restart":
                        _state.Restarts++;
                        return null;
                }

                return Default(targetMethod.ReturnType);
            }
        }

        /// <summary>
        /// Stands in for the live interface of the other instance and its network device: what the
        /// device sends goes to the given delivery.
        /// </summary>
        public class PeerStandIn : DispatchProxy
        {
            private Guid _identifier;
            private string _name;
            private object _device;
            private Action<IENet2Message> _deliver;

            internal static ILiveENet2InterfaceSympholight Create(Guid identifier, string name, Action<IENet2Message> deliver)
            {
                ILiveENet2InterfaceSympholight peer = Create<ILiveENet2InterfaceSympholight, PeerStandIn>();
                IRemoteENet2Device device = Create<IRemoteENet2Device, PeerStandIn>();
                ((PeerStandIn)(object)device)._deliver = deliver;
                var state = (PeerStandIn)(object)peer;
                state._identifier = identifier;
                state._name = name;
                state._device = device;
                return peer;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_Identifier":
                        return _identifier;
                    case "get_Name":
                        return _name;
                    case "get_Device":
                        return _device;
                    case "get_IpAddress":
                        return IPAddress.Loopback;
                    case "SendMessage":
                        _deliver((IENet2Message)args[0]);
                        return true;
                }

                return Default(targetMethod.ReturnType);
            }
        }

        private static object Default(Type type)
        {
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
