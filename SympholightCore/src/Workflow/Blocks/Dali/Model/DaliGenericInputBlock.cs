/*
 * Describes the DALI generic input workflow block: a static type with six output ports and three
 * boolean properties, a design-time block that shows or hides two ports as those properties
 * change, and a factory for layout targets. CreateBlockType first adds attributes to the value
 * ports, then builds the block type from the ports and properties. The event value and resolution
 * ports start hidden. OnPropertyChanged keeps their hidden flags in step with the show-event-value
 * and percent properties, whose defaults also leave both ports hidden.
 */
using SympholightCore.Properties;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    /// <summary>
    /// Workflow Block Type for Physical Layer Generic Input
    /// </summary>
    internal static class DaliGenericInputBlock
    {
        #region Properties

        /// <summary>
        /// The property identifiers are kept as separate strings because OnPropertyChanged compares
        /// incoming property identifiers against them.
        /// </summary>
        internal static readonly string PropIdIsValueOutInPercent = "IsValueOutInPercent";
        internal static readonly string PropIdDoValueEventOnlyOnChanges = "DoValueEventOnlyOnChanges";
        internal static readonly string PropIdIsShowEventValue = "IsShowEventValue";


        #region Getter functions/ Setter functions

        /// <summary>
        /// Defaults to true. With percent on, OnPropertyChanged hides the Resolution port.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor IsValueOutInPercent =
            new BoolBlockPropertyDescriptor(PropIdIsValueOutInPercent,
                "Value in Percent",
                true,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Show the value, value min and max in percent.");

        public static readonly BoolBlockPropertyDescriptor DoValueEventOnlyOnChanges =
          new BoolBlockPropertyDescriptor(PropIdDoValueEventOnlyOnChanges,
              "Only Value Changes",
              true,
              WorkflowPropertyAccess.DesignTimeRuntimeReadable,
              "Enable this if you will get events only on value changes.");
        
        /// <summary>
        /// Defaults to false, which matches EventValueOut starting hidden in CreateBlockType.
        /// Turning it on unhides that port.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor IsShowEventValue =
          new BoolBlockPropertyDescriptor(PropIdIsShowEventValue,
              "Show Event Value",
              false,
              WorkflowPropertyAccess.DesignTimeRuntimeReadable,
              "Enable this if you will see the Event Value out port.");

        #endregion

        #endregion

        #region Ports

        /// <summary>
        /// The port identifier strings are passed to the descriptors; the design-time block looks
        /// ports up through the descriptor objects themselves.
        /// </summary>
        internal static readonly string PortIdEventValueOut = "EventValueOut";
        internal static readonly Int64PortDescriptor EventValueOut =
            new Int64PortDescriptor(PortIdEventValueOut,
                "Event Value",
                PortDirection.Out,
                AllowedPortModes.Active, null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);

        internal static readonly string PortIdValueOut = "ValueOut";
        internal static readonly DoublePortDescriptor ValueOut =
            new DoublePortDescriptor(PortIdValueOut,
                "Value",
                PortDirection.Out,
                AllowedPortModes.Active, null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);

        internal static readonly string PortIdValueMinOut = "ValueMinOut";
        internal static readonly DoublePortDescriptor ValueMinOut =
            new DoublePortDescriptor(PortIdValueMinOut,
                "Value Min",
                PortDirection.Out,
                AllowedPortModes.Active, null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);

        internal static readonly string PortIdValueMaxOut = "ValueMaxOut";
        internal static readonly DoublePortDescriptor ValueMaxOut =
            new DoublePortDescriptor(PortIdValueMaxOut,
                "Value Max",
                PortDirection.Out,
                AllowedPortModes.Active, null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);

        internal static readonly string PortIdResolutionOut = "ResolutionOut";
        /// <summary>
        /// Integer output. It is hidden at creation and becomes visible only when
        /// IsValueOutInPercent is false.
        /// </summary>
        internal static readonly Int64PortDescriptor ResolutionOut =
            new Int64PortDescriptor(PortIdResolutionOut,
                "Resolution",
                PortDirection.Out,
                AllowedPortModes.Active, null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);

        /// <summary>
        /// This event port gets no attributes from CreateBlockType.
        /// </summary>
        internal static readonly string PortIdNewValueEventOut = "NewValueEventOut";
        internal static readonly EventOutPortDescriptor NewValueEventOut =
           new EventOutPortDescriptor(PortIdNewValueEventOut,
               "New Value");


        #endregion

        #region Block Type

        /// <summary>
        /// The related block type.
        /// </summary>
        internal static readonly IBlockType Type =
            CreateBlockType();

        /// <summary>
        /// Factory method to create a related block type.
        /// </summary>
        /// <returns>The block type.</returns>
        private static IBlockType CreateBlockType()
        {
            #region Ports

            // Runs once during static initialization. It works only because Type is declared after
            // every port and property field, so all of them are already assigned here.
            foreach (PortDescriptor port in new PortDescriptor[]
            {
                ValueOut,
                ValueMinOut,
                ValueMaxOut,
                ResolutionOut,
            })
            {
                // The four value-type outputs share ScheduleBlock resume behaviour and unqueued
                // input values. EventValueOut gets the same two attributes in the next loop.
                port.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
                port.AddAttributes(new PortInputValuesUnqueuedAttribute());
            }

            // Starts hidden to match IsValueOutInPercent defaulting to true. OnPropertyChanged
            // later casts this attribute, so the port must keep it.
            ResolutionOut.AddAttributes(new PortHiddenAttribute(true));

            foreach (PortDescriptor port in new PortDescriptor[]
            {
                 EventValueOut,
            })
            {
                port.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
                port.AddAttributes(new PortInputValuesUnqueuedAttribute());
                // Starts hidden to match IsShowEventValue defaulting to false. As with
                // ResolutionOut, OnPropertyChanged expects this attribute to exist.
                port.AddAttributes(new PortHiddenAttribute(true));
            }

            #endregion

            #region Block Type

            // The output ports come first, ending with the single event output.
            var portDescriptors = new PortDescriptor[]
            {
                #region Out

                EventValueOut,
                ValueOut,
                ValueMinOut,
                ValueMaxOut,
                ResolutionOut,

                #endregion

                #region Event Out

                NewValueEventOut,

                #endregion
            };

            var blockPropertyDescriptors = new BlockPropertyDescriptor[]
            {
                IsValueOutInPercent,
                DoValueEventOnlyOnChanges,
                IsShowEventValue,
            };

            // No interchangeable inputs are declared; the empty array is passed to the block type
            // as it is.
            var interchangableInputDescriptors = new InterchangeableInputDescriptor[]
            {

            };

            return new BlockType(
                "DaliGenericInput",
                "DALI Generic Input",
                false,
                false,
                portDescriptors,
                blockPropertyDescriptors,
                interchangableInputDescriptors);

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Beyond the fixed block type, this block only reacts to property changes by toggling the
    /// hidden flags on two of its ports.
    /// </summary>
    internal sealed class DaliGenericInputDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        #region Design Time Block Methods


        public DaliGenericInputDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        : base(owner, DaliGenericInputBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }

        /// <summary>
        /// Only two of the three properties are handled here. DoValueEventOnlyOnChanges and any
        /// other identifier fall through with nothing done beyond the base call.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The base handling runs first, before the port visibility is adjusted.
            base.OnPropertyChanged(property);

            if (property.Identifier == DaliGenericInputBlock.PropIdIsShowEventValue)
            {
                if (property != null && property.Value != null)
                {
                    // The value is cast directly to bool, so the property is expected to hold a
                    // boxed boolean. A non-null value of another type would throw here.
                    var isShow = (bool)property.Value;

                    // Reads the hidden attribute added in CreateBlockType from this block's
                    // EventValueOut port and flips it: isShow true gives Hidden false.
                    PortHiddenAttribute attr = (PortHiddenAttribute)GetPort(DaliGenericInputBlock.EventValueOut).GetAttribute(PortHiddenAttribute.AttributeID);
                    attr.Hidden = !isShow;
                }
               
            }
            else if (property.Identifier == DaliGenericInputBlock.PropIdIsValueOutInPercent)
            {
                if (property != null && property.Value != null)
                {
                    // isShow is the negation of the percent flag. For example, a percent value of
                    // true gives isShow false.
                    var isShow = !(bool)(property != null ? property.Value : null);

                    PortHiddenAttribute attr =   (PortHiddenAttribute)GetPort(DaliGenericInputBlock.ResolutionOut).GetAttribute(PortHiddenAttribute.AttributeID);
                    // Hidden = !isShow, so Hidden ends up equal to the percent flag. With percent
                    // true, Resolution is hidden; with percent false, it is shown.
                    attr.Hidden = !isShow;
                }
            }
        }
        #endregion
    }

    internal sealed class DaliGenericInputDesignTimeBlockFactory : LayoutDeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static palette entry under the DALI group with the name Generic Input, shared by every
        /// factory instance.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
        "DALI",
            "Generic Input",
            90,
            3,
            string.Empty,
            "Use this block to include DALI Generic Input in the Workflow Designer, e.g. to get values from generic instances.",
            true,
            true
        );

        public DaliGenericInputDesignTimeBlockFactory(
            IDevicesManager devicesManager,
            WorkflowShowTopologyObserver topologyObserver,
            IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel,
            ISynchronizationTarget synchronizationTarget)
        : base(DaliGenericInputBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }


        #region LayoutDeviceWorkflowDesignTimeBlockFactory Methods

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(
          IDesignTimeWorkflowModel owner,
          string targetId,
          double posX, double posY,
          Guid tabView,
          Guid blockId,
          WorkflowScheduleModes scheduleMode,
          Guid scheduleInstance)
        {
            // The hardware id is resolved from targetId through the base class. All other
            // arguments pass straight into the design-time block.
            return new DaliGenericInputDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #endregion
    }
}
