using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Reflection;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Modules;
using Torverex.Contracts.Internal;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The web UI's network settings page, posted through the core's own web server on loopback:
    /// the posted mode, address and mask reach the platform as the settings of the named port.
    /// </summary>
    public sealed class NetworkSettingsModuleTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly int _port;

        public NetworkSettingsModuleTests()
        {
            _port = LoopbackPort.Free();
            _server = new HttpServer(new UserAuthorization(new SympholightConfiguration())) { NetworkInterface = "127.0.0.1", Port = _port };
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>Records what the page applies; the port list is empty.</summary>
        public class RecordingPlatform : DispatchProxy
        {
            public readonly List<(string Name, INetworkPortSettings Settings)> Applied = new List<(string, INetworkPortSettings)>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "ApplyNetworkSettings":
                        Applied.Add(((string)args[0], (INetworkPortSettings)args[1]));
                        return null;
                    case "get_NetworkSettings":
                        return new Dictionary<string, INetworkPortSettings>();
                    default:
                        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
                }
            }
        }

        /// <summary>Hands the posted form to the page the way the web UI does.</summary>
        private sealed class PageHandler : IHttpRequestHandler
        {
            private readonly NetworkSettingsModule _module;

            public PageHandler(NetworkSettingsModule module)
            {
                _module = module;
            }

            public string Key => "/net/";

            public bool RequiresAuthentication(HttpServer server, string url) => false;

            public void Handle(HttpContext context)
            {
                NameValueCollection form;
                using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                {
                    form = System.Web.HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
                var results = _module.Handle(context, null, "/", false, form);
                context.SendAndClose(results.Length.ToString(), "text/plain");
            }
        }

        private void Post(string mode)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["netConfig"] = mode,
                    ["ipAddress"] = "192.168.5.20",
                    ["subnetMask"] = "255.255.255.0",
                    ["networkId"] = "eth0",
                });
                var response = client.PostAsync($"http://127.0.0.1:{_port}/net/", content).GetAwaiter().GetResult();
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
        }

        [Fact]
        public void Posted_Settings_Are_Applied_With_The_Chosen_Mode()
        {
            var platform = DispatchProxy.Create<IPlatformFeatures, RecordingPlatform>();
            var recorder = (RecordingPlatform)(object)platform;
            _server.AddHandler(new PageHandler(new NetworkSettingsModule(platform)));
            _server.Start();

            Post("Automatic DHCP Client or Server");
            Post("Static");

            Assert.Equal(2, recorder.Applied.Count);
            Assert.Equal("eth0", recorder.Applied[0].Name);
            Assert.Equal(NetworkPortConfiguration.AutoDhcp, recorder.Applied[0].Settings.Configuration);
            Assert.Equal(NetworkPortConfiguration.Static, recorder.Applied[1].Settings.Configuration);
            Assert.Equal(IPAddress.Parse("192.168.5.20"), recorder.Applied[1].Settings.IpAddress.ManagedAddress);
        }

        [Fact]
        public void Unknown_Mode_Applies_Nothing()
        {
            var platform = DispatchProxy.Create<IPlatformFeatures, RecordingPlatform>();
            _server.AddHandler(new PageHandler(new NetworkSettingsModule(platform)));
            _server.Start();

            Post("Carrier pigeon");

            Assert.Empty(((RecordingPlatform)(object)platform).Applied);
        }
    }
}
