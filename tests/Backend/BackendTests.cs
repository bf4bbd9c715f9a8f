using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.UserManagement;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Torverex.Model.Locations;
using Torverex.Sympholight.PublicApi.Authorization;
using Torverex.Sympholight.PublicApi.Automation.Scheduler;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.DaliGroup;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Sequence;
using Torverex.Sympholight.PublicApi.Locations;
using Xunit;

namespace Torverex.Tests.Backend
{
    /// <summary>
    /// The backend's controllers over the repositories that the backend service collects (020, 016, 026 and 012: the in-memory pool of the
    /// DataHub server).
    /// </summary>
    public class BackendTests
    {
        internal static ServiceProvider BuildBackendServices(IDictionary<string, string> settings = null)
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings ?? new Dictionary<string, string>()).Build();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddSingleton<Microsoft.AspNetCore.SignalR.IHubContext<DataHub, IDataHubClient>, Torverex.Tests.Automation.RecordingHubContext>();
            ServiceConfigurator.CollectAndAddAll(configuration, services, new[]
            {
                typeof(InstanceRepositoryPool).Assembly, typeof(DataHub).Assembly, typeof(ServiceConfigurator).Assembly, typeof(SchedulerController).Assembly,
            });
            var provider = services.BuildServiceProvider();
            _ = provider.GetServices<DistributedRepository>().ToList();
            return provider;
        }

        private static int? Status(IActionResult result) => result is JsonResult json ? json.StatusCode ?? 200 : (result as ObjectResult)?.StatusCode;

        private static T Value<T>(IActionResult result) => Assert.IsAssignableFrom<T>(Assert.IsType<JsonResult>(result).Value);

        private sealed class OneUser : IUserAuthorization
        {
            public IEnumerable<Claim> VerifyCredentials(ICredentials credentials) =>
                credentials is UsernameAndPasswordCredentials { UserName: "admin", Password: "secret" } ? new[] { new Claim(ClaimTypes.Role, "Administrator") } : null;

            public bool ChangePassword(ClaimsPrincipal claimsPrincipal, string newPassword) => false;

            public void SetTemporaryAdminPasswordIfNeeded(string password) { }
        }

        /// <summary>
        /// Hub clients whose sends are still on their way (a slow client).
        /// </summary>
        public class PendingHubClient : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new TaskCompletionSource().Task;
        }

        private sealed class PendingCallerClients : IHubCallerClients<IDataHubClient>
        {
            private readonly IDataHubClient _client = DispatchProxy.Create<IDataHubClient, PendingHubClient>();

            public IDataHubClient Caller => _client;
            public IDataHubClient Others => _client;
            public IDataHubClient OthersInGroup(string groupName) => _client;
            public IDataHubClient All => _client;
            public IDataHubClient AllExcept(IReadOnlyList<string> excludedConnectionIds) => _client;
            public IDataHubClient Client(string connectionId) => _client;
            public IDataHubClient Clients(IReadOnlyList<string> connectionIds) => _client;
            public IDataHubClient Group(string groupName) => _client;
            public IDataHubClient GroupExcept(string groupName, IReadOnlyList<string> excludedConnectionIds) => _client;
            public IDataHubClient Groups(IReadOnlyList<string> groupNames) => _client;
            public IDataHubClient User(string userId) => _client;
            public IDataHubClient Users(IReadOnlyList<string> userIds) => _client;
        }

        [Fact]
        public void AChangeOfTheServerOnTheThreadOfAHubMethodThatAwaitsItsSendReachesTheClients()
        {
            using var provider = BuildBackendServices();
            var pool = provider.GetRequiredService<InstanceRepositoryPool>();
            var hub = new DataHub(provider.GetRequiredService<ILoggerFactory>(), pool) { Clients = new PendingCallerClients() };

            // the hub method waits for its send; this thread goes on with other work meanwhile
            Assert.False(hub.PublishResetInstanceConfiguration(Guid.NewGuid(), "Other Service").IsCompleted);

            var target = Guid.NewGuid();
            pool.PublishConfigureInstance(target, "Other Service", "Probe:Value", false, new[] { "1" });
            Assert.Contains(Torverex.Tests.Automation.RecordingHubClient.Calls, c => c.Method == nameof(IDataHubClient.NotifyConfigureInstance) && Equals(c.Args[0], target));
        }

        [Fact]
        public async Task LoginGivesATokenSignedWithTheConfiguredKeyAndRejectsAWrongPassword()
        {
            const string signingKey = "a-signing-key-for-the-tests-of-at-least-32-bytes";
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["WebServer:JwtSigningKey"] = signingKey }).Build();
            var controller = new AuthenticationController(new IUserAuthorization[] { new OneUser() }, configuration, new RootCertificatePublisher())
            {
                ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() },
            };

            Assert.Equal(401, Status(await controller.Login(new LoginData { Username = "admin", Password = "wrong" })));

            var login = Assert.IsType<JsonResult>(await controller.Login(new LoginData { Username = "admin", Password = "secret" }));
            var token = (string)login.Value!.GetType().GetProperty("Token")!.GetValue(login.Value);
            var principal = new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(signingKey)),
                ValidIssuer = "Sympholight REST API",
                ValidAudience = "Sympholight REST API Client",
            }, out _);
            Assert.True(principal.IsInRole("Administrator"));
        }

        [Fact]
        public void SchedulerEventsAreCreatedListedUpdatedReorderedAndDeleted()
        {
            using var provider = BuildBackendServices();
            var controller = new SchedulerController(provider.GetRequiredService<InstanceRepositoryPool>());
            var input = new SchedulerEventInfoInput { Name = "first", Period = Period.Daily, DayPeriod = 1, BeginDateTime = new DateTime(2030, 1, 1, 8, 0, 0), Duration = new Time(1, 0, 0) };

            var first = Value<SchedulerEventInfoOutput>(controller.CreateEvent(input));
            var second = Value<SchedulerEventInfoOutput>(controller.CreateEvent(new SchedulerEventInfoInput { Name = "second", Period = Period.Once }));
            Assert.Equal(400, Status(controller.CreateEvent(new SchedulerEventInfoInput { Name = "bad", Duration = new Time { Hour = 24 } })));
            Assert.Equal(new[] { "first", "second" }, Value<SchedulerEventInfoOutput[]>(controller.GetEvents().Result).Select(e => e.Name));
            Assert.Equal(1, Value<SchedulerEventInfoOutput>(controller.GetEvent(first.Identifier)).DayPeriod);
            Assert.Equal(new Time(1, 0, 0), Value<SchedulerEventInfoOutput>(controller.GetEvent(first.Identifier)).Duration);

            input.Name = "renamed";
            input.SpecificWeekdays = (uint)(WeekDays.Monday | WeekDays.Friday);
            Assert.Equal("renamed", Value<SchedulerEventInfoOutput>(controller.Update(first.Identifier, input)).Name);

            Assert.Equal(400, Status(controller.UpdatePosition(second.Identifier, 5)));
            Assert.Equal(200, Status(controller.UpdatePosition(second.Identifier, 0)));
            Assert.Equal(new[] { "second", "renamed" }, Value<SchedulerEventInfoOutput[]>(controller.GetEvents().Result).Select(e => e.Name));

            Assert.Equal(200, Status(controller.DeleteEvent(second.Identifier)));
            Assert.Equal(404, Status(controller.GetEvent(second.Identifier)));
            Assert.Equal(new[] { "renamed" }, Value<SchedulerEventInfoOutput[]>(controller.GetEvents().Result).Select(e => e.Name));
        }

        [Fact]
        public void SchedulerActionsOfEveryKindAreCreatedListedUpdatedAndDeleted()
        {
            using var provider = BuildBackendServices();
            var controller = new SchedulerController(provider.GetRequiredService<InstanceRepositoryPool>());
            var eventId = Value<SchedulerEventInfoOutput>(controller.CreateEvent(new SchedulerEventInfoInput { Name = "e", Period = Period.Once })).Identifier;
            var group = Guid.NewGuid();

            var play = Value<SequenceActionInfoOutput>(controller.CreateEventSequenceActions(eventId, new SequenceActionInfoInput { Name = "play", ActionExecutionType = ActionExecutionType.Begin, PlayState = SequenceActionType.Play, SequenceIdentifier = Guid.NewGuid() }));
            Assert.Equal(200, Status(controller.CreateDaliGroupSceneNumberAction(eventId, new DaliGroupSceneNumberActionInfoInput { Name = "scene", ActionExecutionType = ActionExecutionType.Begin, SceneNumber = 3, DaliGroupIdentifier = group })));
            Value<DaliGroupBrightnessActionInfoOutput>(controller.CreateDaliGroupBrightnessAction(eventId, new DaliGroupBrightnessActioninfoInput { Name = "bright", ActionExecutionType = ActionExecutionType.End, BrightLevel = 40, DaliGroupIdentifier = group }));
            Value<DaliGroupOffActionInfoOutput>(controller.CreateDaliGroupOffAction(eventId, new DaliGroupOffActionInfoInput { Name = "off", ActionExecutionType = ActionExecutionType.End, DaliGroupIdentifier = group }));
            Value<DaliGroupOnActionInfoOutput>(controller.CreateDaliGroupOnAction(eventId, new DaliGroupOnActionInfoInput { Name = "on", ActionExecutionType = ActionExecutionType.Begin, DaliGroupIdentifier = group }));
            Value<DaliGroupColorTemperatureActionInfoOutput>(controller.CreateDaliGroupTemperatureAction(eventId, new DaliGroupColorTemperatureActionInfoInput { Name = "temp", ActionExecutionType = ActionExecutionType.Begin, Temperature = 4000, DaliGroupIdentifier = group }));
            Value<DaliGroupColorHslActionInfoOutput>(controller.CreateDaliGroupHslAction(eventId, new DaliGroupColorHslActionInfoInput { Name = "hsl", ActionExecutionType = ActionExecutionType.Begin, Hue = 120, Saturation = 50, Luminance = 40, DaliGroupIdentifier = group }));
            var harvest = Value<DaliGroupDaylightHarvestActionInfoOutput>(controller.CreateDaliGroupDaylightHarvestAction(eventId, new DaliGroupDaylightHarvestActionInfoInput { Name = "harvest", ActionExecutionType = ActionExecutionType.End, TargetValue = 300, IsRamp = true, RampGradient = 2.5, DaliGroupIdentifier = group }));

            var all = Value<IEnumerable<Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal.MainActionInfoOutputEx>>(controller.GetEventActions(eventId)).ToList();
            Assert.Equal(new[] { "SequenceAction", "DaliGroupSceneNumberAction", "DaliGroupOnAction", "DaliGroupColorTemperatureAction", "DaliGroupColorHslAction", "DaliGroupBrightnessAction", "DaliGroupOffAction", "DaliGroupDaylightHarvestAction" },
                         all.Select(a => a.ObjectType));
            Assert.Equal(2.5, Value<IEnumerable<DaliGroupDaylightHarvestActionInfoOutput>>(controller.GetDaliGroupDaylightHarvestEventActions(eventId)).Single().RampGradient);

            // an update may move the action from the begin to the end list
            var moved = Value<SequenceActionInfoOutput>(controller.UpdateEventSequenceAction(eventId, play.Identifier, new SequenceActionInfoInput { Name = "stop", ActionExecutionType = ActionExecutionType.End, PlayState = SequenceActionType.Stop, SequenceIdentifier = Guid.NewGuid() }));
            Assert.Equal(SequenceActionType.Stop, moved.PlayState);
            Assert.Equal(ActionExecutionType.End, Value<SequenceActionInfoOutput>(controller.GetEventSequenceAction(eventId, play.Identifier)).ActionExecutionType);

            Assert.Equal(200, Status(controller.DeleteEventDalGroupDaylightHarvestAction(eventId, harvest.Identifier)));
            Assert.Equal(404, Status(controller.GetEventDaliGroupDaylightHarvestAction(eventId, harvest.Identifier)));
            Assert.Equal(7, Value<IEnumerable<Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal.MainActionInfoOutputEx>>(controller.GetEventActions(eventId)).Count());

            Assert.Equal(200, Status(controller.Clear()));
            Assert.Empty(Value<SchedulerEventInfoOutput[]>(controller.GetEvents().Result));
            Assert.Empty(provider.GetRequiredService<ActionsRepository>().Objects);
        }

        [Fact]
        public void SequencesAreListedAndStartedStoppedPausedAndResumedThroughTheDataHub()
        {
            using var provider = BuildBackendServices();
            var controller = new Torverex.Sympholight.PublicApi.Sequences.SequencesController(provider.GetRequiredService<InstanceRepositoryPool>());
            var sequence = provider.GetRequiredService<Torverex.Sympholight.PublicApi.Sequences.SequenceRepository>().CreateObject("Sequence", Guid.NewGuid().ToString());
            // the core names its sequences; here the same properties are set as it would publish them
            foreach (var name in new[] { "DisplayNameProperty", "SympholightSequenceIdProperty" })
                ((IDistributedObjectProperty<string>)typeof(Torverex.Model.Dmx.Content.Sequence).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(sequence)!).Value = "show";
            sequence.Commit();

            Assert.Single(Value<Torverex.Sympholight.PublicApi.Sequences.SequenceInfoApi[]>(controller.GetSequences().Result));
            Assert.Equal(404, Status(controller.StartSequence(Guid.NewGuid().ToString())));
            Assert.Equal(200, Status(controller.StartSequence(sequence.Identifier)));
            Assert.Equal(200, Status(controller.PauseSequence(sequence.Identifier)));
            Assert.Equal(200, Status(controller.StopSequence(sequence.Identifier)));
            // the core has not played it, so resume leaves it stopped and says so
            Assert.Equal(Torverex.Model.Dmx.Content.PlaybackState.Stopped, Value<Torverex.Sympholight.PublicApi.Sequences.SequenceInfoApi>(controller.ResumeSequence(sequence.Identifier)).PlaybackState);

            Assert.Equal(new[] { "SetStartTimestamp", "Play", "Pause", "Stop" }, Torverex.Tests.Automation.ActionTests.InvocationsOf(sequence.Identifier).Select(c => c.Method));
        }

        [Fact]
        public void RdmConfigurationsAreCreatedAndDeletedAndUnknownDevicesAreNotFound()
        {
            using var provider = BuildBackendServices();
            var controller = new Torverex.Sympholight.PublicApi.Rdm.RdmController(provider.GetRequiredService<InstanceRepositoryPool>());

            Assert.Empty(Value<Array>(controller.GetDevices().Result));
            var notFound = Assert.IsType<JsonResult>(controller.GetDevice("01:02"));
            Assert.Equal(404, notFound.StatusCode);
            Assert.Equal("RDM device not found.", ((Torverex.Sympholight.PublicApi.ApiResponse)notFound.Value!).Message);

            Assert.Equal(200, Status(controller.CreateDeviceConfiguration(new Torverex.Sympholight.PublicApi.Rdm.RdmDeviceConfigurationData { RdmDeviceIdentifier = "01:02", AliasName = "spot" })));
            var configuration = Assert.Single(provider.GetRequiredService<Torverex.Sympholight.PublicApi.Devices.EditableConfiguredDeviceRepository>().Objects);
            Assert.Equal(204, Status(controller.DeleteConfiguration(Guid.Parse(configuration.Identifier))));
            Assert.Equal(404, Status(controller.DeleteConfiguration(Guid.Parse(configuration.Identifier))));
        }

        [Fact]
        public void ActionsRouteCreatesListsGetsAndDeletesSequenceActions()
        {
            using var provider = BuildBackendServices();
            var controller = new Torverex.Sympholight.PublicApi.Automation.Actions.ActionsController(provider.GetRequiredService<InstanceRepositoryPool>());

            var created = Value<Torverex.Sympholight.PublicApi.Automation.Actions.SequenceActionInfo>(controller.CreateAction("play", "d", SequenceActionType.Play, Guid.NewGuid()));
            Assert.Single(Value<object[]>(controller.GetActions()));
            Assert.Equal(SequenceActionType.Play, Value<Torverex.Sympholight.PublicApi.Automation.Actions.SequenceActionInfo>(controller.GetAction(created.Identifier)).ActionType);
            Assert.Equal(200, Status(controller.Delete(created.Identifier)));
            Assert.Equal(404, Status(controller.GetAction(created.Identifier)));
        }

        [Fact]
        public void LocationsAreCreatedRenamedUpdatedAndDeleted()
        {
            using var provider = BuildBackendServices();
            var controller = new LocationsController(provider.GetRequiredService<InstanceRepositoryPool>());

            Value<LocationInfo>(controller.CreateLocation(new LocationInfo { Name = "hall", Image = new LocationImage() }));
            Assert.Equal(400, Status(controller.CreateLocation(new LocationInfo { Name = "hall" })));
            Assert.Equal("lobby", Value<LocationInfo>(controller.Update("hall", "lobby")).Name);
            Assert.Equal(404, Status(controller.Update("hall", "other")));

            controller.Update("lobby", new LocationImageData { MimeType = "image/png", Data = new byte[] { 1, 2, 3 } });
            controller.Update("lobby", new LocationImageSettings { Width = 640, Height = 480, Comment = "plan" });
            var lobby = Value<LocationInfo>(controller.GetLocation("lobby").Result);
            Assert.Equal(new byte[] { 1, 2, 3 }, lobby.Image.ImageData.Data);
            Assert.Equal(640, lobby.Image.ImageSettings.Width);
            Assert.Single(Value<LocationInfo[]>(controller.GetLocations().Result));

            Assert.Equal(200, Status(controller.DeleteLocation("lobby")));
            Assert.Equal(404, Status(controller.DeleteLocation("lobby")));
        }
    }
}
