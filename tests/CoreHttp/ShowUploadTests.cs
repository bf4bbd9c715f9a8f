using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using SympholightCore;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Scripting.Model;
using SympholightCore.ShowManagement.Persistence;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Sympholight.EDmx;
using Xunit;
using LayoutModel = Torverex.Devices.Arrangement.LayoutModel;
using ShowUploadHandler = SympholightCore.Http.ShowUploadHandler.ShowUploadHandler;

namespace Torverex.Tests.CoreHttp
{
    /// <summary>
    /// <c>/ShowUpload/</c>: a show file is stored and loaded through the show file manager, and a
    /// media library item joins the library once its files have arrived.
    /// </summary>
    public sealed class ShowUploadTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "showupload_" + Guid.NewGuid().ToString("N"));
        private readonly ModelLifetimeManager _models;
        private readonly MediaManager _media;
        private readonly PathHelper _paths;
        private readonly HttpServer _server;
        private readonly HttpClient _client;

        private sealed class DirectTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        /// <summary>Backup switched off: every property reads as its default.</summary>
        public class NoBackup : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        public ShowUploadTests()
        {
            _models = new ModelLifetimeManager(new SystemModel(), new RdmDesignTimeModel(), new ScriptModel(), new LayoutModel(),
                (ArtNetUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(ArtNetUniverseRepositorySympholight)),
                (StreamingAcnUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(StreamingAcnUniverseRepositorySympholight)),
                (SequenceRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(SequenceRepositorySympholight)),
                false);
            _media = new MediaManager(Path.Combine(_root, "media"));
            _paths = new PathHelper(Path.Combine(_root, "common"), Path.Combine(_root, "settings"), Path.Combine(_root, "data"));
            var showFileManager = new ShowFileManager(_models, _paths, _models.DesignTimeContent, new PackageManager(_media, false), _media, new DateTimeProvider(), null, null, null, null);
            showFileManager.RegisterModel(_models.DesignTimeContent);
            showFileManager.RegisterModelReader(new SympholightCore.ContentModel.PersistentModelReader(_models.DesignTimeContent, new[] { Sequence.Type }));

            var configuration = new SympholightConfiguration();
            var authorization = new UserAuthorization(configuration);
            int port = LoopbackPort.Free();
            _server = new HttpServer(authorization) { NetworkInterface = "127.0.0.1", Port = port };
            _server.AddUser("admin", authorization.CalculatePasswordHash("secret"));
            _server.AddHandler(new ShowUploadHandler(showFileManager, _media, new DirectTarget(), _paths, DispatchProxy.Create<SympholightCore.Backup.IBackupManager, NoBackup>()));
            _server.Start();
            _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) };
            _client.DefaultRequestHeaders.ConnectionClose = true;
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")));
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private HttpResponseMessage Upload(string route, string fileName, byte[] data)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(data), "file", fileName);
            return _client.PostAsync("ShowUpload/" + route, form).Result;
        }

        [Fact]
        public void Show_Is_Stored_And_Loaded_And_Media_Joins_The_Library()
        {
            string show = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SympholightShow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\"><Versions><Version Value=\"1.0\" Build=\"0\" /></Versions><Models>" +
                          "<Model xsi:type=\"PersistentContentModel\" Version=\"7\"><ContentObjects><Object ID=\"9a3c6f49-0cfe-454b-a00c-4ec9e86fc5d8\" Type=\"" + Sequence.Type.Identifier + "\"><Properties>" +
                          "<Property Name=\"" + BaseContentClass.PropertyIdentifier.Identifier + "\" Value=\"Seq1\" /></Properties></Object></ContentObjects></Model></Models></SympholightShow>";

            var answer = Upload("ShowFile", "stage.lprj", Encoding.UTF8.GetBytes(show));
            string text = answer.Content.ReadAsStringAsync().Result;
            Assert.True(answer.StatusCode == HttpStatusCode.OK, text);
            Assert.Equal("Project file stage.lprj has been successfully loaded on this server.", text);
            Assert.True(File.Exists(_paths.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, Path.Combine("CurrentShow", "stage.lprj"))));
            Assert.Contains(_models.DesignTimeContent.Elements, o => o.GetPropertyValue(BaseContentClass.PropertyIdentifier) == "Seq1");

            string library = "<?xml version=\"1.0\" encoding=\"utf-8\"?><MediaLibrary xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Elements><Element xsi:type=\"MediaLibraryImageItem\">" +
                             "<DisplayName>Logo</DisplayName><ID>22222222-0000-0000-0000-000000000001</ID><ItemType>File</ItemType><Category>Image</Category><Children />" +
                             "<Width>4</Width><Height>4</Height><ThumbnailPath>logo_thumb.png</ThumbnailPath><TranscodedFilePath>logo.png</TranscodedFilePath></Element></Elements></MediaLibrary>";
            // The item waits for its two files, so the answer names it as missing.
            Assert.Contains("22222222-0000-0000-0000-000000000001", Upload("MediaLibrary", "MediaLibrary.xml", Encoding.UTF8.GetBytes(library)).Content.ReadAsStringAsync().Result);
            var id = Guid.Parse("22222222-0000-0000-0000-000000000001");
            Assert.Equal(HttpStatusCode.OK, Upload("MediaFile", "logo_thumb.png", new byte[] { 1, 2 }).StatusCode);
            Assert.Null(_media.FindById(id));
            Assert.Equal(HttpStatusCode.OK, Upload("MediaFile", "logo.png", new byte[] { 3, 4, 5 }).StatusCode);
            // The handler answers before it moves the file and adds the item.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => _media.FindById(id) != null, 10000));
            Assert.Equal(new byte[] { 3, 4, 5 }, File.ReadAllBytes(Path.Combine(_media.LibraryRootPath, "logo.png")));
        }
    }
}
