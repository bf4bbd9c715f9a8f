using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi;
using SympholightCore.Http.WebUi.Modules;
using Xunit;
using FileSystemHandler = SympholightCore.Http.FileSystemHandler.FileSystemHandler;

namespace Torverex.Tests.Core
{
    public class HttpServerTests : IDisposable
    {
        private readonly string _root;
        private readonly SympholightConfiguration _configuration;
        private readonly UserAuthorization _authorization;
        private readonly HttpServer _server;
        private readonly HttpClient _client;

        public HttpServerTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "httptest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_root, "logs"));
            File.WriteAllText(Path.Combine(_root, "logs", "Sympholight.log"), "first log line");

            _configuration = new SympholightConfiguration();
            _authorization = new UserAuthorization(_configuration);
            int port = LoopbackPort.Free();
            _configuration.WebserverIpAddress = "127.0.0.1";
            _configuration.WebserverPort = port;
            _server = new HttpServer(_authorization) { NetworkInterface = "127.0.0.1", Port = port };
            _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) };
            _client.DefaultRequestHeaders.ConnectionClose = true;
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            Directory.Delete(_root, true);
        }

        private void SetPassword(string user, string password)
        {
            _configuration.Username = user;
            _configuration.Password = _authorization.CalculatePasswordHash(password);
            _server.AddUser(user, _configuration.Password);
        }

        private HttpRequestMessage Get(string url, string user = null, string password = null)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
            if (user != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            }
            return request;
        }

        [Fact]
        public void Logs_Are_Listed_And_Served_Only_With_The_Right_Password()
        {
            SetPassword("admin", "secret");
            _server.AddHandler(new FileSystemHandler(Path.Combine(_root, "logs"), "/logs/", true, true, "application/octet-stream"));
            _server.Start();

            Assert.Equal(HttpStatusCode.Unauthorized, _client.Send(Get("logs/")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, _client.Send(Get("logs/", "admin", "wrong")).StatusCode);

            var listing = _client.Send(Get("logs/", "admin", "secret"));
            Assert.Equal(HttpStatusCode.OK, listing.StatusCode);
            Assert.Contains("Sympholight.log", listing.Content.ReadAsStringAsync().Result);

            var file = _client.Send(Get("logs/Sympholight.log", "admin", "secret"));
            Assert.Equal("first log line", file.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.Forbidden, _client.Send(Get("logs/..%2F..%2Fetc%2Fpasswd", "admin", "secret")).StatusCode);
        }

        [Fact]
        public void Unknown_Url_Without_Handler_Is_Not_Implemented()
        {
            _server.Start();
            Assert.Equal(HttpStatusCode.NotImplemented, _client.Send(Get("nothing/here")).StatusCode);
        }

        [Fact]
        public void Post_Without_A_Length_Is_Refused_And_The_Server_Goes_On()
        {
            _server.AddHandler(new FileSystemHandler(Path.Combine(_root, "logs"), "/logs/", false, true, "application/octet-stream"));
            _server.Start();

            // The listener answers such a request itself; the server (and the process) must not fall over its closed response.
            using (var socket = new TcpClient())
            {
                socket.ReceiveTimeout = 10000;
                socket.Connect(IPAddress.Loopback, _configuration.WebserverPort);
                var stream = socket.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("POST /logs/ HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                var buffer = new byte[512];
                Assert.StartsWith("HTTP/1.1 411", Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            }

            Assert.Equal(HttpStatusCode.OK, _client.Send(Get("logs/Sympholight.log")).StatusCode);
        }

        private sealed class Engine : Torverex.Contracts.Internal.Engine.IEngineCoreInternal
        {
            public event EventHandler Started { add { } remove { } }
            public event EventHandler Failed { add { } remove { } }
            public event EventHandler RecurringErrorOccurred { add { } remove { } }
            public Torverex.Contracts.Internal.Engine.EngineState State => Torverex.Contracts.Internal.Engine.EngineState.Halted;
            public long UpdateInterval { get; set; }
            public byte MaximumEngineFps => 60;
            public byte DefaultEngineFps => 30;
            public float Fps => 0;
            public long StartTime => 0;
            public long Position => 0;
            public bool UnloadShowOnError => false;
        }

        [Fact]
        public void WebUi_Main_Settings_Are_Applied_And_Saved_Where_The_Builder_Loads_Them()
        {
            var pathHelper = new PathHelper(_root, _root, _root);
            string settingsFile = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CoreSettings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            var engine = new Engine();
            var webUi = new AdministrativeWebUi(null);
            var settingsMenu = new MenuEntry("Settings", "settings", false);
            settingsMenu.RegisterModule(new MainSettingsModule(_configuration, pathHelper, engine, null, null));
            webUi.RegisterMenu(settingsMenu);
            _server.AddHandler(webUi);
            _server.Start();

            var page = _client.Send(Get("webui/settings"));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("name=\"autoSaveInterval\"", page.Content.ReadAsStringAsync().Result);

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "settingsId", "mainSettings" },
                { "deviceName", "Stage core" },
                { "engineFps", "25" },
                { "autoRestoreShow", "on" },
                { "autoSaveInterval", "3" },
                { "maximumLogFileAge", "30" }
            });
            string answerText = _client.PostAsync("webui/settings", form).Result.Content.ReadAsStringAsync().Result;
            Assert.True(answerText.Contains("The settings have been applied."), answerText);
            Assert.Equal(40000, engine.UpdateInterval);

            SympholightConfiguration loaded;
            using (var stream = File.OpenRead(settingsFile))
            {
                loaded = SympholightConfiguration.FromXml(stream);
            }
            Assert.Equal("Stage core", loaded.Name);
            Assert.Equal(3, loaded.AutoSaveInterval);
            Assert.True(loaded.IsAutoRestoreProjectEnabled);

            var bad = new FormUrlEncodedContent(new Dictionary<string, string> { { "settingsId", "mainSettings" }, { "engineFps", "0" }, { "autoSaveInterval", "3" }, { "maximumLogFileAge", "30" } });
            Assert.Contains("out of range", _client.PostAsync("webui/settings", bad).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("Stage core", _configuration.Name);
        }

        [Fact]
        public void WebUi_Server_Settings_Change_Is_Applied_And_Saved()
        {
            var pathHelper = new PathHelper(_root, _root, _root);
            string settingsFile = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CoreSettings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            var webUi = new AdministrativeWebUi(null);
            var settingsMenu = new MenuEntry("Settings", "settings", false);
            settingsMenu.RegisterModule(new ServerSettingsModule(_configuration, pathHelper, _authorization));
            webUi.RegisterMenu(settingsMenu);
            _server.AddHandler(webUi);
            _server.Start();

            var page = _client.Send(Get("webui/settings"));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("name=\"webServerPort\" value=\"" + _configuration.WebserverPort + "\"", page.Content.ReadAsStringAsync().Result);

            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "settingsId", "serverSettings" },
                { "webServerPort", _configuration.WebserverPort.ToString() },
                { "configUser", "operator" },
                { "configPassword", "pa55" },
                { "configPasswordConfirm", "pa55" }
            });
            var answer = _client.PostAsync("webui/settings", form).Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            string answerText = answer.Content.ReadAsStringAsync().Result;
            Assert.True(answerText.Contains("The settings have been applied."), answerText);

            Assert.Equal("operator", _configuration.Username);
            Assert.True(_authorization.VerifyCredentials("operator", "pa55"));
            string saved = File.ReadAllText(settingsFile);
            Assert.Contains("operator", saved);

            // The server takes the new login two seconds after the answer: then the settings need it.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (_client.Send(Get("webui/settings")).StatusCode != HttpStatusCode.Unauthorized && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(200);
            }
            Assert.Equal(HttpStatusCode.Unauthorized, _client.Send(Get("webui/settings")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, _client.Send(Get("webui/settings", "operator", "pa55")).StatusCode);
        }

        [Fact]
        public void WebUi_Page_Needing_A_Login_Is_Closed_Until_A_Password_Is_Set()
        {
            var pathHelper = new PathHelper(_root, _root, _root);
            var webUi = new AdministrativeWebUi(null);
            var protectedMenu = new MenuEntry("Network", "network", true);
            protectedMenu.RegisterModule(new SACNSettingsModule(_configuration, pathHelper));
            webUi.RegisterMenu(protectedMenu);
            _server.AddHandler(webUi);
            _server.Start();

            var closed = _client.Send(Get("webui/network"));
            Assert.Equal(HttpStatusCode.Forbidden, closed.StatusCode);
            Assert.DoesNotContain("sacnEnabled", closed.Content.ReadAsStringAsync().Result);

            SetPassword("admin", "secret");
            var open = _client.Send(Get("webui/network", "admin", "secret"));
            Assert.Equal(HttpStatusCode.OK, open.StatusCode);
            Assert.Contains("name=\"sacnEnabled\"", open.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void WebUi_Unknown_Module_Gives_404_Page()
        {
            var webUi = new AdministrativeWebUi(null);
            webUi.RegisterMenu(new MenuEntry("Dashboard", string.Empty, false));
            _server.AddHandler(webUi);
            _server.Start();

            var answer = _client.Send(Get("webui/nosuchmenu"));
            Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
            Assert.Contains("The specified module was not found on this server.", answer.Content.ReadAsStringAsync().Result);
        }
    }
}
