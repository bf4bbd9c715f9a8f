using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Autofac;
using SympholightCore.AppConfiguration;
using SympholightCore.Backup;
using SympholightCore.Http.ActionPadHandler;
using SympholightCore.Http.Core;
using SympholightCore.Utils;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Tests.CoreDevices;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The show upload to another controller (the backup's transfer) and the first ActionPad
    /// address, against the core's own web server on loopback.
    /// </summary>
    public sealed class ShowTransferAndActionPadTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ShowTransferTests_" + Guid.NewGuid().ToString("N"));
        private readonly SympholightConfiguration _configuration = new SympholightConfiguration();
        private readonly UserAuthorization _authorization;
        private readonly HttpServer _server;
        private readonly int _port;

        public ShowTransferAndActionPadTests()
        {
            Directory.CreateDirectory(_root);
            _authorization = new UserAuthorization(_configuration);
            _port = LoopbackPort.Free();
            _server = new HttpServer(_authorization) { NetworkInterface = "127.0.0.1", Port = _port };
            _configuration.Password = _authorization.CalculatePasswordHash("secret");
            _server.AddUser("admin", _configuration.Password);
        }

        public void Dispose()
        {
            _server.Dispose();
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        /// <summary>Receives an upload the way the show upload handler does.</summary>
        private sealed class ReceivingHandler : IHttpRequestHandler
        {
            public string Route;
            public string FileName;
            public byte[] Data;

            public string Key => "/ShowUpload/";

            public bool RequiresAuthentication(HttpServer server, string url) => true;

            public void Handle(HttpContext context)
            {
                Route = context.Request.Url.AbsolutePath.Substring(Key.Length);
                using (var stream = new MemoryStream())
                {
                    context.ReceiveFile(stream, long.MaxValue, out FileName);
                    Data = stream.ToArray();
                }
                context.SendAndClose("Project file stored for backup", "text/plain");
            }
        }

        private sealed class DirectTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        public class NoShowFileManager : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        private ShowFileTransferUtil CreateTransfer() =>
            new ShowFileTransferUtil(new DirectTarget(), DispatchProxy.Create<IShowFileManager, NoShowFileManager>(), null);

        [Fact]
        public void Show_File_Is_Uploaded_With_Basic_Login_To_The_Backup_Route()
        {
            var handler = new ReceivingHandler();
            _server.AddHandler(handler);
            _server.Start();
            string showFile = Path.Combine(_root, "backup.lprj");
            File.WriteAllText(showFile, "<SympholightShow Version=\"1\" />");

            var transfer = CreateTransfer();
            using (var done = new ManualResetEventSlim())
            {
                string failure = null;
                transfer.ShowTransferSuccess += (s, e) => done.Set();
                transfer.ShowTransferFailed += (s, e) => { failure = e.Message; done.Set(); };

                transfer.UploadShowFile(IPAddress.Loopback, _port, "admin", "secret", showFile, false);

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no transfer result");
                Assert.Null(failure);
            }

            Assert.False(transfer.IsUploading);
            Assert.Equal("BackupFile", handler.Route);
            Assert.Equal("backup.lprj", handler.FileName);
            Assert.Equal(File.ReadAllBytes(showFile), handler.Data);
        }

        [Fact]
        public void Backup_Master_Logs_In_To_Its_Partner_With_The_Readme_Settings()
        {
            // Password and port only, no user name: the server's user is then "admin".
            _configuration.WebserverPort = _port;
            var handler = new ReceivingHandler();
            _server.AddHandler(handler);
            _server.Start();
            string showFile = Path.Combine(_root, "master.lprj");
            File.WriteAllText(showFile, "<SympholightShow Version=\"1\" />");

            var transfer = CreateTransfer();
            using (IContainer accessors = BackupManagerTests.BackupAccessors())
            using (var done = new ManualResetEventSlim())
            {
                string failure = null;
                transfer.ShowTransferSuccess += (s, e) => done.Set();
                transfer.ShowTransferFailed += (s, e) => { failure = e.Message; done.Set(); };
                var manager = new BackupManager(accessors.BeginLifetimeScope(), DispatchProxy.Create<IENetSympholightDataProvider, BackupManagerTests.Recorder>(),
                    transfer, _configuration, null, null, new DirectTarget());
                manager.IsMaster = true;
                manager.ShowFile = showFile;
                manager.PartnerAddress = IPAddress.Loopback;
                manager.Enabled = true;
                // What the partner's ENet announcement does once the partner is verified.
                typeof(BackupManager).GetProperty(nameof(BackupManager.ConnectionEstablished)).SetValue(manager, true);

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no transfer result");
                manager.Enabled = false;
                Assert.Null(failure);
            }

            Assert.Equal("BackupFile", handler.Route);
            Assert.Equal(File.ReadAllBytes(showFile), handler.Data);
        }

        [Fact]
        public void Upload_With_A_Wrong_Password_Reports_A_Failure()
        {
            _server.AddHandler(new ReceivingHandler());
            _server.Start();
            string showFile = Path.Combine(_root, "show.lprj");
            File.WriteAllText(showFile, "<SympholightShow Version=\"1\" />");

            var transfer = CreateTransfer();
            using (var done = new ManualResetEventSlim())
            {
                string failure = null;
                transfer.ShowTransferSuccess += (s, e) => done.Set();
                transfer.ShowTransferFailed += (s, e) => { failure = e.Message; done.Set(); };

                transfer.UploadShowFile(IPAddress.Loopback, _port, "admin", "wrong", showFile);

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no transfer result");
                Assert.Contains("401", failure);
            }
        }

        [Fact]
        public void First_ActionPad_Address_Forwards_To_The_ActionPad_Page()
        {
            _server.AddHandler(new ActionPadHandler());
            _server.Start();

            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(15) })
            {
                client.DefaultRequestHeaders.ConnectionClose = true;
                using (HttpResponseMessage response = client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "http://127.0.0.1:" + _port + "/ActionPad/?index=2")))
                {
                    Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                    Assert.Equal("/ActionPad2/ActionPad2.html?index=2", response.Headers.Location.OriginalString);
                }
            }
        }
    }
}
