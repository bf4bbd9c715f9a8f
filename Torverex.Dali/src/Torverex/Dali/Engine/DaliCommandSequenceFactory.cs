/*
 * Turns a property's pending read or write into an ordered list of DALI bus commands for the real
 * device that owns the property. CreateDaliCommandSequence picks the property's setter or getter
 * sequence type, finds the owning DaliRealDevice two Parent levels up, and adds commands aimed at
 * that device's short address in one switch. Writes usually load a data transfer register (DTR0,
 * DTR1 or DTR2) first and then send a command that takes its value from that register.
 * Device-type-6 and type-8 commands each follow an EnableDeviceType command. Multi-byte reads use
 * QueryResultsRemap or EvaluateOrder to say how replies combine. A static counter hands out
 * sequence ids, and two helpers pull the digits out of a text.
 */
using System;
using System.Diagnostics;
using Torverex.Dali.Engine.Commands;
using static Torverex.Dali.Engine.Commands.DaliCommand;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Dali.Engine.Commands.StdInput;
using Torverex.Dali.Engine.Commands.StdInput.Absolute;
using Torverex.Dali.Engine.Commands.StdInput.LightSensor;
using Torverex.Dali.Engine.Commands.StdInput.OccupancySensor;
using Torverex.Dali.Engine.Commands.StdInput.PushButton;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Static class whose only mutable state is _currentSequenceId; every other member works only
    /// on its arguments.
    /// </summary>
    internal static class DaliCommandSequenceFactory
    {
        /// <summary>
        /// Id most recently returned by GetNewSequenceId. It starts at 0 and each call moves it
        /// forward before returning, so the first id handed out is 1.
        /// </summary>
        private static uint _currentSequenceId;

        #region Operation type

        /// <summary>
        /// Chooses which of the property's two sequence types CreateDaliCommandSequence uses:
        /// Setter reads SetterDaliCommandSequenceType and Getter reads
        /// GetterDaliCommandSequenceType.
        /// </summary>
        internal enum OperationType
        {
            Setter,
            Getter
        }

        #endregion

        #region enum DaliCommandSequenceType

        /// <summary>
        /// Each property stores one of these values for its setter and one for its getter, and the
        /// switch in CreateDaliCommandSequence maps each value to a command list. Checked case by
        /// case, every member except None has a case in that switch. None falls to the default
        /// branch, which throws, as long as a real device was found first.
        /// </summary>
        internal enum DaliCommandSequenceType
        {
            /// <summary>
            /// Has no case in the switch, so asking for a sequence of this type for a property on a
            /// real device throws ArgumentException.
            /// </summary>
            None,
            Std1SetArcValue,
            Std1GetArcValue,
            Std1GetRandomAddress,
            Std1GetVersionNo,
            Std1SetGroup,
            Std1GetGroup,
            Std1SetMinLevel,
            Std1GetMinLevel,
            Std1SetMaxLevel,
            Std1GetMaxLevel,
            Std1SetSystemFailureLevel,
            Std1GetSystemFailureLevel,
            Std1SetPowerOnLevel,
            Std1GetPowerOnLevel,
            Std1SetFadeTime,
            Std1GetFadeTime,
            Std1SetFadeRate,
            Std1GetFadeRate,
            Std1GetStatus,
            Std1GetDeviceType,
            Std1SetSceneLevel,
            Std1GetSceneLevel,
            Std1Dt6SetDimmingCurve,
            Std1Dt6GetDimmingCurve,
            Std1Dt6GetPossibleOperatingModes,
            Std1Dt6GetOperatingMode,
            Std1Dt8GetColorTypeFeatures,
            Std1Dt8SetGearFeaturesStatus,
            Std1Dt8GetGearFeaturesStatus,
            Std1Dt8GetColorTemperatureTc,
            Std1Dt8SetColorTemperatureScene,
            Std1Dt8GetColorTemperatureScene,
            Std1Dt8SetColorTemperatureTcPhysicalWarmest,
            Std1Dt8GetColorTemperatureTcPhysicalWarmest,
            Std1Dt8SetColorTemperatureTcPhysicalCoolest,
            Std1Dt8GetColorTemperatureTcPhysicalCoolest,
            Std1Dt8SetColorTemperatureTcWarmest,
            Std1Dt8GetColorTemperatureTcWarmest,
            Std1Dt8SetColorTemperatureTcCoolest,
            Std1Dt8GetColorTemperatureTcCoolest,
            Std1Dt8SetRgbwafControl,
            Std1Dt8SetAssignedColor,
            Std1Dt8SetRgbScene,
            Std1Dt8GetRgbScene,
            Std2SetExtendedFadeTime,
            Std2GetExtendedFadeTime,
            OsmGetRandomAddress,
            OsmGetVersionNo,
            OsmGetPlugAndPlayType,
            OsmGetConfigurationFeatures,
            OsmSetMasterConfigurationId,
            OsmGetStatus,
            OsmGetEventLow,
            OsmGetEventHigh,
            OsmGetEventHighLow,
            OsmGetInputChannel0,
            OsmGetMasterResolution,
            /// <summary>
            /// The Inp values address one instance of an input device; their cases pass
            /// daliProperty.InstanceNo along with the short address.
            /// </summary>
            InpGetRandomAddress,
            InpGetVersionNo,
            InpGetDeviceStatus,
            InpGetInstanceValueLatch,
            InpGetInstanceResolution,
            InpSetInstanceEventScheme,
            InpGetInstanceEventScheme,
            InpSetInstanceEventPriority,
            InpGetInstanceEventPriority,
            InpSetInstanceEventFilter,
            InpGetInstanceEventFilter,
            InpSetInstancePrimaryGroup,
            InpGetInstancePrimaryGroup,
            InpSetInstanceGroup1,
            InpGetInstanceGroup1,
            InpSetInstanceGroup2,
            InpGetInstanceGroup2,
            InpGetInstanceFeaturesSupported,
            InpGetInstanceStatus,
            InpSetInstanceLsHysteresis,
            InpGetInstanceLsHysteresis,
            InpSetInstanceLsHysteresisMin,
            InpGetInstanceLsHysteresisMin,
            InpSetInstanceLsReportTimer,
            InpGetInstanceLsReportTimer,
            InpSetInstanceLsDeadtimeTimer,
            InpGetInstanceLsDeadtimeTimer,
            InpSetInstanceOsHoldTimer,
            InpGetInstanceOsHoldTimer,
            InpSetInstanceOsReportTimer,
            InpGetInstanceOsReportTimer,
            InpSetInstanceOsDeadtimeTimer,
            InpGetInstanceOsDeadtimeTimer,
            InpGetInstancePbShortTimerMin,
            InpGetInstancePbDoubleTimerMin,
            InpSetInstancePbShortTimer,
            InpGetInstancePbShortTimer,
            InpSetInstancePbDoubleTimer,
            InpGetInstancePbDoubleTimer,
            InpSetInstancePbRepeatTimer,
            InpGetInstancePbRepeatTimer,
            InpSetInstancePbStuckTimer,
            InpGetInstancePbStuckTimer,
            InpGetInstanceAbIsSwitch,
            InpSetInstanceAbReportTimer,
            InpGetInstanceAbReportTimer,
            InpSetInstanceAbDeadtimeTimer,
            InpGetInstanceAbDeadtimeTimer
        }

        #endregion
        /// <summary>
        /// Returns the next id from the shared counter. After uint.MaxValue it starts again at 0,
        /// so the ids run 4294967294, 4294967295, 0, 1, and 0 appears only after a wrap. The read
        /// and update are not locked.
        /// </summary>
        public static uint GetNewSequenceId()
        {
            // Explicit wrap test, so the counter never relies on unchecked overflow to go from
            // uint.MaxValue back to 0.
            if (_currentSequenceId == uint.MaxValue) _currentSequenceId = 0;
            else _currentSequenceId++;

            // Returns the updated value, so the caller gets the new id and not the previous one.
            return _currentSequenceId;
        }

        /// <summary>
        /// Creates a DaliCommandSequence for the given DaliBaseProperty and the given setter or getter sequence type.
        /// </summary>
        /// <param name="daliProperty">a non-null reference to the DaliBaseProperty.</param>
        /// <param name="transactionId">the id of the transaction the sequence belongs to.</param>
        /// <param name="operationType">OperationType.Setter or OperationType.Getter</param>
        /// <returns>the created sequence, or null if the property does not belong to a real device.</returns>
        public static DaliCommandSequence CreateDaliCommandSequence(DaliBaseProperty daliProperty, int transactionId, OperationType operationType)
        {
            // A null property is rejected before a sequence is built or any Parent is followed.
            if (daliProperty == null) throw new ArgumentException("property is null");

            // Default result that most cases append to. Some cases assign a specialised
            // DaliCommandSequence subtype to this variable instead, which discards this object.
            DaliCommandSequence sequence = new DaliCommandSequence(daliProperty, transactionId);

            // The operation type only selects which stored sequence type to use. A Getter call
            // whose stored getter type is a setter value still produces the setter's commands.
            DaliCommandSequenceType daliCommandSequenceType;
            // Any value other than Setter takes the else branch and uses the getter type.
            if (operationType == OperationType.Setter)
                daliCommandSequenceType = daliProperty.SetterDaliCommandSequenceType;
            else
                daliCommandSequenceType = daliProperty.GetterDaliCommandSequenceType;

            // The real device is the property's grandparent. If the property has no parent, the
            // parent has no parent, or the grandparent is not a DaliRealDevice, the result is
            // null.
            DaliRealDevice realDevice = daliProperty.Parent?.Parent as DaliRealDevice;
            // This exit comes before the switch, so a property with no real device returns null
            // even when its sequence type is None or unsupported and would otherwise throw.
            if (realDevice == null)
            {
                // Diagnostic output only. Debug.WriteLine is compiled in only when DEBUG is
                // defined, so release builds return null silently.
                Debug.WriteLine($"daliRealDevice is null, daliProperty: {daliProperty.Name}");
                return null;
            }
            // ------------------------------------------------------
            // --- Do not add any more code before this line... -----
            // ------------------------------------------------------
            switch (daliCommandSequenceType)
            {
                #region setter/getter for DaliIntProperty
                // Sends the ballast's current PropObjTargetLevel, not daliProperty.Value, as a
                // direct arc power command. For a real device that is not a DaliRealBallast,
                // nothing is added and an empty sequence is returned instead of null.
                case DaliCommandSequenceType.Std1SetArcValue:

                    DaliRealBallast daliRealBallast = realDevice as DaliRealBallast;
                    if (daliRealBallast != null)
                    {
                        // The level is cast to byte. Every addressed command in this switch passes
                        // DaliAddressType.Broadcast together with the device's short address.
                        sequence.Add(new Std1DirectArcPowerControl(DaliAddressType.Broadcast, daliRealBallast.PropObjShortAddress.Value, (byte)daliRealBallast.PropObjTargetLevel.Value));
                    }
                    break;

                #region getter

                // The getter cases below add only query commands and never load a DTR first.
                case DaliCommandSequenceType.Std1GetArcValue:
                    sequence.Add(new Std1QueryActualLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Reads the random address one byte per query, in the order L, M, H. No
                // QueryResultsRemap entries are added, unlike OsmGetEventHighLow.
                case DaliCommandSequenceType.Std1GetRandomAddress:
                    sequence.Add(new Std1QueryRandomAddressL(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1QueryRandomAddressM(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1QueryRandomAddressH(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1GetVersionNo:
                    sequence.Add(new Std1QueryVersionNo(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Group membership is written only when the requested mask differs from the
                // confirmed one. Otherwise, or for a non-ballast device, the plain sequence with
                // no commands is returned.
                case DaliCommandSequenceType.Std1SetGroup:

                    DaliRealBallast dr = realDevice as DaliRealBallast;
                    if (dr != null)
                    {
                        // Comparing Value with ConfirmedValue skips bus traffic when the device
                        // already has the wanted groups. For example, a Value of 0x0005 and a
                        // ConfirmedValue of 0x0005 add nothing.
                        if (dr.PropObjMemberOfGroups.Value != dr.PropObjMemberOfGroups.ConfirmedValue)
                        {
                            // Replaces the default sequence with a DaliStd1SetterGroupsCmdSeq and
                            // gives it both masks as ushort, one bit per group 0 to 15. That type
                            // builds the commands itself, so it sees both the old and new
                            // membership.
                            sequence = new DaliStd1SetterGroupsCmdSeq(daliProperty, transactionId, dr.PropObjShortAddress.Value, (ushort)dr.PropObjMemberOfGroups.Value, (ushort)dr.PropObjMemberOfGroups.ConfirmedValue);
                        }
                    }
                    break;

                // Group membership comes back as two one-byte replies, groups 0 to 7 then groups 8
                // to 15.
                case DaliCommandSequenceType.Std1GetGroup:
                    sequence.Add(new Std1QueryGroups0To7(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1QueryGroups8To15(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Register-then-apply pattern used by most setters: DTR0 gets the property value
                // as a byte, then a FromDtr0 command tells the device to take its value from DTR0.
                // Swapping the two would apply whatever DTR0 held before.
                case DaliCommandSequenceType.Std1SetMinLevel:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetMinLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Min, max, system failure and power-on levels each use a single query.
                case DaliCommandSequenceType.Std1GetMinLevel:
                    sequence.Add(new Std1QueryMinLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Same DTR0-then-FromDtr0 order as the min level.
                case DaliCommandSequenceType.Std1SetMaxLevel:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetMaxLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1GetMaxLevel:
                    sequence.Add(new Std1QueryMaxLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Same two-step DTR0 pattern, for the system failure level.
                case DaliCommandSequenceType.Std1SetSystemFailureLevel:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetSystemFailureLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1GetSystemFailureLevel:
                    sequence.Add(new Std1QuerySystemFailureLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Same two-step DTR0 pattern, for the power-on level.
                case DaliCommandSequenceType.Std1SetPowerOnLevel:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetPowerOnLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1GetPowerOnLevel:
                    sequence.Add(new Std1QueryPowerOnLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Same two-step DTR0 pattern, for the fade time.
                case DaliCommandSequenceType.Std1SetFadeTime:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetFadeTimeFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Unlike the fade-time setter, the getter hands the work to
                // DaliStd1GetterFadeTimeCmdSeq, which gets only the short address. This case adds
                // no commands itself.
                case DaliCommandSequenceType.Std1GetFadeTime:
                    sequence = new DaliStd1GetterFadeTimeCmdSeq(daliProperty, transactionId, realDevice.PropObjShortAddress.Value);
                    break;

                // Same two-step DTR0 pattern, for the fade rate.
                case DaliCommandSequenceType.Std1SetFadeRate:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1SetFadeRateFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Like the fade-time getter, a dedicated sequence type replaces the default one.
                case DaliCommandSequenceType.Std1GetFadeRate:
                    sequence = new DaliStd1GetterFadeRateCmdSeq(daliProperty, transactionId, realDevice.PropObjShortAddress.Value);
                    break;
                // Status and device type are single-byte queries.
                case DaliCommandSequenceType.Std1GetStatus:
                    sequence.Add(new Std1QueryStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1GetDeviceType:
                    sequence.Add(new Std1QueryDeviceType(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Works only for a ballast whose property has a "SceneNo" parameter below 16, so
                // scenes 0 to 15. Any other case returns an empty sequence. The level comes from
                // the ballast's PropObjScenes entry, not from daliProperty.Value.
                case DaliCommandSequenceType.Std1SetSceneLevel:
                    DaliRealBallast dsetsceneRB = realDevice as DaliRealBallast;
                    if (dsetsceneRB != null && daliProperty.Params.ContainsKey("SceneNo"))
                    {
                        byte scene = (byte)daliProperty.Params["SceneNo"];
                        if (scene < 16)
                        {
                            // A stored level of 255 is treated as a request to remove the device
                            // from the scene, not as a level to store.
                            if (dsetsceneRB.PropObjScenes[scene].Value == 255)
                            {
                                // remove
                                if (dsetsceneRB.PropObjScenes[scene].State != DaliBaseProperty.ValueState.Confirmed)
                                    sequence.Add(new Std1RemoveFromScene(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                            else
                            {
                                // Storing a scene loads the level into DTR0 and then sends
                                // SetSceneLevelFromDtr0 for the chosen scene number.
                                sequence.Add(new Std1Dtr0((byte)dsetsceneRB.PropObjScenes[scene].Value));
                                sequence.Add(new Std1SetSceneLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                        }
                    }
                    break;

                // Reads the level of one scene. It has the same ballast, "SceneNo" and below-16
                // conditions as the setter, and otherwise gives an empty sequence.
                case DaliCommandSequenceType.Std1GetSceneLevel:
                    DaliRealBallast dgetsceneRB = realDevice as DaliRealBallast;
                    if (dgetsceneRB != null && daliProperty.Params.ContainsKey("SceneNo"))
                    {
                        byte scene = (byte)daliProperty.Params["SceneNo"];
                        if (scene < 16)
                        {
                            sequence.Add(new Std1QuerySceneLevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                        }
                    }
                    break;
                #endregion

                #endregion setter/getter for DaliIntProperty

                #region setter/getter for DaliEnumProperty

                // These two getters are deliberately empty: the returned sequence holds no
                // commands, and the scene setters below do not have matching getters.
                case DaliCommandSequenceType.Std1Dt8GetColorTemperatureScene:
                case DaliCommandSequenceType.Std1Dt8GetRgbScene:
                    break;

                // Device type 6 commands: EnableDeviceType(6) is placed immediately before each
                // type-6 command so the device reads that command as type-specific.
                case DaliCommandSequenceType.Std1Dt6GetDimmingCurve:
                    sequence.Add(new Std1EnableDeviceType(6));
                    sequence.Add(new Std1Type6QueryDimmingCurve(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // DTR0 is loaded before the enable command, so the enable stays directly ahead of
                // SelectDimmingCurve.
                case DaliCommandSequenceType.Std1Dt6SetDimmingCurve:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1EnableDeviceType(6));
                    sequence.Add(new Std1Type6SelectDimmingCurve(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1Dt6GetPossibleOperatingModes:
                    sequence.Add(new Std1EnableDeviceType(6));
                    sequence.Add(new Std1Type6QueryPossibleOperatingModes(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1Dt6GetOperatingMode:
                    sequence.Add(new Std1EnableDeviceType(6));
                    sequence.Add(new Std1Type6QueryOperatingMode(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Type 8 follows the same layout: the DTR load, then EnableDeviceType(8), then the
                // type-8 command.
                case DaliCommandSequenceType.Std1Dt8SetGearFeaturesStatus:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8StoreGearFeaturesStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std1Dt8GetGearFeaturesStatus:
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8QueryGearFeaturesStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Single query, preceded only by the type-8 enable because no DTR selector is
                // needed.
                case DaliCommandSequenceType.Std1Dt8GetColorTypeFeatures:
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8QueryColorTypeFeatures(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                    // DTR0 is set to a fixed selector before the colour value query. The device's
                    // answer is then read back through two DTR content queries.
                    case DaliCommandSequenceType.Std1Dt8GetColorTemperatureTc:
                    sequence.Add(new Std1Dtr0(0x02));
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8QueryColorValueByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1QueryContentDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1QueryContentDtr1(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    // One remap entry per query, in send order: the reply to QueryColorValueByDtr0
                    // gets -1, and the DTR0 and DTR1 readbacks get slots 0 and 1.
                    sequence.QueryResultsRemap.Add(-1);
                    sequence.QueryResultsRemap.Add(0); //LSB
                    sequence.QueryResultsRemap.Add(1); //MSB fow low mired
                    break;

                // Needs a ballast and a "SceneNo" below 16. Removal is sent only while the scene
                // entry's State is below RequestedQueued, which is a different test from the !=
                // Confirmed test in Std1SetSceneLevel.
                case DaliCommandSequenceType.Std1Dt8SetColorTemperatureScene:
                    if ((realDevice is DaliRealBallast dsetSceneRB) && daliProperty.Params.ContainsKey("SceneNo"))
                    {
                        byte scene = (byte)daliProperty.Params["SceneNo"];
                        if (scene < 16)
                        {
                            if (dsetSceneRB.PropObjScenes[scene].Value == 255)
                            {
                                // remove
                                if (dsetSceneRB.PropObjScenes[scene].State < DaliBaseProperty.ValueState.RequestedQueued)
                                    sequence.Add(new Std1RemoveFromScene(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                            else
                            {
                                // Step 1: Set the temporary color temperature
                                DaliUIntProperty uintProp = daliProperty as DaliUIntProperty;
                                // Falls back to 0xFFFF when the property is not a
                                // DaliUIntProperty, so DTR0 and DTR1 both become 0xFF.
                                uint targetColorTemperature = (uint?)uintProp?.Value ?? 0xFFFF;
                                // The 16-bit temperature is split over two registers. For example,
                                // 370 is 0x0172, so DTR0 gets 0x72 and DTR1 gets 0x01.
                                sequence.Add(new Std1Dtr0((byte)(targetColorTemperature & 0xFF)));
                                sequence.Add(new Std1Dtr1((byte)((targetColorTemperature >> 8) & 0xFF)));
                                sequence.Add(new Std1EnableDeviceType(8));
                                // This only sets a temporary colour temperature. The two commands
                                // after it store it into the scene together with the scene's
                                // level.
                                sequence.Add(new Std1Type8SetTemporaryColorTemperatureTc(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));

                                // Step 2: Store the color temperature to the scene
                                sequence.Add(new Std1Dtr0((byte)dsetSceneRB.PropObjScenes[scene].Value));
                                // This is the standard scene store; it does not follow a type-8
                                // enable, and it sends the same DTR0 level as Std1SetSceneLevel.
                                sequence.Add(new Std1SetSceneLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                        }
                    }
                    break;

                // The four colour temperature limits share one helper, which differs only by the
                // limit type it writes to DTR2.
                case DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcPhysicalWarmest:
                    AddCommandsForSetColorTemperatureMinMax(sequence, realDevice, daliProperty, DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcPhysicalWarmest);
                    break;

                // The four limit reads share one helper, which differs only by the selector it
                // writes to DTR0.
                case DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcPhysicalWarmest:
                    AddCommandsForGetColorTemperatureMinMax(sequence, realDevice, DaliStdDt8QueryColorValueType.ColorTemperatureTcPhysicalWarmest);
                    break;

                case DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcPhysicalCoolest:
                    AddCommandsForSetColorTemperatureMinMax(sequence, realDevice, daliProperty, DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcPhysicalCoolest);
                    break;

                case DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcPhysicalCoolest:
                    AddCommandsForGetColorTemperatureMinMax(sequence, realDevice, DaliStdDt8QueryColorValueType.ColorTemperatureTcPhysicalCoolest);
                    break;

                case DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcWarmest:
                    AddCommandsForSetColorTemperatureMinMax(sequence, realDevice, daliProperty, DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcWarmest);
                    break;

                case DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcWarmest:
                    AddCommandsForGetColorTemperatureMinMax(sequence, realDevice, DaliStdDt8QueryColorValueType.ColorTemperatureTcWarmest);
                    break;

                case DaliCommandSequenceType.Std1Dt8SetColorTemperatureTcCoolest:
                    AddCommandsForSetColorTemperatureMinMax(sequence, realDevice, daliProperty, DaliStdDt8StoreColorTemperatureTcLimitType.ColorTemperatureTcCoolest);
                    break;

                case DaliCommandSequenceType.Std1Dt8GetColorTemperatureTcCoolest:
                    AddCommandsForGetColorTemperatureMinMax(sequence, realDevice, DaliStdDt8QueryColorValueType.ColorTemperatureTcCoolest);
                    break;

                // Sets the temporary RGBWAF control byte from the property value using the DTR0,
                // enable, command order.
                case DaliCommandSequenceType.Std1Dt8SetRgbwafControl:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8SetTemporaryRgbwafControl(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Each type-8 command gets its own EnableDeviceType(8), so the enable is repeated
                // before Activate even though AssignColorToLinkedChannel already had one.
                case DaliCommandSequenceType.Std1Dt8SetAssignedColor:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8AssignColorToLinkedChannel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new Std1EnableDeviceType(8));
                    sequence.Add(new Std1Type8Activate(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // The cast result is not checked for null here. The scene conditions match
                // Std1Dt8SetColorTemperatureScene: a "SceneNo" below 16, 255 meaning removal, and
                // removal only while State is below RequestedQueued.
                case DaliCommandSequenceType.Std1Dt8SetRgbScene:
                    DaliRealBallast dsetRgbSceneRB = realDevice as DaliRealBallast;
                    if (daliProperty.Params.ContainsKey("SceneNo"))
                    {
                        byte scene = (byte)daliProperty.Params["SceneNo"];
                        if (scene < 16)
                        {
                            if (dsetRgbSceneRB.PropObjScenes[scene].Value == 255)
                            {
                                // remove
                                if (dsetRgbSceneRB.PropObjScenes[scene].State < DaliBaseProperty.ValueState.RequestedQueued)
                                    sequence.Add(new Std1RemoveFromScene(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                            else
                            {
                                // Step 1: Set the temporary RGB color
                                DaliGeneric.UIntToRgbw((uint)daliProperty.Value, out var red, out var green, out var blue, out var whiteFactor);

                                // Each colour channel is treated as 0 to 255 and scaled to percent
                                // before conversion. For example, 255 / 2.55 = 100 and 51 / 2.55 =
                                // 20. ConvertArcPercentToByte then maps the percent to an arc byte
                                // using the device's CurrentDimmingCurve.
                                sequence.Add(new Std1Dtr0(DaliGeneric.ConvertArcPercentToByte(realDevice.CurrentDimmingCurve, red / 2.55)));
                                sequence.Add(new Std1Dtr1(DaliGeneric.ConvertArcPercentToByte(realDevice.CurrentDimmingCurve, green / 2.55)));
                                // Red, green and blue go into DTR0, DTR1 and DTR2 in that order,
                                // so that one SetTemporaryRgbDimlevel command picks all three up.
                                sequence.Add(new Std1Dtr2(DaliGeneric.ConvertArcPercentToByte(realDevice.CurrentDimmingCurve, blue / 2.55)));

                                sequence.Add(new Std1EnableDeviceType(8));
                                sequence.Add(new Std1Type8SetTemporaryRgbDimlevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));

                                // Step 2: Set the temporary WAF color
                                sequence.Add(new Std1Dtr0(DaliGeneric.ConvertArcPercentToByte(realDevice.CurrentDimmingCurve, whiteFactor / 2.55)));
                                sequence.Add(new Std1EnableDeviceType(8));
                                sequence.Add(new Std1Type8SetTemporaryWafDimlevel(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));

                                // Step 3: Store the RGB color to the scene
                                sequence.Add(new Std1Dtr0((byte)dsetRgbSceneRB.PropObjScenes[scene].Value));
                                // DTR0 now holds the scene level and no longer the colour values,
                                // so this store must come last.
                                sequence.Add(new Std1SetSceneLevelFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, scene));
                            }
                        }
                    }

                    break;
                #endregion setter/getter for DaliEnumProperty
                #region setter/getter for DaliStdExtendedFadeTime

                // Extended fade time uses the same DTR0-then-FromDtr0 order, with the Std2 command
                // set.
                case DaliCommandSequenceType.Std2SetExtendedFadeTime:
                    sequence.Add(new Std1Dtr0((byte)daliProperty.Value));
                    sequence.Add(new Std2SetExtendedFadeTimeFromDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.Std2GetExtendedFadeTime:
                    sequence.Add(new Std2QueryExtendedFadeTime(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                #endregion setter/getter for DaliStdExtendedFadeTime
                #region setter/getter for DaliOsmProperty

                // Reads the OSM random address in three one-byte queries, in the order L, M, H.
                case DaliCommandSequenceType.OsmGetRandomAddress:
                    sequence.Add(new OsmQueryRandomAddressL(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new OsmQueryRandomAddressM(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new OsmQueryRandomAddressH(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.OsmGetVersionNo:
                    sequence.Add(new OsmQueryVersionNumber(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.OsmGetPlugAndPlayType:
                    sequence.Add(new OsmQueryPlugAndPlayType(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;
                // Queries the high feature byte and then reads DTR0. The remap sends the first
                // reply to slot 1 and the DTR0 readback to slot 0.
                case DaliCommandSequenceType.OsmGetConfigurationFeatures:
                    sequence.Add(new OsmQueryConfigurationFeatureHigh(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new OsmQueryContentDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.QueryResultsRemap.Add(1);
                    sequence.QueryResultsRemap.Add(0);
                    break;

                // Only a DaliIntProperty has its value written. For any other property type, the
                // break leaves an empty sequence.
                case DaliCommandSequenceType.OsmSetMasterConfigurationId:
                    DaliIntProperty daliOsmIntProperty = daliProperty as DaliIntProperty;
                    if (daliOsmIntProperty == null)
                        break;

                    // Trace with value 0x1234: configIdLow takes bits 8 to 15 (0x12) and goes to
                    // DTR1, and configIdHigh takes bits 0 to 7 (0x34) and goes to DTR0.
                    byte configIdLow = (byte)((daliOsmIntProperty.Value >> 8) & 0xFF);
                    byte configIdHigh = (byte)(daliOsmIntProperty.Value & 0xFF);

                    sequence.Add(new OsmDtr1(configIdLow));
                    sequence.Add(new OsmDtr0(configIdHigh));
                    // DTR1 is loaded before DTR0, and the store command reads both. The
                    // configuration is always written to channel 0.
                    sequence.Add(new OsmStoreChannelConfigurationIdFromDtr0Dtr1(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, 0 /* channel */));
                    break;

                case DaliCommandSequenceType.OsmGetStatus:
                    sequence.Add(new OsmQueryStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // Single OSM event queries. OsmGetEventHighLow combines the two into one value.
                case DaliCommandSequenceType.OsmGetEventLow:
                    sequence.Add(new OsmQueryEventLow(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;
                case DaliCommandSequenceType.OsmGetEventHigh:
                    sequence.Add(new OsmQueryEventHigh(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;
                // High is queried before low. The remap puts the first reply in slot 1 and the
                // second in slot 0, so the combined value has the high byte in slot 1.
                case DaliCommandSequenceType.OsmGetEventHighLow:
                    sequence.Add(new OsmQueryEventHigh(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new OsmQueryEventLow(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.QueryResultsRemap.Add(1); //MSB
                    sequence.QueryResultsRemap.Add(0); //LSB
                    break;

                // Channel 0 input value, low byte then high byte. No remap is added, unlike the
                // event pair.
                case DaliCommandSequenceType.OsmGetInputChannel0:
                    sequence.Add(new OsmQueryChannelInputValueLow(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, 0));
                    sequence.Add(new OsmQueryChannelInputValueHigh(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, 0));
                    break;

                case DaliCommandSequenceType.OsmGetMasterResolution:
                    sequence.Add(new OsmQueryMasterResolution(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                #endregion setter/getter for DaliOsmProperty
                #region setter/getter for DaliInpProperty

                // Input-device random address, three one-byte queries in the order L, M, H.
                case DaliCommandSequenceType.InpGetRandomAddress:
                    sequence.Add(new InpQueryRandomAddressL(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new InpQueryRandomAddressM(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    sequence.Add(new InpQueryRandomAddressH(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.InpGetVersionNo:
                    sequence.Add(new InpQueryVersionNumber(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                case DaliCommandSequenceType.InpGetDeviceStatus:
                    sequence.Add(new InpQueryDeviceStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                    break;

                // The first reply is taken as the most significant byte, so the value is built
                // from the InputValue reply followed by up to three latch replies.
                case DaliCommandSequenceType.InpGetInstanceValueLatch:
                    sequence.EvaluateOrder = DaliCommandSequence.QueryEvaluateOrder.MsbIsAtLowestByteIndex;
                    sequence.Add(new InpQueryInputValue(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    // The three follow-up latch queries are set to Priority2, while the first
                    // InputValue query keeps the default priority of its command type.
                    sequence.Add(new InpQueryInputValueLatch(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo) { Priority = CommandPriority.Priority2 });
                    sequence.Add(new InpQueryInputValueLatch(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo) { Priority = CommandPriority.Priority2 });
                    sequence.Add(new InpQueryInputValueLatch(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo) { Priority = CommandPriority.Priority2 });
                    break;

                case DaliCommandSequenceType.InpGetInstanceResolution:
                    sequence.Add(new InpQueryResolution(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Input-device setters follow the DTR pattern with the InpDtr commands. Each
                // command also carries daliProperty.InstanceNo to pick the instance.
                case DaliCommandSequenceType.InpSetInstanceEventScheme:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpSetEventSchemeByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceEventScheme:
                    sequence.Add(new InpQueryEventScheme(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceEventPriority:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpSetEventPriorityByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceEventPriority:
                    sequence.Add(new InpQueryEventPriority(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // The 24-bit filter is split over three registers. For example, 0x00ABCDEF puts
                // 0xEF in DTR0, 0xCD in DTR1 and 0xAB in DTR2, and bits above 23 are dropped.
                case DaliCommandSequenceType.InpSetInstanceEventFilter:
                    uint filterVal = (uint)daliProperty.Value;
                    sequence.Add(new InpDtr0Dtr1((byte)(filterVal & 0xFF), (byte)((filterVal >> 8) & 0xFF)));
                    sequence.Add(new InpDtr2((byte)((filterVal >> 16) & 0xFF)));
                    // This command reads DTR2, DTR1 and DTR0 together, so all three loads must
                    // come before it.
                    sequence.Add(new InpSetEventFilterByDtr2Dtr1Dtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Reads the filter in three byte-wide parts from bit 0 up. As with the value
                // latch, the follow-up queries are marked Priority2.
                case DaliCommandSequenceType.InpGetInstanceEventFilter:
                    sequence.Add(new InpQueryEventFilter0_7(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    sequence.Add(new InpQueryEventFilter8_15(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo) { Priority = CommandPriority.Priority2 });
                    sequence.Add(new InpQueryEventFilter16_23(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo) { Priority = CommandPriority.Priority2 });
                    break;

                // The primary, group 1 and group 2 instance groups each use one DTR0 load plus one
                // set command, and a single query to read back.
                case DaliCommandSequenceType.InpSetInstancePrimaryGroup:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpSetPrimaryInstanceGroupByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePrimaryGroup:
                    sequence.Add(new InpQueryPrimaryInstanceGroup(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceGroup1:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpSetInstanceGroup1ByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceGroup1:
                    sequence.Add(new InpQueryInstanceGroup1(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceGroup2:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpSetInstanceGroup2ByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceGroup2:
                    sequence.Add(new InpQueryInstanceGroup2(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Instance feature type and instance status are read with single queries and have
                // no setters.
                case DaliCommandSequenceType.InpGetInstanceFeaturesSupported:
                    sequence.Add(new InpQueryFeatureType(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceStatus:
                    sequence.Add(new InpQueryInstanceStatus(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Light sensor (Ls) hysteresis, minimum hysteresis, report timer and dead-time
                // timer follow the InpDtr0-then-set order, each with a single-query getter.
                case DaliCommandSequenceType.InpSetInstanceLsHysteresis:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpLsSetHysteresisByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceLsHysteresis:
                    sequence.Add(new InpLsQueryHysteresis(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceLsHysteresisMin:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpLsSetHysteresisMinByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceLsHysteresisMin:
                    sequence.Add(new InpLsQueryHysteresisMin(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceLsReportTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpLsSetReportTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceLsReportTimer:
                    sequence.Add(new InpLsQueryReportTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceLsDeadtimeTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpLsSetDeadtimeTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceLsDeadtimeTimer:
                    sequence.Add(new InpLsQueryDeadtimeTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Occupancy sensor (Os) hold, report and dead-time timers use the same
                // InpDtr0-then-set order.
                case DaliCommandSequenceType.InpSetInstanceOsHoldTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpOsSetHoldTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceOsHoldTimer:
                    sequence.Add(new InpOsQueryHoldTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceOsReportTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpOsSetReportTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceOsReportTimer:
                    sequence.Add(new InpOsQueryReportTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceOsDeadtimeTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpOsSetDeadtimeTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceOsDeadtimeTimer:
                    sequence.Add(new InpOsQueryDeadtimeTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // The short and double timer minimums are read-only: only Get values exist for
                // them in DaliCommandSequenceType.
                case DaliCommandSequenceType.InpGetInstancePbShortTimerMin:
                    sequence.Add(new InpPbQueryShortTimerMin(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePbDoubleTimerMin:
                    sequence.Add(new InpPbQueryDoubleTimerMin(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Push button (Pb) short, double, repeat and stuck timers each use InpDtr0
                // followed by the matching set command.
                case DaliCommandSequenceType.InpSetInstancePbShortTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpPbSetShortTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePbShortTimer:
                    sequence.Add(new InpPbQueryShortTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstancePbDoubleTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpPbSetDoubleTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePbDoubleTimer:
                    sequence.Add(new InpPbQueryDoubleTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstancePbRepeatTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpPbSetRepeatTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePbRepeatTimer:
                    sequence.Add(new InpPbQueryRepeatTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstancePbStuckTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpPbSetStuckTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstancePbStuckTimer:
                    sequence.Add(new InpPbQueryStuckTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Read-only: DaliCommandSequenceType has no setter for this value.
                case DaliCommandSequenceType.InpGetInstanceAbIsSwitch:
                    sequence.Add(new InpAbQuerySwitch(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                // Absolute input (Ab) report and dead-time timers use the same InpDtr0-then-set
                // order.
                case DaliCommandSequenceType.InpSetInstanceAbReportTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpAbSetReportTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceAbReportTimer:
                    sequence.Add(new InpAbQueryReportTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpSetInstanceAbDeadtimeTimer:
                    sequence.Add(new InpDtr0((byte)daliProperty.Value));
                    sequence.Add(new InpAbSetDeadtimeTimerByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;

                case DaliCommandSequenceType.InpGetInstanceAbDeadtimeTimer:
                    sequence.Add(new InpAbQueryDeadtimeTimer(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value, daliProperty.InstanceNo));
                    break;
                #endregion setter/getter for DaliInpProperty

                // Only None reaches this branch, because every other enum value has a case above.
                // It is reached only after a real device was found.
                default:
                    throw new ArgumentException("DaliCommandSequenceType [" + daliCommandSequenceType + "]is not supported");
            }

            // Can be a sequence with no commands, for example for a failed ballast cast, an
            // unchanged group mask, a bad scene number or the empty scene getters. Callers get
            // null only when there is no real device.
            return sequence;
        }

        #region helper routines

        /// <summary>
        /// Tries to extract a postfix number fom given text.
        /// </summary>
        public static string ExtractPosfixNumberAsString(string text)
        {
            // Collects every digit anywhere in the text, not only the trailing ones. "Lamp12"
            // gives "12", "A1B2" also gives "12", and text with no digits gives an empty string.
            // char.IsDigit also accepts Unicode decimal digits from non-Latin scripts.
            string postfixNumber = string.Empty;
            foreach (char c in text)
                if (char.IsDigit(c))
                    postfixNumber += c;
            return postfixNumber;
        }

        /// <summary>
        /// Tries to extract a postfix number fom given text.
        /// </summary>
        public static bool ExtractPosfixNumberAsInt(string text, ref int postfixNumber)
        {
            // Uses the same all-digits extraction, so "A1B2" sets postfixNumber to 12.
            string s = ExtractPosfixNumberAsString(text);
            // On false, postfixNumber keeps whatever value the caller passed in.
            if (s.Length == 0)
                return false;

            // int.Parse throws OverflowException if the joined digits exceed int.MaxValue, for
            // example "12345678901".
            postfixNumber = int.Parse(s);
            return true;
        }

        /// <summary>
        /// Writes one colour temperature limit, and only for a ballast; otherwise nothing is added.
        /// The value falls back to 0xFFFF when the property is not a DaliUIntProperty. For example,
        /// 250 (0x00FA) gives DTR0 0xFA and DTR1 0x00.
        /// </summary>
        private static void AddCommandsForSetColorTemperatureMinMax(DaliCommandSequence sequence, DaliRealDevice realDevice, DaliBaseProperty daliProperty, DaliStdDt8StoreColorTemperatureTcLimitType colorTemperatureTcLimitType)
        {
            if (realDevice is DaliRealBallast)
            {
                DaliUIntProperty uintProp = daliProperty as DaliUIntProperty;
                uint colorTemperatureTc = (uint?)uintProp?.Value ?? 0xFFFF;

                sequence.Add(new Std1Dtr0((byte)(colorTemperatureTc & 0xFF)));
                sequence.Add(new Std1Dtr1((byte)((colorTemperatureTc >> 8) & 0xFF)));
                // DTR2 holds the limit type cast to byte, so the one store command can write any
                // of the four limits.
                sequence.Add(new Std1Dtr2((byte)colorTemperatureTcLimitType));
                sequence.Add(new Std1EnableDeviceType(8));
                sequence.Add(new Std1Type8StoreColorTemperatureTcLimit(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
            }
        }

        /// <summary>
        /// Reads one colour temperature limit, and only for a ballast. DTR0 gets the selector, then
        /// the query, then readbacks of DTR0 and DTR1.
        /// </summary>
        private static void AddCommandsForGetColorTemperatureMinMax(DaliCommandSequence sequence, DaliRealDevice realDevice, DaliStdDt8QueryColorValueType colorTemperatureTcLimitType)
        {
            if (realDevice is DaliRealBallast)
            {
                sequence.Add(new Std1Dtr0((byte)colorTemperatureTcLimitType));
                sequence.Add(new Std1EnableDeviceType(8));
                sequence.Add(new Std1Type8QueryColorValueByDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                sequence.Add(new Std1QueryContentDtr0(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                sequence.Add(new Std1QueryContentDtr1(DaliAddressType.Broadcast, realDevice.PropObjShortAddress.Value));
                // Same remap as Std1Dt8GetColorTemperatureTc: one entry per query in send order.
                // The colour query reply gets -1, and the DTR0 and DTR1 readbacks fill slots 0 and
                // 1.
                sequence.QueryResultsRemap.Add(-1);
                sequence.QueryResultsRemap.Add(0); //LSB
                sequence.QueryResultsRemap.Add(1); //MSB fow low mired
            }
        }
        #endregion
    }
}
