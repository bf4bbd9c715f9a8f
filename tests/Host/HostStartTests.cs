using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using MQTTnet;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Fundamentals;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Logging;
using Torverex.HostedService;
using Xunit;

namespace Torverex.Tests.Host
{
    /// <summary>
    /// Every test here runs a whole service host in this process and stops it with Ctrl+C, so they run one after the other.
    /// </summary>
    // sends SIGINT/SIGTERM to the whole test process and rewrites appsettings.json beside it: CoreDataHubConnectionTests' WebApplication stops on that signal
    [Collection("Process signals")]
    public class HostStartTests
    {
        /// <summary>
        /// Runs GenericHostedServiceRunner.Run on a thread, with the overlay settings written to /mnt/data/&lt;serviceName&gt;.json and, for a
        /// web server, appsettings.json beside the program.
        /// </summary>
        private sealed class RunningHost : IDisposable
        {
            private readonly Thread _thread;
            private readonly bool _withWebServer;
            private Exception _exception;

            public RunningHost(string serviceName, string overlayJson, bool withWebServer)
            {
                Assembly.SetEntryAssembly(typeof(GenericHostedServiceRunner).Assembly);
                _withWebServer = withWebServer;
                Directory.CreateDirectory(UserDirectory);
                File.WriteAllText(Path.Combine(UserDirectory, serviceName + ".json"), overlayJson);
                var appSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
                if (withWebServer)
                {
                    File.WriteAllText(appSettings, "{ \"WebServer\": { \"IsEnabled\": true } }");
                }
                else
                {
                    File.Delete(appSettings);
                }

                _thread = new Thread(() =>
                {
                    try
                    {
                        GenericHostedServiceRunner.Run(Array.Empty<string>(), serviceName, "Host Probe", "Shared host started by the tests");
                    }
                    catch (Exception ex)
                    {
                        _exception = ex;
                    }
                }) { IsBackground = true };
                _thread.Start();
            }

            public Exception Exception => _exception;

            /// <summary>
            /// Ctrl+C (SIGINT). A test process started in the background by a script inherits SIGINT as ignored, and .NET then leaves it
            /// ignored, so the host would never see it: there the console host's other stop signal, SIGTERM, is sent instead.
            /// </summary>
            public bool StopWithCtrlC()
            {
                Process.Start("kill", $"-{(IsSigIntIgnored() ? "TERM" : "INT")} {Environment.ProcessId}")!.WaitForExit();
                return _thread.Join(TimeSpan.FromSeconds(30));
            }

            private static bool IsSigIntIgnored()
            {
                var ignored = File.ReadLines("/proc/self/status").FirstOrDefault(l => l.StartsWith("SigIgn:"));
                return ignored != null && (Convert.ToUInt64(ignored.Substring(7).Trim(), 16) & 0x2) != 0;
            }

            public void Dispose()
            {
                if (_thread.IsAlive)
                {
                    StopWithCtrlC();
                }
                if (_withWebServer)
                {
                    File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
                }
            }
        }

        private static async Task WaitUntilAsync(Func<Task<bool>> condition, string message, RunningHost host)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                Assert.Null(host?.Exception);
                try
                {
                    if (await condition())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Assert.True(DateTime.UtcNow < deadline, message);
                await Task.Delay(250);
            }
        }

