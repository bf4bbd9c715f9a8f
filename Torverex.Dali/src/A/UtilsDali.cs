/*
 * Turns a request to set or read one property of a DALI device into an ordered set of bus
 * commands, and hands out a process-wide sequence number. CreateCommandQueue picks the value's
 * setter or getter command type and finds the owning QI two Parent steps up. One switch then
 * passes that type's commands, in order, to a new BX through M, or swaps the BX for a DL, ML or
 * SL. Setters mostly load a data byte before the addressed command, and every device type 6 or 8
 * command is directly preceded by an ASY entry. Two private helpers build the colour-temperature
 * limit store and query sequences, and ExtractDigits and TryParseDigits are string helpers that
 * stand apart from the rest.
 */
namespace A
{
    using System;

    /// <summary>
    /// Class UtilsDali
    /// </summary>
    internal static class UtilsDali
    {
        /// <summary>
        /// Decides which of the value's two command types CreateCommandQueue switches on: Setter
        /// reads SetterDaliCommandSequenceType and Getter reads GetterDaliCommandSequenceType, so
        /// one value can yield either a write or a read sequence.
        /// </summary>
        internal enum ECommandSource
        {
            Setter,
            Getter
        }

        /// <summary>
        /// Enum EDaliCommandQueueType
        /// </summary>
        internal enum EDaliCommandQueueType
        {
            /// <summary>
            /// None has no case in CreateCommandQueue, so a value whose selected type is None
            /// reaches the default branch and throws ArgumentException.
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

            //Dali Type 6
            Std1Dt6SetDimmingCurve,
            /// <summary>
            /// Both device type 6 members and their two read-only siblings below are built with
            /// ASY(6) directly before their addressed command.
            /// </summary>
            Std1Dt6GetDimmingCurve,
            Std1Dt6GetPossibleOperatingModes,
            Std1Dt6GetOperatingMode,

            //Dali Type 8
            Std1Dt8GetColorTypeFeatures,
            /// <summary>
            /// Every device type 8 member that produces commands is built with ASY(8) directly
            /// before each extended command.
            /// </summary>
            Std1Dt8SetGearFeaturesStatus,
            Std1Dt8GetGearFeaturesStatus,
            Std1Dt8GetColorTemperatureTc,
            Std1Dt8SetColorTemperatureScene,
            /// <summary>
            /// Std1Dt8GetColorTemperatureScene shares an empty case with Std1Dt8GetRgbScene, so for
            /// either type CreateCommandQueue returns the default BX with nothing passed to it.
            /// </summary>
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

            //** IEC.Standard Ed2 Controlgear commands
            Std2SetExtendedFadeTime,
            /// <summary>
            /// The two Std2 members use the same data-then-command shape as the Std1 setters and
            /// getters, with no ASY entry in front.
            /// </summary>
            Std2GetExtendedFadeTime,

            //** E.3.2 OSM share: Part I: 20in. IEC60929**
            OsmGetRandomAddress,
            /// <summary>
            /// The Osm members use their own command classes even where the shape matches a Std1
            /// case, as the random address read shows.
            /// </summary>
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

            //** E.3.3.2.1	Requesting functional command results: part 103:2021	27
            InpGetRandomAddress,
            /// <summary>
            /// Inp members pass setValue.L as a third argument after the short address, and Inp
            /// setters load their byte with SKY rather than XSY.
            /// </summary>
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

        #region Fields

        /// <summary>
        /// Static, so one counter is shared by every caller in the process; it starts at 0 and only
        /// GetNextDaliSequence changes it, which makes 1 the first number handed out.
        /// </summary>
        static uint m_uiNextDaliSequence = 0;

        #endregion

        #region Methods

