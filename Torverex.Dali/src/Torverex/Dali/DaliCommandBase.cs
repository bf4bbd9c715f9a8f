using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali
{
    /// <summary>
    /// class for dali pg command base
    /// </summary>
    internal abstract class DaliCommandBase : IDisposable
    {
        public static byte Value0;
        public static byte Value1;
        public static byte Value2;
        public static byte Value3;
        public static byte Value4;
        public static byte Value5;
        public static byte Value6;
        public static byte Value7;
        public static byte Value8;
        public static byte Value9;
        public static byte Value10;
        public static byte Value11;

        private static uint uniqueCounter;
        private readonly uint commandId;
        #region Attributes
        /// <summary>
        /// type of protocol
        /// </summary>
        internal readonly DaliProtocolType protocolType;

        private readonly ExplicitModeType explicitMode;
        /// <summary>
        /// type of address
        /// </summary>
        private int destType;
        /// <summary>
        /// type of source
        /// </summary>
        private int sourceType;
        /// <summary>
        /// a value that represents wheter this command was generated as reply from bus
        /// </summary>
        private bool reply;
        /// <summary>
        /// Flag to identify that this pg has been sent until completition
        /// </summary>
        public bool Sent;
        /// <summary>
        /// flag to indicate that this protocol is being sent more than once by using the ack
        /// </summary>
        public bool TwicelyRetry;

        private CommandPriority priority;
        /// Parameter of timestamp in microseconds
        private long timestampInMicros;
        /// Parameter to save the wait time to this protocol command in ms
        private uint afterSentWaitTimeInMs;

        /// <summary>
        /// Version of protocol
        /// </summary>
        private readonly byte protocolVersion;
        /// <summary>
        /// raw bytes of the command
        /// </summary>
        private byte[] data = new byte[3];
        /// <summary>
        /// Indicator to validate command
        /// </summary>
        private bool isValid;

        private readonly bool externalCodeFlag;
        /// <summary>
        /// true if dtr is used in this command
        /// </summary>
        private bool useDtr;

        private readonly byte bitsSize;
        #endregion

        #region Constructor
        internal DaliCommandBase(DaliProtocolType protocol,
                    ExplicitModeType mode,
                    bool replyAck,
                    CommandPriority com,
                    byte protocolVersion,
                    byte bitCount)
        {
            // Ids come from a shared static counter with no locking, so two commands built at once
            // on different threads may get the same id.
            commandId = GetUniqueId();

            this.protocolType = protocol;
            this.protocolVersion = protocolVersion;
            this.explicitMode = mode;
            this.externalCodeFlag = replyAck;
            this.Priority = com;
            IsUsingDtr = false;

            // Destination, Source, Opcode, Instance, Address and the other byte properties all
            // read and write the same three Data slots, so these zero writes also clear every
            // alias.
            Destination = 0;
            Source = 0;
            TimestampInMicros = 0;
            // Reply only stores a value when the explicit mode is not None, so for None commands
            // this write changes nothing and the field keeps its default of false.
            Reply = false;

            IsValid = false;
            Sent = false;

            Data[0] = 0;
            Data[1] = 0;
            Data[2] = 0;

            // BitCount is fixed here and drives GetRequest, which prints DataCommand only above 16
            // bits, Destination only above 8 and Source only above 0.
            bitsSize = bitCount;

            TwicelyRetry = false;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Indicates if this object is being disposed
        /// </summary>
        private bool onDisposing;

        /// <summary>
        /// This function deallocate this instance.
        /// </summary>
        public void Dispose()
        {
            if (!onDisposing)
            {
                // Dropping the buffer means any later use of Source, Destination, DataCommand or
                // the other byte aliases throws a NullReferenceException, because each of them
                // indexes Data.
                data = null;
                // The flag makes a second Dispose call do nothing.
                onDisposing = true;
            }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Gets or sets the queueing priority for this command
        /// </summary>
        public CommandPriority Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp in microseconds for use different dali command retry logic
        /// </summary>
        public long TimestampInMicros
        {
            get
            {
                return timestampInMicros;
            }
            set
            {
                timestampInMicros = value;
            }
        }

        /// <summary>
        /// Gets or sets the time to wait since this command is sent before sending other command in ms
        /// </summary>
        public uint AfterSentWaitTimeInMs
        {
            get
            {
                return afterSentWaitTimeInMs;
            }
            protected set { afterSentWaitTimeInMs = value; }
        }

        public byte ProtocolVersion => protocolVersion;

        /// <summary>
        /// Gets or sets the value of source field
        /// </summary>
        public byte Source
        {
            get
            {
                // Source shares Data[0] with Opcode and DataExtended, so writing any one of them
                // overwrites the other two.
                return Data[0];
            }
            set { Data[0] = value; }
        }

        /// <summary>
        /// Gets or sets the value of target field
        /// </summary>
        public byte Destination
        {
            get
            {
                // Destination shares Data[1] with Instance and CommandExtended.
                return Data[1];
            }
            set
            {
                Data[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of command data field
        /// </summary>
        public byte DataCommand
        {
            get
            {
                // DataCommand shares Data[2] with Address and Command_230.
                return Data[2];
            }
            set
            {
                Data[2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the raw bytes of this command
        /// </summary>
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                // The setter keeps whatever array it is given, including null or a shorter array,
                // and the byte aliases then index that array directly.
                data = value;
            }
        }

        /// <summary>
        /// Gets or sets the opcode value in Data[0]
        /// </summary>
        public byte Opcode
        {
            get
            {
                return Data[0];
            }
            set
            {
                Data[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the instance value in Data[1]
        /// </summary>
        public byte Instance
        {
            get
            {
                return Data[1];
            }
            set
            {
                Data[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets the address value in Data[2]
        /// </summary>
        public byte Address
        {
            get
            {
                return Data[2];
            }
            set
            {
                Data[2] = value;
            }
        }

        /// <summary>
        /// ID: 230 It says that manufacturer specific commands... if you send this 
        /// command you will communicate with all the busAddress.
        /// </summary>
        public byte Command_230
        {
            get
            {
                return Data[2];
            }
            set
            {
                Data[2] = value;
            }
        }

        /// <summary>
        /// Gets or sets the extended command value in Data[1]
        /// </summary>
        public byte CommandExtended
        {
            get
            {
                return Data[1];
            }
            set
            {
                Data[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets the extended data value in Data[0]
        /// </summary>
        public byte DataExtended
        {
            get
            {
                return Data[0];
            }
            set
            {
                Data[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag IsValid that indicates if this is a valid command
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set { isValid = value; }
        }

        /// <summary>
        /// Gets the value that indicates if this dali command is sent always with target
        /// </summary>
        public bool ForceDestUsage => explicitMode != ExplicitModeType.None;

        /// <summary>
        /// Flag to indicate that this protocol will have respond from bus
        /// </summary>
        public bool WaitsReply => explicitMode == ExplicitModeType.Destination;

        /// <summary>
        /// Gets the value that indicates if this dali command is sent always with source
        /// </summary>
        public bool ForceSourceUsage => explicitMode == ExplicitModeType.Source;

        /// <summary>
        /// Gets the value that indicates if this dali command will receive ACK
        /// </summary>
        public bool IsSendTwice => externalCodeFlag;

        /// <summary>
        /// Gets or sets the value that indicates if this command is using the dtr
        /// </summary>
        public bool IsUsingDtr
        {
            get
            {
                return useDtr;
            }
            protected set { useDtr = value; }
        }

        /// <summary>
        /// Gets the value the unique identifier for this DaliCommandBase
        /// </summary>
        public uint CommandId => commandId;

        /// <summary>
        /// Gets the value of the bits count of this DaliCommandBase
        /// </summary>
        public byte BitCount => bitsSize;

        /// <summary>
        /// Sets a value that indicates whether a forward frame has a source parameter or not
        /// </summary>
        public int SourceType
        {
            get { return sourceType; }
            // Negative values are clamped to 0, so this property never holds a negative value.
            set { sourceType = value < 0 ? 0 : value; }
        }

        /// <summary>
        /// Sets a value that indicates whether a backward frame has a destination parameter or not
        /// </summary>
        public int DestType
        {
            get { return destType; }
            // Negative values are clamped to 0 here as well.
            set { destType = value < 0 ? 0 : value; }
        }

        /// <summary>
        /// Gets or sets the value flag of reply
        /// </summary>
        public bool Reply
        {
            get
            {
                return reply;
            }
            set
            {
                // A Reply value is only recorded for commands built with an explicit mode; for
                // mode None the setter leaves the flag unchanged.
                if (explicitMode != ExplicitModeType.None)
                {
                    reply = value;
                }
            }
        }

        /// <summary>
        /// Gets Request strings with zero pad left
        /// </summary>
        /// <returns></returns>
        public string GetRequest()
        {
            string req = string.Empty;
            // Each byte is printed as decimal and left-padded to at least two characters, with the
            // highest byte first. For example, with 24 bits and Data = {5, 3, 200} the result is
            // "200" + "03" + "05" = "2000305". A three-digit byte makes its field wider, so the
            // result cannot be split back into fields at fixed positions.
            if (BitCount > 16) req += "" + DataCommand.ToString().PadLeft(2, '0');
            if (BitCount > 8) req += "" + Destination.ToString().PadLeft(2, '0');
            if (BitCount > 0) req += "" + Source.ToString().PadLeft(2, '0');
            return req;
        }


        #endregion

        #region Data Operators

        /// <summary>
        /// Gets dali command for this pg
        /// </summary>
        /// <param name="number">number to convert</param>
        /// <returns>6 bits dali data</returns>
        public static uint GetValue(int number)
        {
            // Negative input gives 0 without reading the table, and anything above 15 is clamped
            // to entry 15, so the fade time table index always stays between 0 and 15.
            if (number < 0)
            {
                return 0;
            }
            else if (number > 15)
            {
                return DaliGeneric.DaliStdFadeTimesInMs[15];
            }
            else
            {
                return DaliGeneric.DaliStdFadeTimesInMs[number];
            }
        }

        /// <summary>
        /// Gets dali address as byte composite with the specificated parameters of type of dest and addr
        /// </summary>
        /// <param name="destinationType">type of dest</param>
        /// <param name="address">id of dest in 6 bits</param>
        /// <returns></returns>
        public byte GetDaliAddress(DaliAddressType destinationType, byte address, bool reply)
        {
            // The instance overload stores the validity result in IsValid and returns 0 for an
            // invalid address, so callers must check IsValid to tell an invalid result from a real
            // address of 0.
            bool isValidCommand = GetDaliAddress(destinationType, address, reply, protocolType, out byte daliAddress);
            IsValid = isValidCommand;

            if (IsValid)
                return daliAddress;
            else
                return 0;
        }

        /// <summary>
        /// Gets dali address as byte composite with the specificated parameters of type of dest and addr
        /// </summary>
        /// <param name="destinationType">type of dest</param>
        /// <param name="address">id of dest in 6 bits</param>
        /// <returns></returns>
        public static bool GetDaliAddress(DaliAddressType destinationType, byte address, bool reply, DaliProtocolType protocol, out byte outputDaliAddress)
        {
            bool isValidCommand = true;
            outputDaliAddress = 0;
            bool validAddr = false;

            switch (protocol)
            {
                case DaliProtocolType.DaliInput:
                    switch (destinationType)
                    {
                        case DaliAddressType.Single:
                            // A short address is 0 to 63 and is shifted left one bit, which leaves
                            // bit 0 free for the reply flag. For example, address 5 becomes 0x0A,
                            // or 0x0B when reply is set.
                            if (address < 64)
                            {
                                outputDaliAddress = (byte)((address & 0x3f) << 1);
                                validAddr = true;
                            }
                            break;

                        case DaliAddressType.Broadcast:
                            // For the INP variant only Short and Broadcast are accepted; Group and
                            // None leave validAddr false and the command is marked invalid.
                            outputDaliAddress = 254;
                            validAddr = true;
                            break;
                    }
                    break;

                case DaliProtocolType.DaliStandard:
                    switch (destinationType)
                    {
                        case DaliAddressType.Single:
                            if (address < 64)
                            {
                                outputDaliAddress = (byte)((address & 0x3f) << 1);
                                validAddr = true;
                            }
                            break;

                        case DaliAddressType.Group:
                            if (address < 16)
                            {
                                // A group address is 0 to 15, shifted left one bit, with bit 7
                                // set. For example, group 3 becomes 0x86.
                                outputDaliAddress = (byte)(((address & 0x0f) << 1) | 0x80);
                                validAddr = true;
                            }
                            break;

                        case DaliAddressType.Broadcast:
                            outputDaliAddress = 254;
                            validAddr = true;
                            break;

                        case DaliAddressType.Unaddressed:
                            // For the Std variant, Unaddressed maps to 252 and Broadcast maps to 254.
                            // Both are even, so the reply bit can still be ORed in afterwards.
                            outputDaliAddress = 252;
                            validAddr = true;
                            break;
                    }
                    break;

                case DaliProtocolType.SyrovioInput:
                    switch (destinationType)
                    {
                        case DaliAddressType.Single:
                            if (address < 64)
                            {
                                // For the OSM variant bit 0 is always set at this point, which is
                                // why the reply OR below skips this protocol.
                                outputDaliAddress = (byte)(((address & 0x3f) << 1) | 0x01);
                                validAddr = true;
                            }
                            break;

                        case DaliAddressType.Group:
                            // OSM groups accept 0 to 31, twice the Std range. For example, group
                            // 20 becomes (20<<1)|0x81 = 0xA9.
                            if (address < 32)
                            {
                                outputDaliAddress = (byte)(((address & 0x1f) << 1) | 0x81);
                                validAddr = true;
                            }
                            break;

                        case DaliAddressType.Broadcast:
                            outputDaliAddress = 255;
                            validAddr = true;
                            break;

                        case DaliAddressType.Unaddressed:
                            outputDaliAddress = 253;
                            validAddr = true;
                            break;
                    }
                    break;
            }

            // set not valid command if we did not find any
            if (!validAddr)
                isValidCommand = false;

            else if (reply && protocol != DaliProtocolType.SyrovioInput)
                outputDaliAddress |= 0x01;

            return isValidCommand;
        }

        /// <summary>
        /// Gets dali instance address as byte composite with the specificated parameters of type of inp and data
        /// </summary>
        /// <param name="inpInstanceType">type of dest</param>
        /// <param name="data">data in 6 bits</param>
        /// <returns></returns>
        public byte GetDaliInpInstanceAddress(DaliInpInstanceAddressType inpInstanceType, byte data)
        {
            byte addr;
            bool cond;
            // Like the address overload, this one sets IsValid and returns 0 on failure. A real
            // SingleInputDevice address of 0 looks the same, so only IsValid tells the two apart.
            cond = GetDaliInpInstanceAddress(inpInstanceType, data, out addr);
            IsValid = cond;

            if (IsValid)
                return addr;
            else
                return 0;
        }

        /// <summary>
        /// Gets dali instance address as byte composite with the specificated parameters of type of inp and data
        /// </summary>
        /// <param name="inpInstanceType">type of dest</param>
        /// <param name="data">data in 6 bits</param>
        /// <returns></returns>
        public static bool GetDaliInpInstanceAddress(DaliInpInstanceAddressType inpInstanceType, byte data, out byte outInpAddress)
        {
            outInpAddress = 0;
            bool validAddr = false;

            switch (inpInstanceType)
            {
                case DaliInpInstanceAddressType.InstanceNumber:
                    // Each instance kind owns a 32-value block starting at its base. For example,
                    // InstanceGroup 3 gives 0x80 + 3 = 0x83. Data values of 32 or more are
                    // rejected, so no block can run into the next.
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0x0);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.InstanceGroup:
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0x80);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.InstanceType:
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0xc0);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.FeatureOnInstanceNumberLevel:
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0x20);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.FeatureOnInstanceGroupLevel:
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0xa0);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.FeatureOnInstanceTypeLevel:
                    if (data < 32)
                    {
                        outInpAddress = (byte)(data + 0x60);
                        validAddr = true;
                    }
                    break;

                case DaliInpInstanceAddressType.FeatureBroadcast:
                    // The fixed codes from 0xF9 upward lie above the highest block value, 0xC0 +
                    // 31 = 0xDF, so they never collide with an instance number.
                    outInpAddress = 0xf9;
                    validAddr = true;
                    break;

                case DaliInpInstanceAddressType.FeatureInstanceBroadcastLevel:
                    outInpAddress = 0xfd;
                    validAddr = true;
                    break;

                case DaliInpInstanceAddressType.InstanceBroadcast:
                    outInpAddress = 0xff;
                    validAddr = true;
                    break;

                case DaliInpInstanceAddressType.FeatureOnBroadcastLevel:
                    outInpAddress = 0xfc;
                    validAddr = true;
                    break;

                case DaliInpInstanceAddressType.Device:
                    outInpAddress = 0xfe;
                    validAddr = true;
                    break;
            }

            return validAddr;
        }

        /// <summary>
        /// Get the delay in milliseconds from a previous timestamp in microseconds and targetSeconds in seconds
        /// </summary>
        /// <param name="previousTimestampInMicros">timestamp in microseconds</param>
        /// <param name="targetSeconds">target seconds</param>
        /// <returns>delay in milliseconds</returns>
        public static long GetDelayInMillisForTargetSeconds(long previousTimestampInMicros, long targetSeconds)
        {
            try
            {
                // The sum is plain unchecked long arithmetic, so it wraps silently and never
                // throws ArgumentOutOfRangeException; the catch branch cannot be reached. For
                // example, 1000 + 2 * 1000 = 3000.
                long result = previousTimestampInMicros + (targetSeconds * 1000);

                return result;
            }
            catch (ArgumentOutOfRangeException)
            {
                return previousTimestampInMicros;
            }
        }

        /// <summary>
        /// Gets the delay in milliseconds for calling from another delay in milliseconds
        /// </summary>
        /// <param name="previousDelayInMillis"></param>
        /// <param name="secondsToCall"></param>
        /// <returns></returns>
        public static long GetDelayInMillisForCallingFromAnotherDelay(long previousDelayInMillis, long secondsToCall)
        {
            long secondsInMillis;
            try
            {
                // This multiplication is unchecked and cannot throw ArgumentOutOfRangeException.
                // Its result is added to previousDelayInMillis, so secondsToCall 2 adds 2,000
                // to previousDelayInMillis.
                secondsInMillis = secondsToCall * 1000;
            }
            catch (ArgumentOutOfRangeException)
            {
                return previousDelayInMillis;
            }

            return previousDelayInMillis + secondsInMillis;

        }

        /// <summary>
        /// Gets data in 24 bits composite
        /// </summary>
        /// <param name="data0">byte0</param>
        /// <param name="data1">byte1</param>
        /// <param name="data2">byte2</param>
        /// <returns>24 bit data</returns>
        public static uint GetData(byte data0, byte data1, byte data2)
        {
            // data2 becomes the high byte and data0 the low byte. For example, (0x01, 0x02, 0x03)
            // gives 0x030201.
            return (uint)(data2 << 16) | (uint)(data1 << 8) | (data0);
        }

        /// <summary>
        /// Gets address for short type
        /// </summary>
        /// <param name="id">dali id</param>
        /// <param name="address">the address</param>
        /// <param name="r">true if reply bit is asserted</param>
        /// <returns></returns>
        public static bool GetShortAddress(byte id, ref byte address, bool r)
        {
            // 0xFF is rejected before the bit test.
            if (id == 0xff)
                return false;

            // Only ids with bit 7 clear and bit 0 set are accepted, and the address is bits 1 to
            // 6. For example, 0x0B gives 5. The r parameter is never read, and address is left
            // unchanged when the method returns false.
            if (((id & 0x80) == 0) && ((id & 0x01) == 0x1))
            {
                address = (byte)((id >> 1) & 0x3f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets if std command is a special command
        /// </summary>
        /// <param name="type">the type</param>
        /// <param name="destinationPresence">a value indicating whether a destination is specified.</param>
        /// <returns></returns>
        public static bool IsDaliStdGenericCommandType(DaliStdGenericCommandType type, bool destinationPresence)
        {
            // The listed types count as generic whether or not a destination is present.
            switch (type)
            {
                case DaliStdGenericCommandType.Off:
                case DaliStdGenericCommandType.Up:
                case DaliStdGenericCommandType.Down:
                case DaliStdGenericCommandType.StepUp:
                case DaliStdGenericCommandType.StepDown:
                case DaliStdGenericCommandType.RecallMaxLevel:
                case DaliStdGenericCommandType.RecallMinLevel:
                case DaliStdGenericCommandType.StepDownAndOff:
                case DaliStdGenericCommandType.OnAndStepUp:
                case DaliStdGenericCommandType.GoToLastActiveLevel:
                case DaliStdGenericCommandType.GoToScene0:
                case DaliStdGenericCommandType.IdentifyDevice:
                case DaliStdGenericCommandType.SetMaxLevelFromDtr0:
                case DaliStdGenericCommandType.SetMinLevelFromDtr0:
                case DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
                    return true;
                default:
                    // With a destination present, no other type counts as generic.
                    if (destinationPresence)
                        return false;

                    // Without a destination, the second range also lets SetSystemFailureLevel,
                    // SetPowerOnLevel, SetFadeTime and SetFadeRate through, since their codes lie
                    // between 0x2E and 0x30. The first range adds nothing, because both of its
                    // ends are already in the case list.
                    if ((type >= DaliStdGenericCommandType.SetMaxLevelFromDtr0 && type <= DaliStdGenericCommandType.SetMinLevelFromDtr0) ||
                        (type >= DaliStdGenericCommandType.SetFadeTimeFromDtr0 && type <= DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0))
                    {
                        return true;
                    }

                    return false;
            }
        }

        /// <summary>
        /// Convert data value of percentage for this mode
        /// </summary>
        /// <param name="mode">mode</param>
        /// <param name="time">the 10th of seconds</param>
        /// <returns>converted time of seconds</returns>
        public static double CalculateTimeFromData(DaliFadeSpeedType mode, long time)
        {
            // Input is capped at 2000 before scaling. For example, time 1000 with a coefficient of
            // 254 gives 1000 * 254 / 2540 = 100.
            double maxSeconds = time > 2000 ? 2000 : time;
            // The enum value is used directly as an index into DaliStdFadeRates, so an undefined mode
            // value can throw IndexOutOfRangeException.
            double rate = DaliGeneric.DaliStdFadeRates[(byte)mode];
            return (maxSeconds * rate) / 2540;
        }

        /// <summary>
        /// Convert a value in seconds to a value in 10th of seconds for special fade mode in case timer 
        /// </summary>
        /// <param name="mode">mode</param>
        /// <param name="time">time in seconds</param>
        /// <returns>time in 10th of seconds</returns>
        public static byte GetDataTimeFromSeconds(DaliFadeSpeedType mode, long time)
        {
            double rate = DaliGeneric.DaliStdFadeRates[(byte)mode];
            // maxTime is the input that would yield exactly 254 before the 0.98 factor. A
            // coefficient of 0 makes it infinity, so no cap applies.
            double maxTime = (254 / rate) * 2000;
            // For example, time 1000 with a coefficient of 254 gives 1000 * 254 * 0.98 / 1000 =
            // 248.92, which the cast below truncates to 248.
            double secDouble = (time > maxTime ? maxTime : time) * rate * 0.98 / 1000; //0.98 Heuristic found for 2.540.000
            // The result is clamped to 0 to 254, so 255 is never returned.
            if (secDouble < 0d)
                secDouble = 0d;
            else if (secDouble > 254d)
                secDouble = 254d;
            return (byte)secDouble;
        }

        public static int UpdateBit(int var, int bit, bool setBit)
        {
            // bit must be 0 to 31. C# masks shift counts for int, so bit 32 acts on bit 0.
            if (!setBit) // If false then Remove
                var = var & ~(1 << bit);
            else //Add
                var = var | (1 << bit);

            return var;
        }

        /// <summary>
        /// Uses &gt; 0, so for bit 31 the mask is negative and the method always returns false.
        /// </summary>
        public static bool IsBitSet(int var, int bit) => (var & (1 << bit)) > 0;

        public static bool AreBitsMatching(int firstVar, int secondVar, int bit) => IsBitSet(firstVar, bit) == IsBitSet(secondVar, bit);

        public static bool IsBitEquals(int var, bool val, int bit) => IsBitSet(var, bit) == val;

        #endregion

        #region Private-Protected methods

        /// <summary>
        /// Gets type of address
        /// </summary>
        /// <param name="dAdr">the destination</param>
        /// <returns>address composite</returns>
        internal byte DaliAddr(DaliAddressType dAdr, byte b)
        {
            // Any address type not listed here returns 0, the same value as Broadcast.
            byte addr = 0;

            switch (dAdr)
            {
                case DaliAddressType.Single:
                    // This always sets bit 0 and has no range check, because the mask drops the
                    // high bits. For example, b = 70 gives ((70 & 0x3F) << 1) | 1 = 0x0D.
                    addr = (byte)((b & 0x3f) << 1 | 0x1);
                    break;
                case DaliAddressType.Broadcast:
                    addr = 0;
                    break;
                case DaliAddressType.Unaddressed:
                    addr = 255;
                    break;
            }

            return addr;
        }

        /// <summary>
        /// Set a new value for Inp command
        /// </summary>
        /// <returns></returns>
        internal byte DaliInpCommand(byte b)
        {
            byte b1 = 0;

            // Values of 128 or more set IsValid to false and return 0. Valid values only set bit
            // 0, and IsValid is never set back to true here.
            if (b >= 128)
                IsValid = false;
            else
                b1 = (byte)(b | 1);

            return b1;
        }

        /// <summary>
        /// Gets a new unique identifier for a command, restarting at 1 on overflow
        /// </summary>
        /// <returns>the unique identifier</returns>
        private static uint GetUniqueId()
        {
            try
            {
                // The checked add throws on uint overflow, and the catch then restarts numbering
                // at 1, so an id of 0 is never handed out.
                uniqueCounter = checked(uniqueCounter + 1);
            }
            catch (OverflowException)
            {
                uniqueCounter = 1;
            }

            return uniqueCounter;
        }
        #endregion

        #region Inner Region

        /// <summary>
        /// Enum for device type commands
        /// </summary>
        internal enum DaliDeviceTypeCommandType : byte
        {
            Command48 = 48,
            Command49 = 49,
            Command50 = 50,
            Command51 = 51,
            Command60 = 60,
            Command61 = 61,
            Command62 = 62,
            Command63 = 63
        }

        /// <summary>
        /// Enum for device type query
        /// </summary>
        internal enum DaliDeviceTypeQueryType : byte
        {
            Query16 = 16,
            Query17 = 17,
            Query29 = 29,
            Query30 = 30,
            Query31 = 31
        }

        /// <summary>
        /// Enum for input device commands
        /// </summary>
        internal enum DaliInpDeviceCommandType : byte
        {
            IdentifyDevices = 12,
            IdentifySelectedDevice = 13,
            Reset = 32,
            DeliveryReset = 33,
            EnableSignal = 39,
            DisableSignal = 40,
            StartQuiescentMode = 41,
            StopQuiescentMode = 42,
            StoreDtrAsShortAddress = 128,
            EnableWriteMemory = 129,
            QueryStatus = 144,
            QueryDeviceError = 145,
            QuerySignalGenerationEnabled = 147,
            QueryQuiescentModeEnabled = 148,
            QueryInTheLoop = 149,
            QueryMissingShortAddress = 150,
            QueryVersionNumber = 151,
            QueryContentDtr0 = 152,
            QueryPlugAndPlayType = 153,
            QueryChannelSize = 154,
            QueryMasterResolution = 155,
            QueryContentDtr1 = 156,
            QueryContentDtr2 = 157,
            QueryConfigurationFeatureHigh = 158,
            QueryConfigurationFeatureLow = 159,
            QueryEventHigh = 160,
            QueryEventLow = 161,
            QueryRandomAddressH = 194,
            QueryRandomAddressM = 195,
            QueryRandomAddressL = 196,
            ReadMemoryLocation = 197
        }

        /// <summary>
        /// Enum for Push button commands
        /// </summary>
        internal enum DaliPushButtonCommandType : byte
        {
            Command32 = 32,
            Command33 = 33,
            Command34 = 34,
            Command35 = 35,
            Command36 = 36,
            Command44 = 44,
            Command45 = 45,
            Command46 = 46,
            Command47 = 47
        }

        /// <summary>
        /// Enum for input channel commands
        /// </summary>
        internal enum DaliInpChannelCommandType : byte
        {
            QueryChannelInputValueHigh = 0xc1,
            QueryChannelInputValueLow = 0xc2,
            SetChannelDisplayValue = 0xc3,
            QueryChannelDisplayValue = 0xc4,
            StoreChannelConfigurationIdFromDtr0Dtr1 = 0xc5,
            QueryChannelConfigurationIdToDtr0Dtr1 = 0xc6,
            QueryChannelPlugAndPlayType = 0xc7,
            QueryChannelResolution = 0xc8,
            QueryChannelConfigurationFeatureToDtr0 = 0xc9,
            QueryChannelState = 0xca,
            QueryChannelActiveMode = 0xcb,
            QueryChannelSignalMode = 0xcc,
            QueryChannelInputInTheLoop = 0xcd,
            ChannelEnableActiveMode = 0xce,
            ChannelDisableActiveMode = 0xcf,
            EnableChannelSignalMode = 0xd0,
            DisableChannelSignalMode = 0xd1
        }
        /// <summary>
        /// Enum for input sub commands
        /// </summary>
        internal enum DaliInpSubCommandType : byte
        {
            Command0 = 0,
            Command1 = 1,
            Command2 = 2,
            Command3 = 3,
            Command10 = 10,
            Command11 = 11,
            Command12 = 12,
            Command13 = 13,
            Command14 = 14,
            Command15 = 15
        }

        /// <summary>
        /// Enum for request format
        /// </summary>
        internal enum DaliRequestFormatType : byte
        {
            /// <summary>
            /// Protocol request byte 2 without parameters byte1 byte0
            /// </summary>
            RequestWithoutParameters = 0,
            /// <summary>
            /// Protocol request byte 2 with parameters byte1 byte0 
            /// </summary>
            RequestWithParameters = 1,
            /// <summary>
            /// PM, destination (type is calculated by destination Dnn) , no parameters. 
            /// </summary>
            DestinationWithoutParameter = 2,
            /// <summary>
            /// PM, destination (type is calculated by destination Dnnnnn),  one parameter.
            /// </summary>
            DestinationWithOneParameter = 3
        }

        /// <summary>
        /// Enum for application extended commands
        /// </summary>
        internal enum DaliApplicationExtendedCommandType : byte
        {
            Command224 = 224,
            Command225 = 225,
            Command226 = 226,
            Command227 = 227,
            Command228 = 228,
            Command229 = 229,
            Command230 = 230,
            Command231 = 231,
            Command232 = 232,
            Command233 = 233,
            Command234 = 234,
            Command235 = 235,
            Command236 = 236,
            Command237 = 237,
            Command238 = 238,
            Command240 = 240,
            Command241 = 241,
            Command242 = 242,
            Command243 = 243,
            Command245 = 245,
            Command246 = 246,
            Command247 = 247,
            Command248 = 248,
            Command249 = 249,
            Command250 = 250,
            Command251 = 251,
            Command252 = 252,
            Command255 = 255
        }


        /// <summary>
        /// Enum for input instance commands
        /// </summary>
        internal enum DaliInpInstanceCommandType : byte
        {
            Command0 = 0,
            Command1 = 1,
            Command16 = 16,
            Command17 = 17,
            Command20 = 20,
            Command21 = 21,
            Command22 = 22,
            Command23 = 23,
            Command24 = 24,
            Command25 = 25,
            Command26 = 26,
            Command27 = 27,
            Command28 = 28,
            Command29 = 29,
            Command30 = 30,
            Command31 = 31,
            Command32 = 32,
            Command33 = 33,
            Command48 = 48,
            Command49 = 49,
            Command50 = 50,
            Command51 = 51,
            Command52 = 52,
            Command53 = 53,
            Command54 = 54,
            Command55 = 55,
            Command56 = 56,
            Command57 = 57,
            Command58 = 58,
            Command59 = 59,
            Command60 = 60,
            Command61 = 61,
            Command62 = 62,
            Command63 = 63,
            Command64 = 64,
            Command65 = 65,
            Command66 = 66,
            Command67 = 67,
            Command68 = 68,
            Command69 = 69,
            Command70 = 70,
            Command71 = 71,
            Command72 = 72,
            Command73 = 73,
            Command97 = 97,
            Command98 = 98,
            Command99 = 99,
            Command100 = 100,
            Command101 = 101,
            Command102 = 102,
            Command103 = 103,
            Command104 = 104,
            Command128 = 128,
            Command129 = 129,
            Command130 = 130,
            Command131 = 131,
            Command132 = 132,
            Command134 = 134,
            Command136 = 136,
            Command137 = 137,
            Command138 = 138,
            Command139 = 139,
            Command140 = 140,
            Command141 = 141,
            Command142 = 142,
            Command143 = 143,
            Command144 = 144,
            Command145 = 145,
            Command146 = 146
        }

        /// <summary>
        /// Enum for non std device
        /// </summary>
        internal enum DaliNonStdCommandType : byte
        {
            Command224 = 224,
            Command225 = 225,
            Command226 = 226,
            Command227 = 227,
            Command228 = 228,
            Command237 = 237,
            Command238 = 238,
            Command239 = 239,
            Command240 = 240,
            Command241 = 241,
            Command242 = 242,
            Command243 = 243,
            Command244 = 244,
            Command245 = 245,
            Command246 = 246,
            Command247 = 247,
            Command248 = 248,
            Command249 = 249,
            Command250 = 250,
            Command251 = 251,
            Command252 = 252,
            Command253 = 253,
            Command254 = 254,
            Command255 = 255
        }


        /// <summary>
        /// Enum for indexes
        /// </summary>
        internal enum DaliIndexType : byte
        {
            Index0 = 0,
            Index1 = 1,
            Index2 = 2,
            Index3 = 3,
            Index4 = 4,
            Index5 = 5,
            Index6 = 6,
            Index7 = 7,
            Index8 = 8,
            Index9 = 9,
            Index10 = 10,
            Index11 = 11,
            Index12 = 12,
            Index13 = 13,
            Index14 = 14,
            Index15 = 15
        }

        /// <summary>
        /// Enum for mode
        /// </summary>
        internal enum DaliModeType : byte
        {
            Mode2 = 2,
            Mode128 = 128,
            Mode129 = 129,
            Mode130 = 130,
            Mode131 = 131
        }

        /// <summary>
        /// Enum mode for explicit mode
        /// </summary>
        internal enum ExplicitModeType : int
        {
            /// <summary>
            /// Only Destination makes WaitsReply true. ForceDestUsage is true for any mode other
            /// than None, so Source also forces destination usage.
            /// </summary>
            None = 0,
            Destination = 1, // unicast, need destination
            Source = 2
        }

        /// <summary>
        /// Enum for fade speed
        /// </summary>
        internal enum DaliFadeSpeedType : byte
        {
            Speed0 = 0,
            Speed1 = 1,
            Speed2 = 2,
            Speed3 = 3,
            Speed4 = 4,
            Speed5 = 5,
            Speed6 = 6,
            Speed7 = 7,
            Speed8 = 8,
            Speed9 = 9,
            Speed10 = 10,
            Speed11 = 11,
            Speed12 = 12,
            Speed13 = 13,
            Speed14 = 14,
            Speed15 = 15
        }

        /// <summary>
        /// Enum for std extended commands
        /// </summary>
        internal enum DaliStdExtendedCommandType : byte
        {
            Command0 = 0,
            Command1 = 1,
            Command2 = 2,
            Command3 = 3,
            Command4 = 4,
            Command5 = 5,
            Command6 = 6,
            Command7 = 7,
            Command8 = 8,
            Command9 = 9,
            Command10 = 10,
            Command11 = 11,
            Command12 = 12,
            Command13 = 13,
            Command14 = 14,
            Command15 = 15,
            Command64 = 64,
            Command65 = 65,
            Command66 = 66,
            Command67 = 67,
            Command68 = 68,
            Command69 = 69,
            Command70 = 70,
            Command71 = 71,
            Command72 = 72,
            Command73 = 73,
            Command74 = 74,
            Command75 = 75,
            Command76 = 76,
            Command77 = 77,
            Command78 = 78,
            Command79 = 79,
            Command80 = 80,
            Command81 = 81,
            Command82 = 82,
            Command128 = 128,
            Command129 = 129,
            Command130 = 130,
            Command131 = 131,
            Command192 = 192,
            Command193 = 193,
            Command194 = 194,
            Command195 = 195,
            Command196 = 196,

            Command197 = 197,
            Command198 = 198,
            Command199 = 199,
            Command200 = 200,
            Command201 = 201,
            Command202 = 202,
            Command203 = 203,
            Command204 = 204,
            Command205 = 205,
            Command206 = 206,
            Command207 = 207,
            Command208 = 208,
            Command224 = 224,
            Command225 = 225,
            Command226 = 226,
            Command227 = 227,
            Command228 = 228,
            Command229 = 229,
            Command230 = 230,
            Command231 = 231,
            Command232 = 232,
            Command233 = 233,
            Command234 = 234,
            Command235 = 235,
            Command236 = 236,

            Command237 = 237,
            Command238 = 238,
            Command239 = 239,
            Command240 = 240,
        }

        /// <summary>
        /// Enum for DaliInpSpecialCommandType
        /// </summary>
        internal enum DaliInpSpecialCommandType : uint
        {
            /// <summary>
            /// The values pack a first byte of 0xC1, 0xC5, 0xC7 or 0xC9 with a second byte, leaving
            /// the low byte 0 for a parameter, as in GetData's data2, data1, data0 order.
            /// </summary>
            Terminate = 0xC10000,
            Initialise = 0xC10100,
            Randomise = 0xC10200,
            Compare = 0xC10300,
            Withdraw = 0xC10400,
            SearchAddressH = 0xC10500,
            SearchAddressM = 0xC10600,
            SearchAddressL = 0xC10700,
            ProgramShortAddress = 0xC10800,
            VerifyShortAddress = 0xC10900,
            QueryShortAddress = 0xC10A00,
            WriteMemoryLocationByDtr1Dtr0 = 0xC12000,
            WriteMemoryLocationNoReplyByDtr1Dtr0 = 0xC12100,
            Dtr0 = 0xC13000,
            Dtr1 = 0xC13100,
            Dtr2 = 0xC13200,
            SendTestFrame = 0xC13300,
            DirectWriteMemory = 0xC50000,
            Dtr0Dtr1 = 0xC70000,
            Dtr1Dtr2 = 0xC90000
        }

        /// <summary>
        /// Enum for DaliOsmSpecialCommandType
        /// </summary>
        internal enum DaliOsmSpecialCommandType : byte
        {
            /// <summary>
            /// All OSM special codes are odd, so they fit the address byte pattern with bit 0 set,
            /// like the OSM addresses above.
            /// </summary>
            Terminate = 0xA1,
            Dtr0 = 0xA3,
            Initialise = 0xA5,
            Randomise = 0xA7,
            Compare = 0xA9,
            Withdraw = 0xAB,
            SearchAddressH = 0xB1,
            SearchAddressM = 0xB3,
            SearchAddressL = 0xB5,
            ProgramShortAddress = 0xB7,
            VerifyShortAddress = 0xB9,
            QueryShortAddress = 0xBB,
            PhysicalSelection = 0xBD,
            Dtr1 = 0xC3,
            Dtr2 = 0xC5,
            WriteMemoryLocation = 0xC7
        }
        /// <summary>
        /// Enum for DaliStdSpecialCommandType
        /// </summary>
        internal enum DaliStdSpecialCommandType : byte
        {

            Terminate = 0xA1,
            Dtr0 = 0xA3,
            Initialise = 0xA5,
            Randomise = 0xA7,
            Compare = 0xA9,
            Withdraw = 0xAB,
            Ping = 0xAD,
            SearchAddressH = 0xB1,
            SearchAddressM = 0xB3,
            SearchAddressL = 0xB5,
            /// <summary>
            /// The name is spelled this way here and differs from the OSM enum's
            /// ProgramShortAddress. Code that matches on names must use this spelling.
            /// </summary>
            ProgrammShortAddress = 0xB7,
            VerifyShortAddress = 0xB9,
            QueryShortAddress = 0xBB,
            EnableDeviceType = 0xC1,
            Dtr1 = 0xC3,
            Dtr2 = 0xC5,
            WriteMemoryLocation = 0xC7,
            WriteMemoryLocationNoReply = 0xC9

        }

        /// <summary>
        /// Enum for DaliStdGenericCommandType
        /// </summary>
        internal enum DaliStdGenericCommandType : byte
        {
            Off = 0x00,
            Up = 0x01,
            Down = 0x02,
            StepUp = 0x03,
            StepDown = 0x04,
            RecallMaxLevel = 0x05,
            RecallMinLevel = 0x06,
            StepDownAndOff = 0x07,
            OnAndStepUp = 0x08,
            EnableDapcSequence = 0x09,
            GoToLastActiveLevel = 0x0A,
            GoToScene0 = 0x10,
            GoToScene1 = 0x11,
            GoToScene2 = 0x12,
            GoToScene3 = 0x13,
            GoToScene4 = 0x14,
            GoToScene5 = 0x15,
            GoToScene6 = 0x16,
            GoToScene7 = 0x17,
            GoToScene8 = 0x18,
            GoToScene9 = 0x19,
            GoToScene10 = 0x1A,
            GoToScene11 = 0x1B,
            GoToScene12 = 0x1C,
            GoToScene13 = 0x1D,
            GoToScene14 = 0x1E,
            GoToScene15 = 0x1F,
            Reset = 0x20,
            StoreActualLevelInDtr0 = 0x21,
            SavePersistentVariables = 0x22,
            SetOperatingModeFromDtr0 = 0x23,
            ResetMemoryBankFromDtr0 = 0x24,
            IdentifyDevice = 0x25,
            SetMaxLevelFromDtr0 = 0x2A,
            SetMinLevelFromDtr0 = 0x2B,
            SetSystemFailureLevelFromDtr0 = 0x2C,
            SetPowerOnLevelFromDtr0 = 0x2D,
            SetFadeTimeFromDtr0 = 0x2E,
            SetFadeRateFromDtr0 = 0x2F,
            SetExtendedFadeTimeFromDtr0 = 0x30,
            SetScene0FromDtr0 = 0x40,
            SetScene1FromDtr0 = 0x41,
            SetScene2FromDtr0 = 0x42,
            SetScene3FromDtr0 = 0x43,
            SetScene4FromDtr0 = 0x44,
            SetScene5FromDtr0 = 0x45,
            SetScene6FromDtr0 = 0x46,
            SetScene7FromDtr0 = 0x47,
            SetScene8FromDtr0 = 0x48,
            SetScene9FromDtr0 = 0x49,
            SetScene10FromDtr0 = 0x4A,
            SetScene11FromDtr0 = 0x4B,
            SetScene12FromDtr0 = 0x4C,
            SetScene13FromDtr0 = 0x4D,
            SetScene14FromDtr0 = 0x4E,
            SetScene15FromDtr0 = 0x4F,
            RemoveFromScene0 = 0x50,
            RemoveFromScene1 = 0x51,
            RemoveFromScene2 = 0x52,
            RemoveFromScene3 = 0x53,
            RemoveFromScene4 = 0x54,
            RemoveFromScene5 = 0x55,
            RemoveFromScene6 = 0x56,
            RemoveFromScene7 = 0x57,
            RemoveFromScene8 = 0x58,
            RemoveFromScene9 = 0x59,
            RemoveFromScene10 = 0x5A,
            RemoveFromScene11 = 0x5B,
            RemoveFromScene12 = 0x5C,
            RemoveFromScene13 = 0x5D,
            RemoveFromScene14 = 0x5E,
            RemoveFromScene15 = 0x5F,
            AddToGroup0 = 0x60,
            AddToGroup1 = 0x61,
            AddToGroup2 = 0x62,
            AddToGroup3 = 0x63,
            AddToGroup4 = 0x64,
            AddToGroup5 = 0x65,
            AddToGroup6 = 0x66,
            AddToGroup7 = 0x67,
            AddToGroup8 = 0x68,
            AddToGroup9 = 0x69,
            AddToGroup10 = 0x6A,
            AddToGroup11 = 0x6B,
            AddToGroup12 = 0x6C,
            AddToGroup13 = 0x6D,
            AddToGroup14 = 0x6E,
            AddToGroup15 = 0x6F,
            RemoveFromGroup0 = 0x70,
            RemoveFromGroup1 = 0x71,
            RemoveFromGroup2 = 0x72,
            RemoveFromGroup3 = 0x73,
            RemoveFromGroup4 = 0x74,
            RemoveFromGroup5 = 0x75,
            RemoveFromGroup6 = 0x76,
            RemoveFromGroup7 = 0x77,
            RemoveFromGroup8 = 0x78,
            RemoveFromGroup9 = 0x79,
            RemoveFromGroup10 = 0x7A,
            RemoveFromGroup11 = 0x7B,
            RemoveFromGroup12 = 0x7C,
            RemoveFromGroup13 = 0x7D,
            RemoveFromGroup14 = 0x7E,
            RemoveFromGroup15 = 0x7F,
            SetShortAddressFromDtr0 = 0x80,
            EnableWriteMemory = 0x81,
            QueryStatus = 0x90,
            QueryControlGearPresent = 0x91,
            QueryLampFailure = 0x92,
            QueryLampPowerOn = 0x93,
            QueryLimitError = 0x94,
            QueryResetState = 0x95,
            QueryMissingShortAddress = 0x96,
            QueryVersionNo = 0x97,
            QueryContentDtr0 = 0x98,
            QueryDeviceType = 0x99,
            QueryPhysicalMinimum = 0x9A,
            QueryPowerFailure = 0x9B,
            QueryContentDtr1 = 0x9C,
            QueryContentDtr2 = 0x9D,
            QueryOperatingMode = 0x9E,
            QueryLightSourceType = 0x9F,
            QueryActualLevel = 0xA0,
            QueryMaxLevel = 0xA1,
            QueryMinLevel = 0xA2,
            QueryPowerOnLevel = 0xA3,
            QuerySystemFailureLevel = 0xA4,
            QueryFadeTimeFadeRate = 0xA5,
            QueryManufacturerSpecificMode = 0xA6,
            QueryNextDeviceType = 0xA7,
            QueryExtendedFadeTime = 0xA8,
            QueryControlGearFailure = 0xAA,
            QuerySceneLevel0 = 0xB0,
            QuerySceneLevel1 = 0xB1,
            QuerySceneLevel2 = 0xB2,
            QuerySceneLevel3 = 0xB3,
            QuerySceneLevel4 = 0xB4,
            QuerySceneLevel5 = 0xB5,
            QuerySceneLevel6 = 0xB6,
            QuerySceneLevel7 = 0xB7,
            QuerySceneLevel8 = 0xB8,
            QuerySceneLevel9 = 0xB9,
            QuerySceneLevel10 = 0xBA,
            QuerySceneLevel11 = 0xBB,
            QuerySceneLevel12 = 0xBC,
            QuerySceneLevel13 = 0xBD,
            QuerySceneLevel14 = 0xBE,
            QuerySceneLevel15 = 0xBF,
            QueryGroup0To7 = 0xC0,
            QueryGroup8To15 = 0xC1,
            QueryRandomAddressH = 0xC2,
            QueryRandomAddressM = 0xC3,
            QueryRandomAddressL = 0xC4,
            ReadMemoryLocationFromDtr0Dtr1 = 0xC5,
            ApplicationExtendedCommand0 = 0xE0,
            ApplicationExtendedCommand1 = 0xE1,
            ApplicationExtendedCommand2 = 0xE2,
            ApplicationExtendedCommand3 = 0xE3,
            ApplicationExtendedCommand4 = 0xE4,
            ApplicationExtendedCommand5 = 0xE5,
            ApplicationExtendedCommand6 = 0xE6,
            ApplicationExtendedCommand7 = 0xE7,
            ApplicationExtendedCommand8 = 0xE8,
            ApplicationExtendedCommand9 = 0xE9,
            ApplicationExtendedCommand10 = 0xEA,
            ApplicationExtendedCommand11 = 0xEB,
            ApplicationExtendedCommand12 = 0xEC,
            ApplicationExtendedCommand13 = 0xED,
            ApplicationExtendedCommand14 = 0xEE,
            ApplicationExtendedCommand15 = 0xEF,
            ApplicationExtendedCommand16 = 0xF0,
            ApplicationExtendedCommand17 = 0xF1,
            ApplicationExtendedCommand18 = 0xF2,
            ApplicationExtendedCommand19 = 0xF3,
            ApplicationExtendedCommand20 = 0xF4,
            ApplicationExtendedCommand21 = 0xF5,
            ApplicationExtendedCommand22 = 0xF6,
            ApplicationExtendedCommand23 = 0xF7,
            ApplicationExtendedCommand24 = 0xF8,
            ApplicationExtendedCommand25 = 0xF9,
            ApplicationExtendedCommand26 = 0xFA,
            ApplicationExtendedCommand27 = 0xFB,
            ApplicationExtendedCommand28 = 0xFC,
            ApplicationExtendedCommand29 = 0xFD,
            ApplicationExtendedCommand30 = 0xFE,
            QueryExtendedVersionNo = 0xFF
        }
        #endregion
    }
}