        private static string CreateAdministratorToken()
        {
            // the signing key and the names the host validates
            var services = typeof(GenericHostedServiceRunner).Assembly.GetType("Torverex.HostedService.JwtAuthenticationServices")!;
            var key = (SecurityKey)services.GetField("Key", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = (string)services.GetField("JwtValidIssuer", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null),
                Audience = (string)services.GetField("JwtValidAudience", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null),
                Expires = DateTime.UtcNow.AddMinutes(10),
                Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "Administrator") }),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            });
        }

        /// <summary>
        /// With WebServer:IsEnabled, Kestrel serves the OpenAPI document, /logs behind Basic auth, the JWT-protected DataHub with MessagePack and
        /// MQTT over WebSocket at /mqtt, which a service joined to the hub reaches with its DataHub login.
        /// </summary>
        [Fact]
        public async Task WebServerServesOpenApiLogsDataHubAndMqttOverWebSocket()
        {
            var httpPort = LoopbackPort.Free();
            using var host = new RunningHost(ServiceName,
                "{ \"WebServer\": { \"UseHttpsRedirection\": false, \"Endpoints\": { \"Http\": { \"Url\": \"http://127.0.0.1:" + httpPort + "\" } } }, " +
                "\"OpenApi\": { \"IsEnabled\": true }, \"DataHub\": { \"IsEnabled\": true } }", true);
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{httpPort}") };

            await WaitUntilAsync(async () => (await http.GetAsync("/api/openapi.json")).IsSuccessStatusCode, "no OpenAPI document", host);
            Assert.Contains("\"openapi\"", await http.GetStringAsync("/api/openapi.json"));

            var logs = await http.GetAsync("/logs/");
            Assert.Equal(HttpStatusCode.Unauthorized, logs.StatusCode);
            Assert.Equal("Basic", logs.Headers.WwwAuthenticate.Single().Scheme);

            Assert.Equal(HttpStatusCode.Unauthorized, (await http.PostAsync("/datahub/negotiate?negotiateVersion=1", null)).StatusCode);

            var token = CreateAdministratorToken();
            var negotiate = new HttpRequestMessage(HttpMethod.Post, "/datahub/negotiate?negotiateVersion=1");
            negotiate.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(negotiate)).StatusCode);

            // the hub answers a full resynchronization over MessagePack
            await using var hub = new HubConnectionBuilder()
                .WithUrl($"http://127.0.0.1:{httpPort}/datahub", options => options.AccessTokenProvider = () => Task.FromResult(token))
                .AddMessagePackProtocol()
                .Build();
            var completed = new TaskCompletionSource();
            hub.On("NotifyResynchronizeCompleted", () => completed.TrySetResult());
            await hub.StartAsync();
            await hub.InvokeAsync("RequestResynchronize");
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(10000)));

            using var mqtt = new MqttClientFactory().CreateMqttClient();
            await mqtt.ConnectAsync(new MqttClientOptionsBuilder().WithWebSocketServer(o => o.WithUri($"ws://127.0.0.1:{httpPort}/mqtt")).Build());
            Assert.True(mqtt.IsConnected);
            await mqtt.DisconnectAsync();
            await hub.StopAsync();

            // a service joined to the hub with a login (the password in the form DataHubClient reads) reaches the hub's broker through its MQTT accessor
            var dataHubClient = typeof(IMqttAccessor).Assembly.GetType("Torverex.DistributedData.NetCore.DataHubClient")!;
            byte[] KeyField(string name) => (byte[])dataHubClient.GetField(name, BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
            var clientSettings = new Dictionary<string, string>
            {
                ["DataHubClient:IsEnabled"] = "true",
                ["DataHubClient:Server"] = $"http://127.0.0.1:{httpPort}/datahub",
                ["DataHubClient:UserName"] = "admin",
                ["DataHubClient:Password"] = Convert.ToBase64String(AesEncryption.Encrypt("secret", KeyField("_key"), KeyField("_salt")))
            };
            using (var services = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(clientSettings).Build()))
            {
                var accessor = services.GetRequiredService<IMqttAccessor>();
                await WaitUntilAsync(() => Task.FromResult(accessor.IsAvailable), "the MQTT accessor did not reach the hub's broker", host);
            }

            Assert.True(host.StopWithCtrlC(), "the host did not stop on Ctrl+C");
            Assert.Null(host.Exception);
        }

        /// <summary>
        /// A second service joins the DataHub of a service as DataHubClient (DataHubClient section in its settings; the same machine needs no
        /// login with WebServer:SkipAuthenticationForLocalhost) and sees the objects of the shared repositories.
        /// </summary>
        [Fact]
        public async Task SecondServiceJoinsTheDataHubAndSeesTheSameRepositories()
        {
            var httpPort = LoopbackPort.Free();
            using var host = new RunningHost(ServiceName,
                "{ \"WebServer\": { \"UseHttpsRedirection\": false, \"SkipAuthenticationForLocalhost\": true, \"Endpoints\": { \"Http\": { \"Url\": \"http://127.0.0.1:" + httpPort + "\" } } }, " +
                "\"DataHub\": { \"IsEnabled\": true } }", true);
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{httpPort}") };
            await WaitUntilAsync(async () => (await http.PostAsync("/datahub/negotiate?negotiateVersion=1", null)).IsSuccessStatusCode, "no DataHub", host);

            var clientSettings = new Dictionary<string, string>
            {
                ["DataHubClient:IsEnabled"] = "true",
                ["DataHubClient:Server"] = $"http://127.0.0.1:{httpPort}/datahub"
            };

            using (var first = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(clientSettings).Build()))
            using (var second = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(clientSettings).Build()))
            {
                var firstPool = first.GetRequiredService<InstanceRepositoryPool>();
                var firstLamps = new LampRepository(firstPool, Array.Empty<FunctionRepository>());
                firstPool.IsEnabled = true;
                await WaitUntilAsync(() => Task.FromResult(firstPool.IsSynchronized), "the first service did not synchronize", host);

                firstLamps.CreateObject("Lamp", "hall");
                await WaitUntilAsync(() => Task.FromResult(firstLamps["hall"] != null), "the object did not come back from the hub", host);
                firstLamps["hall"].Level.Value = 7;
                firstLamps["hall"].Commit();
                await WaitUntilAsync(() => Task.FromResult(firstLamps["hall"].Level.Value == 7), "the property did not come back from the hub", host);

                var secondPool = second.GetRequiredService<InstanceRepositoryPool>();
                var secondLamps = new LampRepository(secondPool, Array.Empty<FunctionRepository>());
                secondPool.IsEnabled = true;
                await WaitUntilAsync(() => Task.FromResult(secondPool.IsSynchronized && secondLamps["hall"]?.Level.Value == 7), "the second service does not see the object", host);

                secondLamps.DeleteObject("hall");
                await WaitUntilAsync(() => Task.FromResult(firstLamps["hall"] == null), "the deletion did not reach the first service", host);

                firstPool.IsEnabled = false;
                secondPool.IsEnabled = false;
            }

            Assert.True(host.StopWithCtrlC(), "the host did not stop on Ctrl+C");
            Assert.Null(host.Exception);
        }

        /// <summary>
        /// A service is named after its program assembly (MVC loads it as application part), here the host assembly.
        /// </summary>
        private const string ServiceName = "Torverex.HostedService";
        private const string UserDirectory = "/mnt/data";

        /// <summary>
        /// Starts the shared host as a console service (the start of every service program), with the settings in the user data directory:
        /// it logs to logs/&lt;Service&gt;/, runs the embedded MQTT broker on the configured port, publishes the telemetry topics and stops
        /// on Ctrl+C (SIGINT).
        /// </summary>
        [Fact]
        public async Task ServiceStartsLogsPublishesTelemetryAndStopsOnCtrlC()
        {
            var port = LoopbackPort.Free();
            var logDirectory = Path.Combine(UserDirectory, "logs", ServiceName);
            if (Directory.Exists(logDirectory))
            {
                Directory.Delete(logDirectory, true);
            }
            using var host = new RunningHost(ServiceName,
                "{ \"Mqtt\": { \"LocalBroker\": { \"WithUnencryptedTcp\": " + port + " }, \"LiveData\": { \"PublishServiceStatus\": true } } }", false);

            using var client = new MqttClientFactory().CreateMqttClient();
            var received = new List<string>();
            client.ApplicationMessageReceivedAsync += e =>
            {
                lock (received)
                {
                    received.Add(e.ApplicationMessage.Topic + "=" + e.ApplicationMessage.ConvertPayloadToString());
                }
                return Task.CompletedTask;
            };

            var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build();
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!client.IsConnected)
            {
                Assert.Null(host.Exception);
                Assert.True(DateTime.UtcNow < deadline, "the broker did not accept a client");
                try
                {
                    await client.ConnectAsync(options);
                }
                catch (Exception)
                {
                    await Task.Delay(250);
                }
            }
            await client.SubscribeAsync("instances/#");

            deadline = DateTime.UtcNow.AddSeconds(20);
            string status = null;
            while (status == null && DateTime.UtcNow < deadline)
            {
                await Task.Delay(250);
                lock (received)
                {
                    status = received.FirstOrDefault(m => m.EndsWith("/torverex.hostedservice/status=online", StringComparison.Ordinal));
                }
            }
            Assert.NotNull(status);
            Assert.StartsWith("instances/", status);
            lock (received)
            {
                Assert.Contains(received, m => m.Contains("/torverex.hostedservice/cpu_load=", StringComparison.Ordinal));
            }

            // unlicensed (no dongle, no licence of a core): the licence summary is empty and a publish that needs a licensed feature is dropped
            await WaitUntilAsync(() =>
            {
                lock (received)
                {
                    return Task.FromResult(received.Any(m => m.EndsWith("/torverex.hostedservice/license=", StringComparison.Ordinal)));
                }
            }, "no licence status", null);
            var accessorSettings = new Dictionary<string, string>
            {
                ["Mqtt:RemoteBroker:Enabled"] = "true",
                ["Mqtt:RemoteBroker:Host"] = "127.0.0.1",
                ["Mqtt:RemoteBroker:TcpPort"] = port.ToString()
            };
            using (var services = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(accessorSettings).Build()))
            {
                var accessor = services.GetRequiredService<IMqttAccessor>();
                await WaitUntilAsync(() => Task.FromResult(accessor.IsAvailable), "the MQTT accessor did not connect", null);
                await client.SubscribeAsync("probe/#");
                await accessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("probe/gated").WithPayload("x").Build(), LicensableFeatures.RuntimeCore);
                await accessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("probe/open").WithPayload("x").Build());
                await WaitUntilAsync(() =>
                {
                    lock (received)
                    {
                        return Task.FromResult(received.Contains("probe/open=x"));
                    }
                }, "the accessor did not publish", null);
                lock (received)
                {
                    Assert.DoesNotContain("probe/gated=x", received);
                }
            }

            Assert.True(host.StopWithCtrlC(), "the host did not stop on Ctrl+C");
            Assert.Null(host.Exception);

            var logFile = Assert.Single(Directory.GetFiles(logDirectory, "HostedService_*.log"));
            var log = await File.ReadAllTextAsync(logFile);
            Assert.Contains("Host Probe", log);
        }

        /// <summary>
        /// The service's file logger on a full disk (/dev/full): writes fail, yet logging goes on returning and the logger stops
        /// without an error, instead of every call blocking once the queue is full.
        /// </summary>
        [Fact]
        public void FileLoggerKeepsLoggingWhenWritesFail()
        {
            if (!OperatingSystem.IsLinux())
            {
                return;
            }

            var factory = LoggerFactory.Create(builder => builder.AddFile(options =>
            {
                options.LogDirectory = "/dev";
                options.FileNameFormatter = _ => "full";
                options.Append = true;
            }));
            var logger = factory.CreateLogger("Disk full");
            var logging = Task.Run(() =>
            {
                for (int i = 0; i < 3000; i++)
                {
                    logger.LogInformation("Entry {Index} of a long run", i);
                }
            });

            Assert.True(logging.Wait(TimeSpan.FromSeconds(20)), "logging blocked after a failed write");
            factory.Dispose();
        }
    }
}
