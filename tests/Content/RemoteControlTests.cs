using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi;
using SympholightCore.Http.WebUi.Modules;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Content
{
    /// <summary>
    /// The web UI's remote control lists the objects with callable content methods and calls one from the URL.
    /// </summary>
    public class RemoteControlTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly HttpClient _client;

        public RemoteControlTests()
        {
            var configuration = new SympholightConfiguration();
            int port = LoopbackPort.Free();
            _server = new HttpServer(new UserAuthorization(configuration)) { NetworkInterface = "127.0.0.1", Port = port };
            _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) };
            _client.DefaultRequestHeaders.ConnectionClose = true;
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        [Fact]
        public void Method_Is_Called_From_The_Url_And_A_Bad_Argument_Is_Reported()
        {
            var runtime = new RuntimeContent();
            runtime.Register(new ContentMethodTests.CounterFactory());
            var spec = new DesignTimeContent("Show").CreateObject(ContentMethodTests.CounterType);
            spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Counter1");
            var counter = (ContentMethodTests.Counter)runtime.Create(spec);
            var webUi = new AdministrativeWebUi(null);
            var menu = new MenuEntry("Remote Control", "remoteControl", false);
            menu.RegisterModule(new RemoteControlModule(runtime));
            webUi.RegisterMenu(menu);
            _server.AddHandler(webUi);
            _server.Start();

            var answer = _client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "webui/remoteControl/Counter1/Increase?Amount=5"));
            string page = answer.Content.ReadAsStringAsync().Result;

            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.True(page.Contains("has been successfully executed"), page);
            Assert.Contains("Counter1", page);
            Assert.DoesNotContain("/Add\"", page);
            Assert.Equal(5, counter.Count);

            page = _client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "webui/remoteControl/Counter1/Increase?Amount=-2")).Content.ReadAsStringAsync().Result;
            Assert.True(page.Contains("Failed to execeute method Increase"), page);
            Assert.Equal(HttpStatusCode.Forbidden, _client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "webui/remoteControl/Counter1/Add?Amount=1")).StatusCode);
            Assert.Equal(5, counter.Count);
        }
    }
}
