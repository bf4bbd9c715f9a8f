/*
 * Builds the workflow automation layer during startup. It first creates a script manager, a
 * runtime updater, RDM and UDP helper managers and two model observers, and registers four
 * template updaters. It then registers block factories on the design-time workflow model and on
 * the runtime workflow model, and initializes the scheduler last. Services are created before the
 * factories that receive them, so one topology observer, one RDM updater manager and one UDP
 * client manager are shared across many factories. The scheduler is attached to the design-time
 * model before any factory is registered, and initialized only after the last one.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.OldRenderEngine.Engine.Core;
using SympholightCore.Scripting.Management;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Blocks.Endpoints.Engine;
using SympholightCore.Workflow.Blocks.Endpoints.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.BlocksDesignTime.Misc;
using SympholightCore.Workflow.Blocks.Modbus.Engine;
using SympholightCore.Workflow.Blocks.Modbus.Model;
using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Blocks.SymplTrace.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.TemplateTargetUpdater;

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {
        #region Automation

        /// <summary>
        /// The runtimeContent parameter feeds the data type provider and the content-based runtime
        /// factories: mutex group, sequences, object property, Ap, sequencer control and system
        /// status. The design-time factories take _modelLifetimeManager.DesignTimeContent instead.
        /// Any exception from a constructor or a registration ends the method early, which leaves
        /// later factories unregistered, the scheduler uninitialized and the success message
        /// unlogged.
        /// </summary>
        private void InitializeAutomation(RuntimeContent runtimeContent)
        {
            var scriptService = Torverex.Base.IoC.Get<IScriptServiceLocator>();
            // The runtime content passed here is read from the engine through a cast to
            // EngineCore, not from the runtimeContent parameter. The same cast recurs for several
            // runtime factories below. A direct cast throws InvalidCastException when Engine is
            // some other type, so this is the first point where such an engine would stop
            // initialization, before any factory is registered.
            ScriptManager = new ScriptManager(_modelLifetimeManager.ScriptModel,
                ((EngineCore)Engine).RuntimeContent,
                _modelLifetimeManager.DesignTimeContent,
                CommandLineOptions);
            // The script manager is stored in the ScriptManager property before it is handed to
            // RegisterCustomRuntimeBehavior and to ShowFileManager, so both calls receive that
            // same instance.
            RegisterCustomRuntimeBehavior(ScriptManager);

            // The script manager is registered through the same RegisterModelObserver call as the
            // workflow model observer further down, and ahead of it.
            ShowFileManager.RegisterModelObserver(ScriptManager);
                        
            // The data type provider is initialized through a static call with both the
            // design-time content and the runtimeContent parameter. This happens before any block
            // factory is constructed or registered below.
            ContentObjectDataTypeProvider.Initialize(_modelLifetimeManager.DesignTimeContent, runtimeContent);
            // One RdmObserverBlockUpdaterManager instance is created here and passed to both
            // RdmObserverDesignTimeBlockFactory and RdmObserverRuntimeBlockFactory, so the two RDM
            // observer factories share it. It must exist before either of them is constructed.
            RdmObserverBlockUpdaterManager = new RdmObserverBlockUpdaterManager(_modelLifetimeManager.SystemModel,
                RdmModelManager);
            // The updater is built from the design-time workflow model and the runtime workflow
            // model, with the constant true as the third argument.
            WorkflowRuntimeUpdater = new WorkflowRuntimeUpdater(_modelLifetimeManager.DesignTimeWorkflowModel,
                RuntimeWorkflowModel, true);
            // A single UdpClientManager is shared by the UDP receiver, UDP sender and network
            // receiver runtime factories registered below. NetworkSenderRuntimeBlockFactory is
            // constructed without it.
            UdpClientManager = new UdpClientManager();

            // The topology observer is activated before any factory receives it. It is a local
            // shared by the serial, DMX, analog, dry contact, Lce alert, glass touch, relay,
            // device access, DALI input, DALI group, DALI observer, RDM sender and SymplTrace
            // design-time factories, so all of them get this one instance.
            var topologyWorkflowObserver = new WorkflowShowTopologyObserver(_modelLifetimeManager.SystemModel, ShowFileManager);
            topologyWorkflowObserver.Activate();

            // The workflow model observer is built on the design-time workflow model and
            // WorkflowScheduler, the same scheduler later assigned to that model and initialized
            // at the end.
            var workflowModelObserver = new WorkflowModelObserver(_modelLifetimeManager.DesignTimeWorkflowModel, WorkflowScheduler);
            ShowFileManager.RegisterModelObserver(workflowModelObserver);

            // Four template target updaters are registered on WorkflowTemplateImporter in a fixed
            // sequence, before the design-time model gets its scheduler and factories. The numbers
            // in the class names rise by one from each registration to the next: 9To10, 10To11,
            // 11To12, 12To13.
            WorkflowTemplateImporter.RegisterWorkflowTemplateUpdater(new
                WorkflowTemplateTargetUpdater9To10());
            WorkflowTemplateImporter.RegisterWorkflowTemplateUpdater(new
                WorkflowTemplateTargetUpdater10To11());
            WorkflowTemplateImporter.RegisterWorkflowTemplateUpdater(new
                WorkflowTemplateTargetUpdater11To12());
            WorkflowTemplateImporter.RegisterWorkflowTemplateUpdater(new
                WorkflowTemplateTargetUpdater12To13());
            // The design-time model receives WorkflowScheduler before any block factory is
            // registered on it. WorkflowScheduler.Initialize is called only at the end of the
            // method, after both models hold all their factories.
            _modelLifetimeManager.DesignTimeWorkflowModel.Scheduler =
                WorkflowScheduler;
            // The template input, output and container factories are registered first among the
            // design-time factories.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(TemplateInputDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(TemplateOutputDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(TemplateDesignTimeBlockFactory
                .Instance);
            // Factories with no constructor arguments come from their static Instance members.
            // Factories that need a clock, configuration, devices, content or managers are
            // constructed with new and given those services from this class.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                SendMailDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                ShowInitializedDesignTimeBlockFactory.Instance);
            // TimeTrigger, TimeCondition and HumanCentricLighting get the same DateTimeProvider
            // here as their runtime counterparts do below.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new TimeTriggerDesignTimeBlockFactory(DateTimeProvider));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new TimeConditionDesignTimeBlockFactory(DateTimeProvider));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                PeriodicTriggerDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MathDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                LogTextDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(AndDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(OrDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(InverterDesignTimeBlockFactory.Instance
                );
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                StringBuilderDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(ValueDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(CheckConditionDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(SwitchConditionDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                ConverterBlockDesignTimeFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                BoolToEventDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                DataChangedEventDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                UdpReceiverDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                UdpSenderDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MqttSenderDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MqttReceiverDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                SetObjectPropertyDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                GetObjectPropertyDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                CheckObjectPropertyDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                InvokeObjectMethodDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                DaylightThresholdValueDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MovingAverageDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                PidControllerDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(ToggleDesignTimeBlockFactory.Instance
                );
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                SingleDelayDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MultiDelayDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                SwitchCaseDesignTimeBlockFactory.Instance);
            // Summation, Substraction, Multiplication and Division each have a runtime factory
            // with the matching name near the end of the runtime list.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(SummationDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(SubstractionDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                MultiplicationDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(DivisionDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new HumanCentricLightingDesignTimeBlockFactory(DateTimeProvider));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(EventToValueDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(SequencerControlDesignTimeBlockFactory
                .Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                SystemStatusDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                NetworkSenderDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                NetworkReceiverDesignTimeBlockFactory.Instance);
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                EventFilterDesignTimeBlockFactory.Instance);
            // The astronomic design-time factories are built from _configuration.
            // AstronomicTriggerRuntimeBlockFactory and AstronomicConditionRuntimeBlockFactory
            // below are built from DateTimeProvider instead.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new AstronomicTriggerDesignTimeBlockFactory(_configuration));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new AstronomicConditionDesignTimeBlockFactory(_configuration));

            // From here on, device-bound design-time factories share one argument layout:
            // DevicesManager, the topology observer, an array of ISystemDeviceType values, the
            // design-time workflow model and SynchronizationTarget. Each array is its own literal,
            // so changing the types for one block kind means editing only its array. The serial
            // block gets two types: the SymplSerial node type and the local serial port type.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SerialPortDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {SymplNodeTypes.SymplSerial, LocalSerialPortType.LocalSerialPort},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // The Modbus factory takes no topology observer or device type array. It gets
            // SympholightModbusManager, the same manager its runtime counterpart receives below.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ModbusDeviceDesignTimeBlockFactory(_modelLifetimeManager.DesignTimeWorkflowModel, SympholightModbusManager)
            );
            // The mutex group factory is built from the design-time content and workflow model.
            // Its runtime counterpart takes the runtimeContent parameter in place of the
            // design-time content.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new MutexGroupDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel
                ));
            // The DMX input array holds two node types, SymplDmx and SymplEpix. The analog input
            // array below holds only SymplInput.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DmxInputDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {SymplNodeTypes.SymplDmx, SymplNodeTypes.SymplEpix},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new AnalogInputDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {SymplNodeTypes.SymplInput},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // The dry contact array has five entries taken from two groups, TiUsbInterfaceTypes
            // and LegacyENetControllerTypes. Lce2 and Lce3 reappear in the Lce alert and relay
            // arrays, and Eth2Dali reappears in the relay array.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DryContactChangedDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[]
                    {
                        TiUsbInterfaceTypes.Lce2, TiUsbInterfaceTypes.Lce3,
                        LegacyENetControllerTypes.ButlerXt, LegacyENetControllerTypes.ButlerXt2,
                        LegacyENetControllerTypes.Eth2Dali
                    },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ShowAlertOnLceDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {TiUsbInterfaceTypes.Lce2, TiUsbInterfaceTypes.Lce3},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // The T6, T6R and T12 factories each get one EBus endpoint type. The infrared factory
            // below gets all three, so each of those endpoint types appears in the arrays of two
            // factories.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT6DesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {EBusEndpointTypes.TorverexGlasstouchT6},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT6RDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {EBusEndpointTypes.TorverexGlasstouchT6R},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT12DesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {EBusEndpointTypes.TorverexGlasstouchT12},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchInfraredDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[]
                    {
                        EBusEndpointTypes.TorverexGlasstouchT6, EBusEndpointTypes.TorverexGlasstouchT6R,
                        EBusEndpointTypes.TorverexGlasstouchT12
                    },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // The relay array combines four types: the SymplRelay node type, the Eth2Dali legacy
            // controller and both TiUsb types that are also listed for dry contacts.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new RelayDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[]
                    {
                        SymplNodeTypes.SymplRelay,
                        LegacyENetControllerTypes.Eth2Dali,
                        TiUsbInterfaceTypes.Lce2,
                        TiUsbInterfaceTypes.Lce3

                    },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // Device access is the only factory here built from DevicesManager and the topology
            // observer without a device type array. Its runtime counterpart gets a CacheManager
            // and the cache identifier "DeviceAccessBlockCache".
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DeviceAccessDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));

            // The four sequence design-time factories take the design-time content and workflow
            // model. Their runtime counterparts take the runtimeContent parameter in place of the
            // design-time content.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SequenceBasicDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SequenceAdvancedDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SequenceCueControlDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SequenceTriggerPointReachedDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            // For button, presence and light sensor, each array pairs a DaliOsmInputTypes entry
            // with a DaliStdInputTypes entry. The generic and absolute input factories further
            // down get only a DaliStdInputTypes entry.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliButtonDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {DaliOsmInputTypes.DaliButton, DaliStdInputTypes.DaliStdInputPushButton},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliPresenceDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[]
                    {
                        DaliOsmInputTypes.DaliPir, DaliStdInputTypes.DaliStdInputOccupancySensor
                    },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliLightSensorDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[]
                        {DaliOsmInputTypes.DaliLightSensor, DaliStdInputTypes.DaliStdInputLightSensor},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliGenericInputDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {DaliStdInputTypes.DaliStdInputGeneric},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliAbsoluteInputDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] {DaliStdInputTypes.DaliStdInputAbsolute},
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            // The DALI group factory takes the layout and system models, the DALI manager and the
            // topology observer, but no device type array. The four DALI line factories after it
            // take only the design-time model and SympholightDaliManager.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliGroupDesignTimeBlockFactory(_modelLifetimeManager.LayoutModel,
                    _modelLifetimeManager.SystemModel, SympholightDaliManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, topologyWorkflowObserver));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliLineBallastDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputGenericDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputOccupancyDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputPushButtonDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            // The eleven Ap design-time factories all take the same two arguments, the design-time
            // content and the workflow model. On the runtime side, label, edit text and password
            // text also get ShowFileManager and the engine, and image gets MediaManager.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApSliderDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApToggleButtonDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApButtonDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApLabelDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApEditTextDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApPasswordTextDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApImageDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApIFrameDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApColorPickerBoxDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApColorPickerWheelDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ApPageNavigationDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));

            // Script blocks on both sides are built from _modelLifetimeManager.ScriptModel, the
            // same model the ScriptManager above was constructed with.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new ScriptDesignTimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel,
                    _modelLifetimeManager.ScriptModel));

            // The RDM observer factory receives the updater manager created near the top, together
            // with SympholightRdmManager and the layout model. The RDM sender gets the topology
            // observer. The command builder gets only _rdmCommandTemplateLibraryManager, which its
            // runtime counterpart also receives.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new RdmObserverDesignTimeBlockFactory(RdmObserverBlockUpdaterManager, SympholightRdmManager,
                    _modelLifetimeManager.LayoutModel,SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new RdmSenderDesignTimeBlockFactory(SympholightRdmManager,topologyWorkflowObserver,
                    SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new RdmCommandBuilderDesignTimeBlockFactory(
                    _rdmCommandTemplateLibraryManager));
            // The DALI observer design-time factory receives no workflow model and takes the
            // layout model first. Its runtime counterpart takes the DALI manager first and
            // receives the system model where this one takes the topology observer.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new DaliObserverDesignTimeBlockFactory(
                    _modelLifetimeManager.LayoutModel,
                    SympholightDaliManager,
                    topologyWorkflowObserver));
            // SymplTrace controller and sensor follow the device-bound layout with one device type
            // each. The tag trigger factory instead takes SymplTraceInterfaceRepository, which the
            // runtime controller and runtime tag trigger factories also receive.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceControllerDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] { SymplTraceDeviceTypes.SymplTraceController },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceSensorDesignTimeBlockFactory(DevicesManager, topologyWorkflowObserver,
                    new ISystemDeviceType[] { SymplTraceDeviceTypes.SymplTraceSensor },
                    _modelLifetimeManager.DesignTimeWorkflowModel, SynchronizationTarget));
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceTagTriggerDesignTimeBlockFactory(topologyWorkflowObserver,
                    SymplTraceInterfaceRepository, SynchronizationTarget));
            // TimeFade is the last design-time registration. Both its design-time and runtime
            // factories are constructed without arguments.
            _modelLifetimeManager.DesignTimeWorkflowModel.RegisterBlockFactory(
                new TimeFadeDesignTimeBlockFactory());

            #region Engine

            // These factories go on RuntimeWorkflowModel, yet many of them, including device,
            // DALI, sequence, Ap and script factories, receive
            // _modelLifetimeManager.DesignTimeWorkflowModel as an argument rather than the runtime
            // model. The RDM observer factory reuses the updater manager shared with the
            // design-time side.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new RdmObserverRuntimeBlockFactory(RdmObserverBlockUpdaterManager,
                    _modelLifetimeManager.LayoutModel, SympholightRdmManager));
            // The RDM sender runtime factory is built from _rdmCommandBuilder and _rdm, whereas
            // its design-time factory took SympholightRdmManager and the topology observer.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new RdmSenderRuntimeBlockFactory(_rdmCommandBuilder, _rdm));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new RdmCommandBuilderRuntimeBlockFactory(
                    _rdmCommandTemplateLibraryManager));
            RuntimeWorkflowModel.RegisterBlockFactory(AndRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(OrRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(InverterRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(StringBuilderRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(new AstronomicTriggerRuntimeBlockFactory(DateTimeProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(new AstronomicConditionRuntimeBlockFactory(DateTimeProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(CheckConditionRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(SwitchConditionRuntimeBlockFactory.Instance);
            // The value factory receives this CoreLifetimeManager itself. Only the value and
            // device access factories set CacheIdentifier, and they use different strings:
            // "ValueBlockCache" and "DeviceAccessBlockCache".
            RuntimeWorkflowModel.RegisterBlockFactory(new ValueRuntimeBlockFactory(this) { CacheIdentifier = "ValueBlockCache" });
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DeviceAccessRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider, CacheManager) { CacheIdentifier = "DeviceAccessBlockCache" });
            // Relay, DMX input, analog input and dry contact each take a fourth argument:
            // RelayInterfaceRepository, DmxInterfaceRepository, AnalogIoInterfaceRepository and
            // DigitalInputInterfaceRepository. The Lce alert and glass touch runtime factories
            // take only DevicesManager, the design-time model and FunctionalInterfaceProvider.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new RelayRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider,
                    RelayInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DmxInputRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider,
                    DmxInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new AnalogInputRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider,
                    AnalogIoInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DryContactChangedRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider,
                    DigitalInputInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new ShowAlertOnLceRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT6RuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT6RRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchT12RuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new GlassTouchInfraredRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(LogTextRuntimeBlockFactory.Instance);
            // The mutex group runtime factory and the four sequence runtime factories below it get
            // the runtimeContent parameter together with the design-time workflow model.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new MutexGroupRuntimeBlockFactory(runtimeContent,
                    _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(PeriodicTriggerRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(SendMailRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(new SequenceBasicRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new SequenceAdvancedRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new SequenceCueControlRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new SequenceTriggerPointReachedRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            // The serial runtime factory takes SerialInterfaceRepository, while its design-time
            // factory took the two-entry serial device type array and the topology observer.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SerialPortRuntimeBlockFactory(DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel,
                    FunctionalInterfaceProvider,
                    SerialInterfaceRepository));
            // The show-initialized runtime factory gets ShowFileManager and the engine cast,
            // unlike its design-time factory, which came from Instance with no arguments.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new ShowInitializedRuntimeBlockFactory(ShowFileManager, (EngineCore)Engine));
            RuntimeWorkflowModel.RegisterBlockFactory(new TimeTriggerRuntimeBlockFactory(DateTimeProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(new TimeConditionRuntimeBlockFactory(DateTimeProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(MultiDelayRuntimeBlockFactory.Instance);
            // SumRuntimeBlockFactory and MultiplyRuntimeBlockFactory are registered in addition to
            // SummationRuntimeBlockFactory and MultiplicationRuntimeBlockFactory further down. No
            // design-time factory named Sum or Multiply is registered in this method.
            RuntimeWorkflowModel.RegisterBlockFactory(SumRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(ConverterBlockRuntimeFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(MultiplyRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                MathRuntimeBlockFactory.Instance);
            // The DALI group and DALI line runtime factories take the design-time model and
            // SympholightDaliManager. The DALI input runtime factories from button onward also
            // take DevicesManager, and the light sensor factory additionally takes the system
            // model.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliGroupRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliLineBallastRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputGenericRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputOccupancyRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliLineInputPushButtonRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliButtonRuntimeBlockFactory(
                    DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliPresenceRuntimeBlockFactory(
                    DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliLightSensorRuntimeBlockFactory(
                    _modelLifetimeManager.SystemModel,
                    DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel,
                    SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliGenericInputRuntimeBlockFactory(
                    DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliAbsoluteInputRuntimeBlockFactory(
                    DevicesManager, _modelLifetimeManager.DesignTimeWorkflowModel, SympholightDaliManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new ModbusDeviceRuntimeBlockFactory(_modelLifetimeManager.DesignTimeWorkflowModel,
                                                    SympholightModbusManager));
            RuntimeWorkflowModel.RegisterBlockFactory(
                BoolToEventRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                DataChangedEventRuntimeBlockFactory.Instance);
            // The UDP receiver and sender share the UdpClientManager created near the top of this
            // method with the network receiver registered at the end.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new UdpReceiverRuntimeBlockFactory(UdpClientManager));
            RuntimeWorkflowModel.RegisterBlockFactory(new UdpSenderRuntimeBlockFactory(UdpClientManager));
            // Both MQTT runtime factories are constructed without arguments, just as their
            // design-time factories come from Instance.
            RuntimeWorkflowModel.RegisterBlockFactory(new MqttSenderRuntimeBlockFactory());
            RuntimeWorkflowModel.RegisterBlockFactory(new MqttReceiverRuntimeBlockFactory());
            // Set property and invoke method come from Instance, while get property and check
            // property are built with the runtimeContent parameter.
            RuntimeWorkflowModel.RegisterBlockFactory(SetObjectPropertyRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(new GetObjectPropertyRuntimeBlockFactory(runtimeContent));
            RuntimeWorkflowModel.RegisterBlockFactory(new CheckObjectPropertyRuntimeBlockFactory(runtimeContent));
            RuntimeWorkflowModel.RegisterBlockFactory(InvokeObjectMethodRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(new ApSliderRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApToggleButtonRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApButtonRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            // Label, edit text and password text receive ShowFileManager and the engine cast in
            // addition to the content and model that every Ap runtime factory gets.
            RuntimeWorkflowModel.RegisterBlockFactory(new ApLabelRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel, ShowFileManager,
                (EngineCore)Engine));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApEditTextRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel, ShowFileManager,
                (EngineCore)Engine));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApPasswordTextRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel, ShowFileManager,
                (EngineCore)Engine));
            // Image is the only Ap runtime factory given MediaManager.
            RuntimeWorkflowModel.RegisterBlockFactory(new ApImageRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel, MediaManager));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApIFrameRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApColorPickerBoxRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApColorPickerWheelRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));
            RuntimeWorkflowModel.RegisterBlockFactory(new ApPageNavigationRuntimeBlockFactory(runtimeContent,
                _modelLifetimeManager.DesignTimeWorkflowModel));

            RuntimeWorkflowModel.RegisterBlockFactory(
                new ScriptRuntimeBlockFactory(
                    _modelLifetimeManager.DesignTimeWorkflowModel,
                    _modelLifetimeManager.ScriptModel));
            RuntimeWorkflowModel.RegisterBlockFactory(MovingAverageRuntimeBlockFactory.Instance);
            // The daylight threshold design-time factory came from Instance, but the runtime one
            // needs ShowFileManager and the engine cast.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaylightThresholdValueRuntimeBlockFactory(ShowFileManager,
                    (EngineCore)Engine));
            RuntimeWorkflowModel.RegisterBlockFactory(PidControllerRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(ToggleRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(SingleDelayRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(SwitchCaseRuntimeBlockFactory.Instance);
            // The template runtime factories come late in the runtime list, whereas their
            // design-time factories were registered first.
            RuntimeWorkflowModel.RegisterBlockFactory(TemplateRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(TemplateInputRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(TemplateOutputRuntimeBlockFactory.Instance);
            // The DALI observer runtime factory takes the DALI manager, layout model and system
            // model, and no topology observer.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new DaliObserverRuntimeBlockFactory(
                    SympholightDaliManager,
                    _modelLifetimeManager.LayoutModel,
                    _modelLifetimeManager.SystemModel));
            RuntimeWorkflowModel.RegisterBlockFactory(
                SummationRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                SubstractionRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                MultiplicationRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                DivisionRuntimeBlockFactory.Instance);
            RuntimeWorkflowModel.RegisterBlockFactory(
                new HumanCentricLightingRuntimeBlockFactory(DateTimeProvider));
            // The SymplTrace controller runtime factory takes SymplTraceInterfaceRepository. The
            // sensor runtime factory below does not.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceControllerRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider,
                    SymplTraceInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceSensorRuntimeBlockFactory(DevicesManager,
                    _modelLifetimeManager.DesignTimeWorkflowModel, FunctionalInterfaceProvider));
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SymplTraceTagTriggerRuntimeBlockFactory(
                    SymplTraceInterfaceRepository));
            RuntimeWorkflowModel.RegisterBlockFactory(EventToValueRuntimeBlockFactory.Instance);
            // Sequencer control is built from OutputSequencer and the runtimeContent parameter,
            // while its design-time factory came from Instance.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SequencerControlRuntimeBlockFactory(OutputSequencer, runtimeContent));
            // System status takes the widest set of dependencies here: configuration, hardware
            // base, DevicesManager, the engine cast, PlatformFeatures, ShowFileManager and
            // runtimeContent.
            RuntimeWorkflowModel.RegisterBlockFactory(
                new SystemStatusRuntimeBlockFactory(_configuration, _hardwareBase, DevicesManager, (EngineCore)Engine,
                    PlatformFeatures, ShowFileManager, runtimeContent));
            // The network sender is built with no arguments, while the network receiver two lines
            // below shares UdpClientManager with the UDP factories.
            RuntimeWorkflowModel.RegisterBlockFactory(new NetworkSenderRuntimeBlockFactory());
            RuntimeWorkflowModel.RegisterBlockFactory(new TimeFadeRuntimeBlockFactory());
            RuntimeWorkflowModel.RegisterBlockFactory(new NetworkReceiverRuntimeBlockFactory(UdpClientManager));
            RuntimeWorkflowModel.RegisterBlockFactory(EventFilterRuntimeBlockFactory.Instance);
            // The scheduler is initialized only once it is attached to the design-time model, the
            // workflow model observer built on it exists, and every factory registration on both
            // models has run.
            WorkflowScheduler.Initialize();
            // This message is reached only when every constructor and registration above completed
            // without throwing.
            _log.Info("Automation initialized successfully.");
        }
        #endregion
        #endregion
    }
}