        /// <summary>
        /// Returns the next DALI sequence number, wrapping around to 0.
        /// </summary>
        /// <returns>System.UInt32.</returns>
        public static uint GetNextDaliSequence()
        {
            // The explicit test resets the counter at uint.MaxValue instead of incrementing, so
            // the wrap does not depend on checked or unchecked arithmetic. Example: after
            // 4294967295 is returned, the next call returns 0 and the one after that 1.
            if (m_uiNextDaliSequence == uint.MaxValue)
                m_uiNextDaliSequence = 0;
            else
                ++m_uiNextDaliSequence;

            // The field is updated before it is returned, so the returned number always equals the
            // stored one.
            return m_uiNextDaliSequence;
        }

        /// <summary>
        /// Obtains the QueueType.
        /// </summary>
        /// <param name="setValue">The value object.</param>
        /// <param name="nShortAddress">The n short address.</param>
        /// <param name="eCommandCurrent">The e command current.</param>
        /// <returns>BX.</returns>
        /// <exception cref="System.ArgumentException">Thrown when setValue is null or the command type is unknown.</exception>
        public static BX CreateCommandQueue(A.LH setValue, int nShortAddress, ECommandSource eCommandCurrent)
        {
            // A null value fails here, before any BX is built or any Parent is read.
            if (setValue == null)
                throw new System.ArgumentException($"{QBY.K(8650)}");

            // The default result exists before the owner lookup. Cases that only call M keep it,
            // while Std1SetGroup, Std1GetFadeTime and Std1GetFadeRate can replace it.
            // nShortAddress reaches only these constructors; every addressed command below takes
            // the owner's PropObjShortAddress.L instead.
            var retval = new BX(setValue, nShortAddress, null);

            // Example: with ECommandSource.Getter and a GetterDaliCommandSequenceType of
            // Std1GetMinLevel, only the HOY case runs, whatever the setter type holds.
            EDaliCommandQueueType eCommand = (eCommandCurrent == ECommandSource.Setter) ? setValue.SetterDaliCommandSequenceType : setValue.GetterDaliCommandSequenceType;

            // The owner sits two Parent steps above the value. A null first Parent gives null
            // through the ?. operator instead of throwing, and an owner that is not a QI also
            // gives null.
            A.QI pqdCurrent = setValue.Parent?.Parent as A.QI;

            // A missing owner returns null rather than an empty BX, and it does so before the
            // switch. An unknown command type therefore does not throw in this case, and callers
            // must handle a null result as well as the documented exception.
            if (pqdCurrent == null)
                return null;

            // Within each case the M calls run in the written order, and every addressed command
            // uses DaliAddressType.Single with the owner's short address. Setters place their data
            // byte first because in DALI a value is loaded before the addressed command that
            // stores it.
            switch (eCommand)
            {
                case EDaliCommandQueueType.Std1SetArcValue:
                {
                    // Setting the arc value applies only when the owner is an EI; any other QI
                    // owner gets the empty default BX back.
                    A.EI pelD = pqdCurrent as A.EI;

                    // TSY takes the owner's pn.L as its third argument besides the short address,
                    // so setValue itself is not read in this case.
                    if (pelD != null)
                    {
                        //execute arc command               
                        retval.M(new TSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pelD.PropObjShortAddress.L, pelD.pn.L));
                    }

                    break;
                }

                // Most getter cases pass only addressed commands, with no data byte in front, to
                // the owner's short address.
                case EDaliCommandQueueType.Std1GetArcValue:
                {
                    retval.M(new MOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetRandomAddress:
                {
                    // IOY, WOY and AOY go out as three separate commands, in this fixed order, all
                    // to the same short address.
                    retval.M(new IOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new WOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new AOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetVersionNo:
                {
                    retval.M(new SZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetGroup:
                {
                    // As with the arc value, group changes are built only for an EI owner.
                    A.EI pelD = pqdCurrent as A.EI;

                    if (pelD != null)
                    {
                        // A DL replaces the default only when PropObjMemberOfGroups.L differs from
                        // its P; when they are equal, the empty BX is returned. Both values are
                        // cast to ushort, so only their low 16 bits reach DL; for example
                        // 0x00010003 becomes 0x0003.
                        if (pelD.PropObjMemberOfGroups.L != pelD.PropObjMemberOfGroups.P)
                        {
                            retval = new DL(setValue, nShortAddress, pelD.PropObjShortAddress.L, (ushort)pelD.PropObjMemberOfGroups.L, (ushort)pelD.PropObjMemberOfGroups.P);
                        }
                    }

                    break;
                }

                case EDaliCommandQueueType.Std1GetGroup:
                {
                    // VOY then BOY, two commands to the same owner for a single group read.
                    retval.M(new VOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new BOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetMinLevel:
                {
                    // The (byte) cast narrows setValue.P to one byte, so only whole values from 0
                    // to 255 reach XSY unchanged. XSY must come before XZY, which follows the
                    // data-then-command order.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new XZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetMinLevel:
                {
                    retval.M(new HOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetMaxLevel:
                {
                    // Same data-then-command shape as the minimum level, committed by HZY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new HZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetMaxLevel:
                {
                    retval.M(new TOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetSystemFailureLevel:
                {
                    // Same shape again, committed by AZY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new AZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetSystemFailureLevel:
                {
                    retval.M(new MZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetPowerOnLevel:
                {
                    // Same shape, committed by QZY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new QZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetPowerOnLevel:
                {
                    retval.M(new POY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetFadeTime:
                {
                    // Same shape, committed by TZY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new TZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetFadeTime:
                {
                    // The default BX is dropped and an ML built from the value, nShortAddress and
                    // the owner's short address is returned; nothing is passed through M in this
                    // case.
                    retval = new ML(setValue, nShortAddress, pqdCurrent.PropObjShortAddress.L);
                    break;
                }

                case EDaliCommandQueueType.Std1SetFadeRate:
                {
                    // Same data-then-command shape, committed by UZY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new UZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetFadeRate:
                {
                    // Like the fade time read, the result is replaced wholesale, here by an SL.
                    retval = new SL(setValue, nShortAddress, pqdCurrent.PropObjShortAddress.L);
                    break;
                }

                case EDaliCommandQueueType.Std1GetStatus:
                {
                    retval.M(new DZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1GetDeviceType:
                {
                    retval.M(new ROY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1SetSceneLevel:
                {
                    // Scene writes need an EI owner and a "DaliSceneIndex" entry in setValue.K;
                    // without either, the empty default BX is returned.
                    A.EI mel = pqdCurrent as A.EI;

                    if (mel != null && setValue.K.ContainsKey("DaliSceneIndex"))
                    {
                        // The entry is unboxed straight to byte, so it must have been stored as a
                        // byte; a boxed int here would throw InvalidCastException.
                        byte byScene = (byte)setValue.K["DaliSceneIndex"];

                        // Scene numbers 0 to 15 are accepted, which keeps the mel.qe index in
                        // range and matches DALI's sixteen scenes; 16 or more passes nothing.
                        if (byScene < 16)
                        {
                            // The owner's stored level for the scene picks the branch. At 255, NZY
                            // is passed only when that entry's L, read through LH, differs from
                            // LH.QH.S. Any other level is loaded with XSY and stored under byScene
                            // by LZY; for example a stored 128 for scene 3 gives XSY(128) and then
                            // LZY for scene 3.
                            if (mel.qe[byScene].L == 255)
                            {
                                //idle scene, write mask
                                if (((A.LH)mel.qe[byScene]).L != A.LH.QH.S)
                                {
                                    retval.M(new NZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                                }
                            }
                            else
                            {
                                // The level comes from the owner's scene table, not from setValue,
                                // which in this case supplies only the scene index.
                                retval.M(new XSY((byte)mel.qe[byScene].L));
                                retval.M(new LZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                            }
                        }
                    }

                    break;
                }

                case EDaliCommandQueueType.Std1GetSceneLevel:
                {
                    // Reading a scene needs the same EI owner, index entry and 0 to 15 range as
                    // writing, but sends no data byte; only KZY is passed, with the scene number.
                    A.EI mel = pqdCurrent as A.EI;

                    if (mel != null && setValue.K.ContainsKey("DaliSceneIndex"))
                    {
                        byte byScene = (byte)setValue.K["DaliSceneIndex"];

                        if (byScene < 16)
                        {
                            retval.M(new KZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                        }
                    }

                    break;
                }

                case EDaliCommandQueueType.Std1Dt6GetDimmingCurve:
                {
                    // ASY(6) sits directly before ZJY because in DALI a device-type selection
                    // covers only the next command; the same pairing holds for every device type 6
                    // case.
                    retval.M(new ASY(6));    //select device type
                    retval.M(new ZJY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt6SetDimmingCurve:
                {
                    // The data byte goes before ASY(6), so the selection still directly precedes
                    // WJY; placing XSY between ASY and WJY would break that pairing.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new ASY(6));    //select device type
                    retval.M(new WJY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt6GetPossibleOperatingModes:
                {
                    retval.M(new ASY(6));    //select device type
                    retval.M(new HJY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt6GetOperatingMode:
                {
                    retval.M(new ASY(6));    //select device type
                    retval.M(new TJY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetGearFeaturesStatus:
                {
                    // The same order for device type 8: the data byte first, then ASY(8), then
                    // PRY.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new ASY(8));    //select device type
                    retval.M(new PRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetGearFeaturesStatus:
                {
                    retval.M(new ASY(8));    //select device type
                    retval.M(new NRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTypeFeatures:
                {
                    retval.M(new ASY(8));    //select device type
                    retval.M(new JRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureTc:
                {
                    // A constant 2 goes to XSY ahead of ASY(8) and RRY. AddQueryColorValue builds
                    // this same sequence with a caller-chosen selector in place of the 2.
                    retval.M(new XSY(2));    //read mask of feature type
                    retval.M(new ASY(8));    //select device type
                    retval.M(new RRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));

                    //read dim physcical min/max if present
                    retval.M(new SOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    // SOY and OOY follow RRY with no ASY in front of them, each addressed to the
                    // owner on its own.
                    retval.M(new OOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));

                    // The three values -1, 0 and 1 are added to retval.hq in that order, the same
                    // three AddQueryColorValue adds; they are not passed through M.
                    retval.hq.Add(-1);
                    retval.hq.Add(0);   
                    retval.hq.Add(1);

                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetColorTemperatureScene:
                {
                    // Same EI owner, scene index entry and 0 to 15 range checks as the plain scene
                    // level write.
                    A.EI mel = pqdCurrent as A.EI;

                    if (mel != null && setValue.K.ContainsKey("DaliSceneIndex"))
                    {
                        byte byScene = (byte)setValue.K["DaliSceneIndex"];

                        if (byScene < 16)
                        {
                            // Unlike the plain scene write, the 255 branch here passes NZY only
                            // when the scene entry's L, read through LH and cast to int, is below
                            // 2.
                            if (mel.qe[byScene].L == 255)
                            {
                                //idle scene, write mask
                                if ((int)((A.LH)mel.qe[byScene]).L < 2)
                                {
                                    retval.M(new NZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                                }
                            }
                            else
                            {
                                // When setValue is not a ZW, ui falls back to 65535, which gives
                                // 0xFF for both bytes. Otherwise ct.L is split low byte first: 370
                                // (0x0172) gives 0x72 to XSY and 0x01 to QSY. Bits above 16 are
                                // not sent.
                                var ct = setValue as ZW;
                                uint ui = (ct != null) ? (uint)ct.L : 65535;

                                retval.M(new XSY((byte)(ui & 0xFF))); //temp LSB
                                retval.M(new QSY((byte)((ui >> 8) & 0xFF))); //temp MSB   

                                // ASY(8) is placed after both temperature bytes so that it
                                // directly precedes BRY.
                                retval.M(new ASY(8));    //select device type
                                retval.M(new BRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0                           

                                // XSY is loaded a second time, now with the scene's stored level,
                                // after BRY has been passed. The temperature is therefore set
                                // before LZY stores the scene under byScene.
                                retval.M(new XSY(mel.qe[byScene].L));
                                retval.M(new LZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                            }
                        }
                    }

                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetColorTemperatureTcPhysicalWarmest:
                {
                    // The four limit setters share AddStoreColorTemperatureLimit and differ only
                    // in the BG member passed.
                    UtilsDali.AddStoreColorTemperatureLimit(retval, pqdCurrent, setValue, DaliCommandBase.BG.K);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureTcPhysicalWarmest:
                {
                    // The four limit getters share AddQueryColorValue and differ only in the EG
                    // member passed.
                    UtilsDali.AddQueryColorValue(retval, pqdCurrent, DaliCommandBase.EG.K);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetColorTemperatureTcPhysicalCoolest:
                {
                    UtilsDali.AddStoreColorTemperatureLimit(retval, pqdCurrent, setValue, DaliCommandBase.BG.D);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureTcPhysicalCoolest:
                {
                    UtilsDali.AddQueryColorValue(retval, pqdCurrent, DaliCommandBase.EG.D);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetColorTemperatureTcWarmest:
                {
                    // The warmest pair passes BG.EY here and EG.Q in the getter below; the coolest
                    // pair passes BG.T and EG.t.
                    UtilsDali.AddStoreColorTemperatureLimit(retval, pqdCurrent, setValue, DaliCommandBase.BG.EY);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureTcWarmest:
                {
                    UtilsDali.AddQueryColorValue(retval, pqdCurrent, DaliCommandBase.EG.Q);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetColorTemperatureTcCoolest:
                {
                    UtilsDali.AddStoreColorTemperatureLimit(retval, pqdCurrent, setValue, DaliCommandBase.BG.T);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureTcCoolest:
                {
                    UtilsDali.AddQueryColorValue(retval, pqdCurrent, DaliCommandBase.EG.t);
                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetRgbwafControl:
                {
                    // A single data byte from setValue.P comes before ASY(8) and URY.
                    retval.M(new XSY((byte)setValue.P)); //data byte

                    retval.M(new ASY(8));    //select device type
                    retval.M(new URY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0                           

                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetAssignedColor:
                {
                    // One XSY byte comes before two extended commands. ASY(8) is repeated so that
                    // each of YRY and KRY has its own selection directly in front.
                    retval.M(new XSY((byte)setValue.P)); //data byte

                    retval.M(new ASY(8));    //select device type
                    retval.M(new YRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0                           

                    retval.M(new ASY(8));    //select device type
                    retval.M(new KRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0                           

                    break;
                }

                case EDaliCommandQueueType.Std1Dt8SetRgbScene:
                {
                    // Same EI owner, scene index and range checks, and the same below-2 test in
                    // the 255 branch, as the colour temperature scene.
                    A.EI mel = pqdCurrent as A.EI;

                    if (mel != null && setValue.K.ContainsKey("DaliSceneIndex"))
                    {
                        byte byScene = (byte)setValue.K["DaliSceneIndex"];

                        if (byScene < 16)
                        {
                            if (mel.qe[byScene].L == 255)
                            {
                                //idle scene, write mask
                                if ((int)((A.LH)mel.qe[byScene]).L < 2)
                                {
                                    retval.M(new NZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                                }
                            }
                            else
                            {
                                // setValue.P is split into four bytes. Each byte is divided by
                                // 2.55 to give a percentage, for example 255 becomes 100.0 and 128
                                // about 50.2, and ConvertArcPercentToByte maps it through the
                                // owner's CurrentDimmingCurve with false as the third argument.
                                Torverex.Dali.DaliGeneric.UIntToRgbw((uint)setValue.P, out byte byR, out byte byG, out byte byB, out byte byW);

                                retval.M(new XSY(Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(pqdCurrent.CurrentDimmingCurve, (((double)byR) / 2.55), false))); //DTR0 RED     
                                retval.M(new QSY(Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(pqdCurrent.CurrentDimmingCurve, (((double)byG) / 2.55), false))); //DTR1 GREEN   
                                retval.M(new LSY(Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(pqdCurrent.CurrentDimmingCurve, (((double)byB) / 2.55), false))); //DTR2 BLUE               

                                // Red, green and blue go to XSY, QSY and LSY ahead of ASY(8) and
                                // CRY. White is then loaded with XSY alone for ASY(8) and TRY, and
                                // the scene level goes to XSY last, right before LZY.
                                retval.M(new ASY(8));    //select device type
                                retval.M(new CRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0 to RGB RED

                                retval.M(new XSY(Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(pqdCurrent.CurrentDimmingCurve, (((double)byW) / 2.55), false))); //DTR0                                               

                                retval.M(new ASY(8));    //select device type
                                retval.M(new TRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L)); //DTR0 to RGB WAF

                                retval.M(new XSY(mel.qe[byScene].L));
                                retval.M(new LZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, byScene));
                            }
                        }
                    }

                    break;
                }

                case EDaliCommandQueueType.Std2SetExtendedFadeTime:
                {
                    // The extended fade time follows the Std1 data-then-command shape, with no ASY
                    // entry in front.
                    retval.M(new XSY((byte)setValue.P));
                    retval.M(new HFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.Std2GetExtendedFadeTime:
                {
                    retval.M(new NFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }
                case EDaliCommandQueueType.OsmGetRandomAddress:
                {
                    // Same three-command shape as the Std1 random address read, but with the VVY,
                    // BVY and NVY classes.
                    retval.M(new VVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new BVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new NVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetVersionNo:
                {
                    retval.M(new TVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetPlugAndPlayType:
                {
                    retval.M(new RVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetConfigurationFeatures:
                {
                    retval.M(new INY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new GNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    // After INY and GNY, the values 1 then 0 are added to retval.hq;
                    // OsmGetEventHighLow adds the same pair.
                    retval.hq.Add(1);
                    retval.hq.Add(0);

                    break;
                }

                case EDaliCommandQueueType.OsmSetMasterConfigurationId:
                {
                    // Only a DI value yields commands here; any other value leaves the default BX
                    // empty.
                    A.DI vel = setValue as A.DI;

                    if (vel == null)
                        break;

                    // The low 16 bits of vel.L are split high byte first: 0x1234 gives 0x12 to YNY
                    // and 0x34 to KNY, before KBY with 0.
                    byte byHbHigh = (byte)((vel.L >> 8) & 0xFF);
                    byte byHbLow = (byte)((vel.L >> 0) & 0xFF);

                    retval.M(new YNY(byHbHigh));
                    retval.M(new KNY(byHbLow));
                    retval.M(new KBY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, 0));

                    break;
                }

                case EDaliCommandQueueType.OsmGetStatus:
                {
                    retval.M(new UVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetEventLow:
                {
                    retval.M(new SVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetEventHigh:
                {
                    retval.M(new MVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.OsmGetEventHighLow:
                {
                    // MVY then SVY, the classes used by the single high and single low reads, so
                    // this case is both reads together, high first.
                    retval.M(new MVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new SVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.hq.Add(1);
                    retval.hq.Add(0);

                    break;
                }

                case EDaliCommandQueueType.OsmGetInputChannel0:
                {
                    // Select Input Device 0
                    retval.M(new HNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, 0));

                    // Deselect Input Device
                    retval.M(new TNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, 0));
                    break;
                }

                case EDaliCommandQueueType.OsmGetMasterResolution:
                {
                    retval.M(new ZVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }
                // Same three-command shape as the other random address reads, using the input
                // device classes YDY, DDY and KDY.
                case EDaliCommandQueueType.InpGetRandomAddress:
                {
                    retval.M(new YDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new DDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    retval.M(new KDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetVersionNo:
                {
                    retval.M(new ZDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetDeviceStatus:
                {
                    retval.M(new YYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceValueLatch:
                {
                    // hw is set to BX.VX.D before any command is passed; no other case in this
                    // switch sets hw.
                    retval.hw = BX.VX.D;
                    // NYY keeps its default priority, while the three identical VYY commands after
                    // it are each set to CommandPriority.Priority0; all four take setValue.L as
                    // their third argument.
                    retval.M(new NYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    retval.M(new VYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L)
                    {
                        Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority0
                    });
                    retval.M(new VYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L)
                    {
                        Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority0
                    });
                    retval.M(new VYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L)
                    {
                        Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority0
                    });
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceResolution:
                {
                    // Input device commands take setValue.L as a third argument after the owner's
                    // short address.
                    retval.M(new SDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceEventScheme:
                {
                    // Input device setters load their byte with SKY instead of XSY, and every Inp
                    // setter below follows the same SKY-then-command order.
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new PDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceEventScheme:
                {
                    retval.M(new ZYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceEventPriority:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new LDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceEventPriority:
                {
                    retval.M(new OYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceEventFilter:
                {
                    // setValue.P is taken as a uint and split into three bytes. The low and middle
                    // bytes go together to OKY, the third to RKY, and the top byte is dropped.
                    // Example: 0x00ABCDEF gives OKY(0xEF, 0xCD) and RKY(0xAB) before QDY.
                    uint uiEventFilter = (uint)setValue.P;

                    retval.M(new OKY((byte)(uiEventFilter & 0xff), (byte)((uiEventFilter >> 8) & 0xff)));
                    retval.M(new RKY((byte)((uiEventFilter >> 16) & 0xff)));
                    retval.M(new QDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceEventFilter:
                {
                    // DYY keeps its default priority, while SYY and MYY after it are set to
                    // Priority0, the same shape as the value latch read.
                    retval.M(new DYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    retval.M(new SYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L)
                    {
                        Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority0
                    });
                    retval.M(new MYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L)
                    {
                        Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority0
                    });
                    break;
                }

                case EDaliCommandQueueType.InpSetInstancePrimaryGroup:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new GDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePrimaryGroup:
                {
                    retval.M(new WYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceGroup1:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new ADY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceGroup1:
                {
                    retval.M(new CYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceGroup2:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new IDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceGroup2:
                {
                    retval.M(new UYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceFeaturesSupported:
                {
                    retval.M(new RYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceStatus:
                {
                    retval.M(new TYY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceLsHysteresis:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new ZSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceLsHysteresis:
                {
                    retval.M(new DSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceLsHysteresisMin:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new JSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceLsHysteresisMin:
                {
                    retval.M(new MSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceLsReportTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new RSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceLsReportTimer:
                {
                    retval.M(new SSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceLsDeadtimeTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new OSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceLsDeadtimeTimer:
                {
                    retval.M(new YSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceOsHoldTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new GMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceOsHoldTimer:
                {
                    retval.M(new AMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceOsReportTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new KSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceOsReportTimer:
                {
                    retval.M(new IMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceOsDeadtimeTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new WMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceOsDeadtimeTimer:
                {
                    retval.M(new PMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                // The two minimum push-button timers have getters only; no setter type exists for
                // them.
                case EDaliCommandQueueType.InpGetInstancePbShortTimerMin:
                {
                    retval.M(new BMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePbDoubleTimerMin:
                {
                    retval.M(new FMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstancePbShortTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new TMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePbShortTimer:
                {
                    retval.M(new VMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstancePbDoubleTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new CMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePbDoubleTimer:
                {
                    retval.M(new RMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstancePbRepeatTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new UMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePbRepeatTimer:
                {
                    retval.M(new NMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstancePbStuckTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new HMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstancePbStuckTimer:
                {
                    retval.M(new EMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                // Getter only, with no matching setter type.
                case EDaliCommandQueueType.InpGetInstanceAbIsSwitch:
                {
                    retval.M(new VSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceAbReportTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new ESY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceAbReportTimer:
                {
                    retval.M(new NSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpSetInstanceAbDeadtimeTimer:
                {
                    retval.M(new SKY((byte)setValue.P));
                    retval.M(new BSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                case EDaliCommandQueueType.InpGetInstanceAbDeadtimeTimer:
                {
                    retval.M(new FSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqdCurrent.PropObjShortAddress.L, setValue.L));
                    break;
                }

                // These two getter types are accepted but pass nothing, so the default BX comes
                // back empty instead of throwing.
                case EDaliCommandQueueType.Std1Dt8GetColorTemperatureScene:
                case EDaliCommandQueueType.Std1Dt8GetRgbScene:
                    break;

                default:
                    // Any type without a case, None included, throws ArgumentException with
                    // eCommand's name placed between the two QBY.K parts of the message.
                    throw new System.ArgumentException(string.Concat(QBY.K(8698), eCommand.ToString(), QBY.K(8749)));
            }

            // The result is either the default BX, which can be empty when a case's conditions
            // fail, or the DL, ML or SL that replaced it.
            return retval;

        }

        /// <summary>
        /// Keeps every character for which char.IsDigit is true, in order: "a1b22" gives "122", and
        /// a string with no digits gives an empty string. A null str throws NullReferenceException
        /// in the foreach. char.IsDigit also accepts decimal digits from scripts other than 0 to 9.
        /// </summary>
        public static string ExtractDigits(string str)
        {
            string strRetVal = string.Empty;

            foreach (char chCurrent in str)
            {
                if (char.IsDigit(chCurrent))
                {
                    strRetVal += chCurrent.ToString();
                }
            }

            return strRetVal;
        }

        /// <summary>
        /// Parses whatever digits remain after every other character is removed, so "x12y3" gives
        /// 123, "-5" gives 5 because the minus sign is dropped, and "007" gives 7.
        /// </summary>
        public static bool TryParseDigits(string str, ref int nValue)
        {
            string strValues = ExtractDigits(str);

            // Without digits the method returns false, and nValue, passed by ref, keeps whatever
            // value the caller gave it.
            if (strValues.Length == 0)
                return false;

            // int.Parse still throws OverflowException when the joined digits exceed int.MaxValue,
            // for example "9999999999", so false covers only the no-digit case.
            nValue = int.Parse(strValues);

            return true;
        }

        /// <summary>
        /// Builds the store sequence shared by the four colour temperature limit setters. Only an
        /// EI owner gets commands; for any other owner retval is left as it was.
        /// </summary>
        private static void AddStoreColorTemperatureLimit(BX retval, A.QI pqd, A.LH setValue, DaliCommandBase.BG tcVal)
        {
            if (pqd is A.EI lel)
            {
                // Same 65535 fallback and low-then-high split as the colour temperature scene
                // case: a ct.L of 2700 (0x0A8C) gives 0x8C to XSY and 0x0A to QSY.
                var ct = setValue as ZW;
                uint ui = (ct != null) ? (uint)ct.L : 65535;

                //write temp
                retval.M(new XSY((byte)(ui & 0xFF))); //temp LSB
                retval.M(new QSY((byte)((ui >> 8) & 0xFF))); //temp MSB                                

                // The BG member is cast to byte and goes to LSY after the two temperature bytes,
                // so all three data bytes come before ASY(8) and LRY.
                retval.M(new LSY((byte)tcVal));
                retval.M(new ASY(8));    //select device type
                retval.M(new LRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqd.PropObjShortAddress.L));
            }
        }

        /// <summary>
        /// Builds the query sequence shared by the four limit getters, for EI owners only. It is
        /// the Std1Dt8GetColorTemperatureTc sequence with the EG selector, cast to byte, in place
        /// of the constant 2, including SOY, OOY and the -1, 0, 1 values added to retval.hq.
        /// </summary>
        private static void AddQueryColorValue(BX retval, A.QI pqd, DaliCommandBase.EG emVal)
        {
            if (pqd is A.EI lel)
            {
                retval.M(new XSY((byte)emVal));
                retval.M(new ASY(8));    //select device type
                retval.M(new RRY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqd.PropObjShortAddress.L));

                //read dim physcical min/max if present
                retval.M(new SOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqd.PropObjShortAddress.L));
                retval.M(new OOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, pqd.PropObjShortAddress.L));

                retval.hq.Add(-1);
                retval.hq.Add(0);
                retval.hq.Add(1);
            }
        }

        #endregion
    }
}
