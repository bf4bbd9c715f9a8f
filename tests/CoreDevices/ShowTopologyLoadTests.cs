using System.Runtime.CompilerServices;
using System.Text;
using SympholightCore;
using SympholightCore.AppConfiguration;
using SympholightCore.Scripting.Model;
using SympholightCore.ShowManagement.Persistence;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Sympholight.EDmx;
using Xunit;
using LayoutModel = Torverex.Devices.Arrangement.LayoutModel;

namespace Torverex.Tests.CoreDevices
{
    /// <summary>
    /// A show loaded by the show file manager reaches the topology observers (the DALI lines of
    /// the core, the channel specs of the engine) as a show topology load, which is the only load
    /// they rebuild on.
    /// </summary>
    public sealed class ShowTopologyLoadTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ShowTopologyLoadTests_" + Guid.NewGuid().ToString("N"));

        private sealed class RecordingObserver : ShowTopologyObserver
        {
            public RecordingObserver(ISystemModel model) : base(model)
            {
            }

            public List<(UpdateCallerType CallerType, int DaliLines)> Loads { get; } = new List<(UpdateCallerType, int)>();

            protected override void LoadFromModel(UpdateCallerType callerType)
                => Loads.Add((callerType, Model.Busses.Count(b => b.Type == DaliLineBus.Type)));

            protected override void Clear()
            {
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private ShowFileManager CreateManager(out ModelLifetimeManager models) => CreateManager(_root, out models);

        /// <summary>
        /// The show file manager with the system model and its reader, as the core joins them, its
        /// media under <paramref name="root"/>: on a new system model with the DALI line type, or on
        /// the given one.
        /// </summary>
        internal static ShowFileManager CreateManager(string root, out ModelLifetimeManager models, SystemModel systemModel = null)
        {
            models = new ModelLifetimeManager(systemModel ?? new SystemModel(), new RdmDesignTimeModel(), new ScriptModel(), new LayoutModel(),
                (ArtNetUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(ArtNetUniverseRepositorySympholight)),
                (StreamingAcnUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(StreamingAcnUniverseRepositorySympholight)),
                (SequenceRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(SequenceRepositorySympholight)),
                false);
            var media = new MediaManager(Path.Combine(root, "media"));
            var paths = new PathHelper(Path.Combine(root, "common"), Path.Combine(root, "settings"), Path.Combine(root, "data"));
            var manager = new ShowFileManager(models, paths, models.DesignTimeContent, new PackageManager(media, false), media, new DateTimeProvider(), null, null, null, null);
            if (systemModel == null)
            {
                models.SystemModel.RegisterBusType(DaliLineBus.Type, '#');
            }
            manager.RegisterModel(models.SystemModel);
            manager.RegisterModelReader(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelReader(models.SystemModel));
            return manager;
        }

        [Fact]
        public void LoadedShowReachesTheObserversAsAShowTopologyLoadWithItsDaliLine()
        {
            var manager = CreateManager(out var models);
            var observer = new RecordingObserver(models.SystemModel);
            observer.Activate();
            observer.Loads.Clear();

            string path = Path.Combine(_root, "dali.lprj");
            Directory.CreateDirectory(_root);
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<SympholightShow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" ShowId=\"3f2504e0-4f89-11d3-9a0c-0305e82c3302\"><Models>" +
                "<Model xsi:type=\"PersistentSystemModel\" Version=\"7\" BussesLocked=\"false\"><Devices /><BusConnections>" +
                "<BusConnection ID=\"a1b41130-030f-42b4-a863-7968199d07eb\" Type=\"DaliLineInput\"><Attributes><Attribute Name=\"Name\" Value=\"Bus 1\" />" +
                "<Attribute Name=\"LineInputType\" Value=\"Master\" /></Attributes><BusRoles /></BusConnection>" +
                "</BusConnections></Model></Models></SympholightShow>", Encoding.UTF8);
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                Assert.Equal(LoadShowResult.Success, manager.LoadFromStream(stream, false, false, path));
            }

            Assert.Equal(new[] { (UpdateCallerType.LoadShowTopology, 1) }, observer.Loads);
        }

        [Fact]
        public void SavedShowWithADali2InputLoadsWithTheInputOnItsLine()
        {
            var manager = CreateManager(out var models);
            var model = models.SystemModel;
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputDevice);
            manager.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelWriter(model));
            var bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            var input = model.Create(DaliStdInputTypes.DaliStdInputDevice, Guid.NewGuid());
            var line = input.FindSoleInterface(DaliLineInputBusInterface.Type);
            line.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, new DaliDeviceAddress(bus.ID, DaliProtocolType.DaliInput, 5, 255));
            line.BusConnection = bus.GetRole(DaliLineBus.SlaveRole);
            using var show = new MemoryStream();
            Assert.True(manager.SaveToStream(show, false, false));
            show.Position = 0;

            Assert.Equal(LoadShowResult.Success, manager.LoadFromStream(show, false, false, Path.Combine(_root, "dali2.lprj")));

            var loaded = model.GetDevice(input.ID).FindSoleInterface(DaliLineInputBusInterface.Type);
            Assert.Equal(bus.ID, loaded.BusConnection.Bus.ID);
            Assert.Equal(5, loaded.GetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress).ShortAddress);
        }
    }
}
