using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi;
using SympholightCore.Http.WebUi.Modules;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The web UI's output page (037's OutputModule) driving a sequence of the runtime content.
    /// </summary>
    [Collection("IoC")]
    public class OutputModuleTests
    {

        [Fact]
        public void OutputPageControlsTheSequenceAndReportsItsState()
        {
            RenderTestSupport.Bootstrap();
            var configuration = new SympholightConfiguration();
            var authorization = new UserAuthorization(configuration);
            var port = LoopbackPort.Free();
            using (var server = new HttpServer(authorization) { NetworkInterface = "127.0.0.1", Port = port })
            using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) })
            {
                try
                {
                    var runtime = IoC.Get<RuntimeContent>();
                    runtime.Register(new SequenceFactory());
                    runtime.Register(new SequenceCueFactory());
                    var design = new DesignTimeContent("Show");
                    var cues = new[] { 1000000L, 2000000L, 3000000L }.Select(length =>
                    {
                        var cue = design.CreateObject(SequenceCue.Type);
                        cue.SetPropertyValue(SequenceCue.PropertyLength, length);
                        return cue;
                    }).ToArray();
                    var spec = design.CreateObject(Sequence.Type);
                    spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cues));
                    var sequence = (SequenceImpl)runtime.Create(spec);
                    var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
                    sequence.Sequencer = sequencer;

                    var webUi = new AdministrativeWebUi(null);
                    var menu = new MenuEntry("Project Output", "output", true);
                    menu.RegisterModule(new OutputModule(runtime, sequencer));
                    webUi.RegisterMenu(menu);
                    server.AddHandler(webUi);
                    // The output menu is open only once a password is set.
                    configuration.Username = "admin";
                    configuration.Password = authorization.CalculatePasswordHash("secret");
                    server.AddUser("admin", configuration.Password);
                    server.Start();
                    client.DefaultRequestHeaders.ConnectionClose = true;
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:secret")));
                    HttpResponseMessage Post(string command)
                    {
                        return client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Post, "webui/output/control/" + command));
                    }

                    Assert.Equal(HttpStatusCode.OK, Post(sequence.ID + "/play").StatusCode);
                    Assert.True(sequence.IsActive);

                    // The position is given in seconds: 2 s is 1 s into the second cue.
                    Post(sequence.ID + "/position/2");
                    Assert.Equal(2000000L, sequence.PositionMicroseconds);
                    Assert.Same(sequence.Cues[1], sequence.CurrentCue);

                    // Within 1.5 s of the cue start, previousCue goes to the cue before.
                    Post(sequence.ID + "/previousCue");
                    Assert.Same(sequence.Cues[0], sequence.CurrentCue);
                    Assert.Equal(0L, sequence.PositionMicroseconds);

                    Post(sequence.ID + "/finish/true");
                    var status = client.Send(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, "webui/output/sequences.json")).Content.ReadAsStringAsync().Result;
                    Assert.Contains("\"id\":\"" + sequence.ID + "\"", status);
                    Assert.Contains("\"finishing\":true", status);

                    Assert.Equal(HttpStatusCode.NotFound, Post(Guid.NewGuid() + "/play").StatusCode);
                    Post(sequence.ID + "/stop");
                    Assert.False(sequence.IsActive);
                }
                finally
                {
                    IoC.Dispose();
                }
            }
        }
    }
}
