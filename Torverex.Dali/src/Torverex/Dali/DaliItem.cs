/*
 * Models one DALI input device on a bus. The constructor sets which command sequences read the
 * random address, version number and status, fixes the byte-buffer cells for GTIN, firmware and
 * id, and seeds ResponseGenerator with the initial search addresses. Incoming bus commands enter
 * through E, which dispatches by command-set type. Only instance-addressed commands aimed at this
 * device's short address, with a sub-address below 32, reach ResponseGenerator. Property changes,
 * device events and the YY callback run the base handling first and then go to the same generator.
 * Time fields hold HighResolutionCounter microsecond values.
 */
using System;
using System.Collections.Generic;
using A;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali
{
    internal sealed class DaliItem : QI
    {
        /// <summary>
        /// Created once in the constructor with this item and never replaced; the event overrides
        /// and UpdateSearchAddresses feed it.
        /// </summary>
        public readonly YG ResponseGenerator;
        /// <summary>
        /// Microsecond counter value read by InpStatus: 0 means nothing recorded and reports 0xff,
        /// a value at or ahead of the counter also reports 0xff, and a passed value reports 0x00.
        /// </summary>
        private long _timeStampLastUpdate;
        /// <summary>
        /// Earliest counter value, in microseconds, at which the short address may be sent again; 0
        /// lets the first send go out at once.
        /// </summary>
        private long _timeCommandShortAddressResend;

        /// <summary>
        /// searchAddresses must not be null: it is copied into a new List, and that constructor
        /// throws ArgumentNullException on null.
        /// </summary>
        public DaliItem(byte busNumber
             , uint addressID
             , Guid serialNumber
             , DaliDeviceState deviceState
             , bool isNewDevice
             , bool isParameterValid
             , DaliDeviceType deviceType
             , byte[] searchAddresses
                )
            : base(DaliProtocolType.DaliInput, busNumber, addressID, serialNumber, deviceState, isNewDevice, isParameterValid, deviceType)
        {
            _timeCommandShortAddressResend = 0;
            _timeStampLastUpdate = 0;

            // True for an Online device or for address ID 0, false otherwise.
            RY = (deviceState == DaliDeviceState.Online || addressID == 0);

            PropObjRandomAddress.GetterDaliCommandSequenceType = UX.EX.InpGetRandomAddress;
            PropObjRandomAddress.Priority = LH.XH.M;

            PropObjVersionNo.GetterDaliCommandSequenceType = UX.EX.InpGetVersionNo;

            // Status gets its own property object here instead of being adjusted like the
            // random-address and version properties above.
            PropObjStatus = new DX(Properties, DaliDevicePropertyIds.PropIdStatus, LH.QH.M
                , UX.EX.None, UX.EX.InpGetDeviceStatus, 0, 0, 0xFF, LH.XH.M, 0, false, 255, null)
            {D = true};

            // Cell layout: GTIN takes cells 3 to 8, firmware major 9, firmware minor 10 and id 11
            // to 18, so the four ranges sit back to back and a change to one can make them
            // overlap.
            PropObjGtin.CellIndex = 3;
            PropObjGtin.CellCount = 6;

            PropObjFirmwareMajor.CellIndex = 9;
            PropObjFirmwareMajor.CellCount = 1;

            PropObjFirmwareMinor.CellIndex = 10;
            PropObjFirmwareMinor.CellCount = 1;

            PropObjId.CellIndex = 11;
            PropObjId.CellCount = 8;

            // Initial value 0 within a range of 0 to 0xffffffff, with no getter or setter command
            // sequence.
            PropObjClearInstanceId = new LibraryDevicePropertyUint(Properties, DaliDevicePropertyIds.PropIdInpClearInstanceIds,
                LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 0xffffffff,
                LH.XH.K, 0, false);

            // Must be created before UpdateSearchAddresses, which hands every address to this
            // generator; swapping the two lines would use a null field.
            ResponseGenerator = new YG(this);
            // The copy supplies each address with its list position as the index.
            UpdateSearchAddresses(new List<byte>(searchAddresses));
            UpdateJobQueue.Enqueue(new AA(AA.PA.S, "", null, LH.XH.K, false));
        }
        public LibraryDevicePropertyUint PropObjClearInstanceId { get; protected set; }

        /// <summary>
        /// Routes an input command by its command-set type and returns that handler's result;
        /// unlisted set types return true, and periodic is never changed here.
        /// </summary>
        public override bool E(AH inputInformation, AI err, ref bool periodic)
        {
            bool success = true;

            switch (inputInformation.CommandSetType)
            {
                case AH.PH.U:
                    success = InputSingleCommandReceived(inputInformation, err);
                    break;

                case AH.PH.T:
                    success = InputCommandSetSpecialCommandReceived(inputInformation, err);
                    break;

                case AH.PH.H:
                    success = InputCommandSetInstanceCommandReceived(inputInformation, err);
                    break;

                case AH.PH.Q:
                    success = InputCommandSetNumericKeyPadCommandReceived(inputInformation, err);
                    break;
            } 
            return success;
        }
        /// <summary>
        /// Tells the generator about the identifier change first, then may resend the short
        /// address, which needs resultIfNotNull with a non-null tz.
        /// </summary>
        public override void N(AI resultIfNotNull)
        {
            IdentifierBufferChanged();
            UpdateSearchAddresses(resultIfNotNull);
        }
        /// <summary>
        /// Acts only when occured is false and DY is set: builds a request carrying DY.tz's next
        /// sequence transaction id, attaches an MMY to it and passes it to DY.tz.na.
        /// </summary>
        public override void V(bool occured)
        {
            if ((!occured) && (DY != null))
            {
                BX requestData = new BX(null, DY.tz.NextSequenceTransactionId, null);
                requestData.M(new MMY());
                DY.tz.na.P(requestData);
            }
        }
       /// <summary>
       /// Saturates instead of wrapping: 300 gives 0xff, 200 gives 200.
       /// </summary>
       public static byte Int2Byte(uint value) => (value > 255) ? (byte) 0xff : (byte) value;
       /// <summary>
       /// A null property returns after the base handling, so the generator never receives null.
       /// </summary>
       public override void O(LH property)
       {
           base.O(property);
           if (property == null)
                return;
            ResponseGenerator.K(property);
       }
        public override void W(bool occured)
        {
        }
        /// <summary>
        /// Drops events whose protocol type and short address DY rejects. For status events the
        /// event type also goes to base.DY, before the generator gets the event.
        /// </summary>
        public override void K(DaliDevicePropertyEventArgs e)
        {            
            if (!DY(e.ProtocolType, e.ShortAddress))
                return;
            base.K(e);
            if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
                base.DY(e.EventType);
            ResponseGenerator.K(e);
        }
        public override void I(bool occured)
        {
            base.I(occured);
            ResponseGenerator.K(occured);
        }
        /// <summary>
        /// Negative input gives 0, so Convert never sees a negative value, e.g. -5 gives 0.
        /// </summary>
        public static uint Int2UInt(int value) => (value < 0) ? (uint) 0 : Convert.ToUInt32(value);
        /// <summary>
        /// Values from 2147483647 upward give int.MaxValue, so Convert.ToInt32 cannot overflow,
        /// e.g. 3000000000 gives 2147483647.
        /// </summary>
        public static int UInt2Int(uint value) => (value >= 2147483647) ? int.MaxValue : Convert.ToInt32(value);

        /// <summary>
        /// Without DY nothing is reported. With DY, UpdatedValues is sent on every call and Scanned
        /// follows it when MY is true.
        /// </summary>
        protected override void KY()
        {
            if (DY != null)
            {
                ResponseGenerator.K(DaliDevicesEventArgs.DevicesEventType.UpdatedValues);
                if (MY)
                    ResponseGenerator.K(DaliDevicesEventArgs.DevicesEventType.Scanned);
            }
        }

        #region EdnpoiPropertyReaders

        protected byte AdrRandomAddress() => NY;
        protected byte AdrVersionNo() => VY;
        protected byte AdrQueryBankValueAdr() => BY;

        protected byte InpReadBankValueRdlCount() => PropObjStatus.GetValue;

        protected byte InpReadBankValueQccStatus() => SY;

        protected byte AdrGtin() => OY;

        protected byte AdrLuminaireSpecificDataLsStatus() => ZY;

        #endregion

        #region InputPropertyReaders

        /// <summary>
        /// Affects only simulator devices, and only when DaliCommandBase.K returns true for the
        /// command; the short address it yields becomes the short-address property value.
        /// </summary>
        protected void InpSimulateShortAddress(byte command)
        {
            byte shortAddress = 0;

            if (IsSimulatorDevice && DaliCommandBase.K(command, ref shortAddress, false))
                PropObjShortAddress.GetValue = shortAddress;
        }

        /// <summary>
        /// Base handling runs before the generator's D call.
        /// </summary>
        protected override void YY()
        {
            base.YY();
            ResponseGenerator.D();
        }

        /// <summary> Update device search addresses. </summary>
        /// <param name="addresses"> address values </param>
        internal void UpdateSearchAddresses(List<byte> addresses)
        {
            // A null list is ignored; each address goes out with its position, e.g. [0x12, 0x34]
            // sends (0, 0x12) then (1, 0x34).
            if (addresses != null)
            {
                for (byte index = 0; index < addresses.Count; index++)
                {
                    byte address = addresses[index];
                    ResponseGenerator.K(index, address);
                }
            }
        }

        internal override void T()
        {
        }

        internal override void H()
        {
            switch ((QI.XI) PropObjValuesInitialized.GetValue)
            {
                case QI.XI.S:
                    break;

                case QI.XI.K:
                case QI.XI.D:
                case QI.XI.M:
                    break;
            }
        }
        internal override void L()
        {
            base.L();
        }              
        /// <summary>
        /// Sets status to state M, and the random address too when parameters are valid, before the
        /// time stamp goes to base.DY.
        /// </summary>
        internal override void Q(long timeStamp, bool isParameterValid)
        {
            PropObjStatus.State = LH.QH.M;
            if (isParameterValid)
                PropObjRandomAddress.State = LH.QH.M;
            base.DY(timeStamp);
        }
        #endregion

        #region Protected_Method

        /// <summary>
        /// The command is cast to a byte first, so only its low 8 bits choose the case; TG.M runs
        /// YY, and the result stays true for every command.
        /// </summary>
        private bool InputSingleCommandReceived(AH command, AI err)
        {
            bool success = true;

            switch ((DaliCommandBase.TG) (byte) command.Command)
            {
                case DaliCommandBase.TG.M:
                    YY();
                    break;
            }
            return success;
        }
        private bool InputCommandSetSpecialCommandReceived(AH command, AI err)
        {
            bool success = true;

            switch ((DaliCommandBase.DaliInpSpecialCommandType) command.Command)
            {
                case DaliCommandBase.DaliInpSpecialCommandType.Terminate:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Initialise:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Randomise:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Compare:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Withdraw:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.SearchAddressH:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.SearchAddressM:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.SearchAddressL:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.ProgramShortAddress:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.VerifyShortAddress:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.QueryShortAddress:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.WriteMemoryLocationByDtr1Dtr0:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.WriteMemoryLocationNoReplyByDtr1Dtr0:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Dtr0:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Dtr1:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Dtr2:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.SendTestFrame:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.DirectWriteMemory:
                    break;

                case DaliCommandBase.DaliInpSpecialCommandType.Dtr0Dtr1:
                    break;
            }
            return success;
        }
        /// <summary>
        /// Only an Instance address with an Instance sub-address other than 255 goes on to
        /// InstanceSingleCommandReceived; every other combination returns true.
        /// </summary>
        private bool InputCommandSetInstanceCommandReceived(AH command, AI err)
        {
            bool success = true;
            switch (command.AddressType)
            {
                case DaliAddressType.Instance:
                    if (command.SubAddressType == DaliSubAddressType.Instance)
                    {
                        if (command.SubAddress != 255)
                            success = InstanceSingleCommandReceived(command, err);
                    }
                    break;

                case DaliAddressType.Device:
                    break;

                case DaliAddressType.Group:
                    break;

                case DaliAddressType.Broadcast:
                    break;

                case DaliAddressType.Unaddressed:
                    break;
            }
            return success;
        }
        private bool InputCommandSetNumericKeyPadCommandReceived(AH command, AI err)
        {
            return true;
        }
        private bool InstanceSingleCommandReceived(AH command, AI err)
        {
            // Returns true when the command targets another short address or a sub-address of 32
            // or more; otherwise it passes the command and err to the generator and returns false.
            if ((command.Address != ShortAddress) || (command.SubAddress >= 32))
                return true;
            ResponseGenerator.K(command, err);

            return false;
        }
        private void UpdateSearchAddresses(AI argument)
        {
            if (argument?.tz == null)
                return;
            // Rate-limits the resend: when OY holds and the deadline has passed, it sends
            // ShortAddress through DY.tz and moves the deadline 5000 ms past now. For example, a
            // send at 1,000,000 µs allows no resend before 6,000,000 µs.
            if (OY && (_timeCommandShortAddressResend < HighResolutionCounter.Microseconds))
            {
                DY?.tz?.V(ShortAddress);
                _timeCommandShortAddressResend = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 5000);
            }
        }

        private void IdentifierBufferChanged()
        {
            ResponseGenerator.K();
        }

        /// <summary>
        /// 0x00 for short addresses below 64, 0xff otherwise, e.g. 10 gives 0x00 and 255 gives
        /// 0xff.
        /// </summary>
        private byte GetBoolFlagToByte()
        {
            return (byte) ((ShortAddress < 64) ? 0x00 : 0xff);
        }
        /// <summary>
        /// Zeroing both times makes InpStatus report 0xff and lets the next short-address resend go
        /// out without waiting.
        /// </summary>
        private void ClearParameters()
        {
            _timeStampLastUpdate = 0;
            _timeCommandShortAddressResend = 0;
        }

        private byte InpStatus()
        {
            // For example, a stamp of 5,000 µs against a counter of 6,000 µs gives 0x00, while a
            // stamp of 0 gives 0xff whatever the counter reads.
            return (_timeStampLastUpdate != 0) ? (_timeStampLastUpdate >= HighResolutionCounter.Microseconds) ? (byte) 0xff : (byte) 0x00 : (byte) 0xff;
        }
        private byte QueryDeviceTypeAdr() => PropObjVersionNo.GetValue;
        #endregion
    }
}
