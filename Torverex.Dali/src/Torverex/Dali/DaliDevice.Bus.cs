namespace Torverex.Dali
{
    using System;
    using Torverex.Dali.Engine;

    /// <summary>
    /// The device's side of the bus (IEC 62386-102 control gear): how it reads a forward frame and
    /// what it answers. The line engine uses it in wiring matrix mode, where the device objects stand
    /// for the devices of a simulated line.
    /// </summary>
    internal partial class DaliDevice
    {
        #region Constants

        /// <summary>Backward frame YES.</summary>
        public const byte AnswerYes = 0xFF;

        /// <summary>Value of ENABLE DEVICE TYPE when no device type is enabled.</summary>
        private const byte NoEnabledDeviceType = 0xFF;

        /// <summary>MASK: a DT8 temporary value that was not set, which ACTIVATE leaves alone.</summary>
        private const byte Mask = 0xFF;

        /// <summary>DT8 colour types of the temporary values (colour status bits of IEC 62386-209).</summary>
        private const byte NoColourType = 0x00;
        private const byte ColourTypeTc = 0x20;
        private const byte ColourTypeRgbwaf = 0x80;

        #endregion

        #region Fields

        private static readonly Random Randomizer = new Random();

        private readonly byte[] _sceneLevels = CreateScenes();
        private byte _dtr0;
        private byte _dtr1;
        private byte _dtr2;
        private uint _searchAddress = 0xFFFFFF;
        private bool _isInitialising;
        private bool _isWithdrawn;
        private bool _isWriteMemoryEnabled;
        private bool _isResetState = true;
        private byte _enabledDeviceType = NoEnabledDeviceType;
        private int _nextDeviceTypeIndex = -1;
        private byte _lastActiveLevel = 254;
        private byte _fadeTimeRate = 0x07;

        #endregion

        #region Properties

        /// <summary>
        /// Colour temperature (mirek) after the last ACTIVATE of a DT8 device.
        /// </summary>
        public ushort ColourTemperatureMirek { get; internal set; }

        /// <summary>
        /// Red, green, blue and white levels after the last ACTIVATE of a DT8 device.
        /// </summary>
        public byte[] RgbwLevels { get; } = new byte[4];

        /// <summary>
        /// Coolest and warmest colour temperature (mirek) of a DT8 device.
        /// </summary>
        public ushort ColourTemperatureCoolestMirek { get; private set; } = 153;

        public ushort ColourTemperatureWarmestMirek { get; private set; } = 370;

        /// <summary>
        /// True while the device identifies itself (IDENTIFY DEVICE).
        /// </summary>
        public bool IsIdentifying { get; private set; }

        private ushort _temporaryMirek;
        private readonly byte[] _temporaryRgbw = { Mask, Mask, Mask, Mask };
        private byte _temporaryColourType = NoColourType;

        #endregion

        #region Public methods

        /// <summary>
        /// Reads a forward frame as the device would. Returns true with the backward frame's value in
        /// <paramref name="answer"/> when the device answers.
        /// </summary>
        public virtual bool InterpretForwardFrame(byte[] data, byte bitCount, out byte answer)
        {
            answer = 0;
            if (bitCount != 16 || ProtocolType != DaliProtocolType.DaliStandard) return false;

            byte addressByte = data[1];
            byte opcode = data[0];

            if (addressByte >= 0xA1 && addressByte <= 0xCB && (addressByte & 0x01) == 0x01)
            {
                return InterpretSpecialCommand(addressByte, opcode, out answer);
            }

            if (!IsAddressedBy(addressByte))
            {
                return false;
            }

            byte enabledDeviceType = _enabledDeviceType;
            _enabledDeviceType = NoEnabledDeviceType;

            if ((addressByte & 0x01) == 0)
            {
                // Direct arc power control; MASK (255) stops a fade and leaves the level.
                if (opcode != 0xFF) SetArcLevel(opcode);
                return false;
            }

            if (opcode >= 224)
            {
                return InterpretExtendedCommand(enabledDeviceType, opcode, out answer);
            }

            return InterpretStandardCommand(opcode, out answer);
        }

        #endregion

        #region Private methods

        private static byte[] CreateScenes()
        {
            var scenes = new byte[16];
            for (int i = 0; i < scenes.Length; i++) scenes[i] = 0xFF;
            return scenes;
        }

        private bool IsAddressedBy(byte addressByte)
        {
            if ((addressByte & 0x80) == 0) return HasShortAddress && ((addressByte >> 1) & 0x3F) == _shortAddress;
            if ((addressByte & 0xE0) == 0x80) return (PropObjMemberOfGroups.Value & (1u << ((addressByte >> 1) & 0x0F))) != 0;
            if ((addressByte & 0xFE) == 0xFE) return true;
            if ((addressByte & 0xFE) == 0xFC) return !HasShortAddress;
            return false;
        }

        private void SetArcLevel(byte level)
        {
            if (level == 0)
            {
                ActualLevel.Value = 0;
                return;
            }

            level = Math.Min(Math.Max(level, MinLevel.Value), MaxLevel.Value);
            ActualLevel.Value = level;
            _lastActiveLevel = level;
            _isResetState = false;
        }

        private bool InterpretSpecialCommand(byte command, byte data, out byte answer)
        {
            answer = 0;
            switch (command)
            {
                case 0xA1: // TERMINATE
                    _isInitialising = false;
                    _isWithdrawn = false;
                    IsIdentifying = false;
                    return false;
                case 0xA3: // DTR0
                    _dtr0 = data;
                    return false;
                case 0xA5: // INITIALISE
                    if (data == 0x00 || (data == 0xFF && !HasShortAddress) || (HasShortAddress && data == (byte)((_shortAddress << 1) | 1)))
                    {
                        _isInitialising = true;
                        _isWithdrawn = false;
                    }

                    return false;
                case 0xA7: // RANDOMISE
                    if (_isInitialising) RandomAddress = (uint)Randomizer.Next(0, 0xFFFFFF);
                    return false;
                case 0xA9: // COMPARE
                    if (_isInitialising && !_isWithdrawn && RandomAddress <= _searchAddress)
                    {
                        answer = AnswerYes;
                        return true;
                    }

                    return false;
                case 0xAB: // WITHDRAW
                    if (_isInitialising && RandomAddress == _searchAddress) _isWithdrawn = true;
                    return false;
                case 0xB1: // SEARCHADDRH
                    _searchAddress = (_searchAddress & 0x00FFFF) | ((uint)data << 16);
                    return false;
                case 0xB3: // SEARCHADDRM
                    _searchAddress = (_searchAddress & 0xFF00FF) | ((uint)data << 8);
                    return false;
                case 0xB5: // SEARCHADDRL
                    _searchAddress = (_searchAddress & 0xFFFF00) | data;
                    return false;
                case 0xB7: // PROGRAM SHORT ADDRESS
                    if (_isInitialising && RandomAddress == _searchAddress)
                        ShortAddress = data == 0xFF ? NoShortAddress : (byte)((data >> 1) & 0x3F);
                    return false;
                case 0xB9: // VERIFY SHORT ADDRESS
                    if (_isInitialising && HasShortAddress && data == (byte)((_shortAddress << 1) | 1))
                    {
                        answer = AnswerYes;
                        return true;
                    }

                    return false;
                case 0xBB: // QUERY SHORT ADDRESS
                    if (_isInitialising && RandomAddress == _searchAddress)
                    {
                        answer = HasShortAddress ? (byte)((_shortAddress << 1) | 1) : (byte)0xFF;
                        return true;
                    }

                    return false;
                case 0xC1: // ENABLE DEVICE TYPE
                    _enabledDeviceType = data;
                    return false;
                case 0xC3: // DTR1
                    _dtr1 = data;
                    return false;
                case 0xC5: // DTR2
                    _dtr2 = data;
                    return false;
                case 0xC7: // WRITE MEMORY LOCATION
                case 0xC9: // WRITE MEMORY LOCATION - NO REPLY
                    if (!_isWriteMemoryEnabled || !_memoryBanks.TryGetValue(_dtr1, out var bank) || _dtr0 >= bank.Length) return false;

                    bank[_dtr0] = data;
                    _dtr0++;
                    answer = data;
                    return command == 0xC7;
                default:
                    return false;
            }
        }

        private bool InterpretStandardCommand(byte opcode, out byte answer)
        {
            answer = 0;
            byte level = ActualLevel.Value;
            _isWriteMemoryEnabled &= opcode == 129 || opcode >= 144;

            switch (opcode)
            {
                case 0: // OFF
                    ActualLevel.Value = 0;
                    return false;
                case 1: // UP
                case 3: // STEP UP
                    if (level > 0 && level < MaxLevel.Value) SetArcLevel((byte)(level + 1));
                    return false;
                case 2: // DOWN
                case 4: // STEP DOWN
                    if (level > MinLevel.Value) SetArcLevel((byte)(level - 1));
                    return false;
                case 5: // RECALL MAX LEVEL
                    SetArcLevel(MaxLevel.Value);
                    return false;
                case 6: // RECALL MIN LEVEL
                    SetArcLevel(MinLevel.Value);
                    return false;
                case 7: // STEP DOWN AND OFF
                    if (level <= MinLevel.Value) ActualLevel.Value = 0;
                    else SetArcLevel((byte)(level - 1));
                    return false;
                case 8: // ON AND STEP UP
                    SetArcLevel(level == 0 ? MinLevel.Value : (byte)Math.Min(level + 1, MaxLevel.Value));
                    return false;
                case 10: // GO TO LAST ACTIVE LEVEL
                    SetArcLevel(_lastActiveLevel);
                    return false;
                case 32: // RESET
                    Reset();
                    return false;
                case 33: // STORE ACTUAL LEVEL IN DTR0
                    _dtr0 = level;
                    return false;
                case 37: // IDENTIFY DEVICE
                    IsIdentifying = true;
                    return false;
                case 42: // SET MAX LEVEL (DTR0)
                    MaxLevel.Value = Math.Max(_dtr0, MinLevel.Value);
                    if (level > MaxLevel.Value) ActualLevel.Value = MaxLevel.Value;
                    return false;
                case 43: // SET MIN LEVEL (DTR0)
                    MinLevel.Value = Math.Min(Math.Max(_dtr0, (byte)1), MaxLevel.Value);
                    if (level > 0 && level < MinLevel.Value) ActualLevel.Value = MinLevel.Value;
                    return false;
                case 44: // SET SYSTEM FAILURE LEVEL (DTR0)
                    SystemFailureLevel.Value = _dtr0;
                    return false;
                case 45: // SET POWER ON LEVEL (DTR0)
                    PowerOnLevel.Value = _dtr0;
                    return false;
                case 46: // SET FADE TIME (DTR0)
                    _fadeTimeRate = (byte)((Math.Min(_dtr0, (byte)15) << 4) | (_fadeTimeRate & 0x0F));
                    return false;
                case 47: // SET FADE RATE (DTR0)
                    _fadeTimeRate = (byte)((_fadeTimeRate & 0xF0) | Math.Min(Math.Max(_dtr0, (byte)1), (byte)15));
                    return false;
                case 128: // SET SHORT ADDRESS (DTR0)
                    ShortAddress = _dtr0 == 0xFF ? NoShortAddress : (byte)((_dtr0 >> 1) & 0x3F);
                    return false;
                case 129: // ENABLE WRITE MEMORY
                    _isWriteMemoryEnabled = true;
                    return false;
                case 144: // QUERY STATUS
                    answer = (byte)((level > 0 ? 0x04 : 0) | (_isResetState ? 0x20 : 0) | (HasShortAddress ? 0 : 0x40));
                    return true;
                case 145: // QUERY CONTROL GEAR PRESENT
                    answer = AnswerYes;
                    return true;
                case 147: // QUERY LAMP POWER ON
                    answer = AnswerYes;
                    return level > 0;
                case 149: // QUERY RESET STATE
                    answer = AnswerYes;
                    return _isResetState;
                case 150: // QUERY MISSING SHORT ADDRESS
                    answer = AnswerYes;
                    return !HasShortAddress;
                case 151: // QUERY VERSION NUMBER
                    answer = PropObjVersionNo.Value;
                    return true;
                case 152: // QUERY CONTENT DTR0
                    answer = _dtr0;
                    return true;
                case 153: // QUERY DEVICE TYPE
                    _nextDeviceTypeIndex = -1;
                    if (_deviceTypes.Count == 0)
                    {
                        answer = 0;
                    }
                    else if (_deviceTypes.Count == 1)
                    {
                        answer = (byte)_deviceTypes[0];
                    }
                    else
                    {
                        answer = 0xFF;
                        _nextDeviceTypeIndex = 0;
                    }

                    return true;
                case 154: // QUERY PHYSICAL MINIMUM
                    answer = 1;
                    return true;
                case 156: // QUERY CONTENT DTR1
                    answer = _dtr1;
                    return true;
                case 157: // QUERY CONTENT DTR2
                    answer = _dtr2;
                    return true;
                case 160: // QUERY ACTUAL LEVEL
                    answer = level;
                    return true;
                case 161: // QUERY MAX LEVEL
                    answer = MaxLevel.Value;
                    return true;
                case 162: // QUERY MIN LEVEL
                    answer = MinLevel.Value;
                    return true;
                case 163: // QUERY POWER ON LEVEL
                    answer = PowerOnLevel.Value;
                    return true;
                case 164: // QUERY SYSTEM FAILURE LEVEL
                    answer = SystemFailureLevel.Value;
                    return true;
                case 165: // QUERY FADE TIME/FADE RATE
                    answer = _fadeTimeRate;
                    return true;
                case 167: // QUERY NEXT DEVICE TYPE
                    if (_nextDeviceTypeIndex < 0) return false;

                    if (_nextDeviceTypeIndex < _deviceTypes.Count)
                    {
                        answer = (byte)_deviceTypes[_nextDeviceTypeIndex++];
                    }
                    else
                    {
                        answer = 0xFE;
                        _nextDeviceTypeIndex = -1;
                    }

                    return true;
                case 192: // QUERY GROUPS 0-7
                    answer = (byte)(PropObjMemberOfGroups.Value & 0xFF);
                    return true;
                case 193: // QUERY GROUPS 8-15
                    answer = (byte)((PropObjMemberOfGroups.Value >> 8) & 0xFF);
                    return true;
                case 194: // QUERY RANDOM ADDRESS (H)
                    answer = (byte)((RandomAddress >> 16) & 0xFF);
                    return true;
                case 195: // QUERY RANDOM ADDRESS (M)
                    answer = (byte)((RandomAddress >> 8) & 0xFF);
                    return true;
                case 196: // QUERY RANDOM ADDRESS (L)
                    answer = (byte)(RandomAddress & 0xFF);
                    return true;
                case 197: // READ MEMORY LOCATION (DTR1, DTR0)
                    if (!_memoryBanks.TryGetValue(_dtr1, out var bank) || _dtr0 >= bank.Length) return false;

                    answer = bank[_dtr0];
                    _dtr0++;
                    return true;
            }

            if (opcode >= 16 && opcode <= 31) // GO TO SCENE
            {
                byte sceneLevel = _sceneLevels[opcode - 16];
                if (sceneLevel != 0xFF) SetArcLevel(sceneLevel);
                return false;
            }

            if (opcode >= 64 && opcode <= 79) // SET SCENE (DTR0)
            {
                _sceneLevels[opcode - 64] = _dtr0;
                return false;
            }

            if (opcode >= 80 && opcode <= 95) // REMOVE FROM SCENE
            {
                _sceneLevels[opcode - 80] = 0xFF;
                return false;
            }

            if (opcode >= 96 && opcode <= 111) // ADD TO GROUP
            {
                PropObjMemberOfGroups.Value = PropObjMemberOfGroups.Value | (1u << (opcode - 96));
                return false;
            }

            if (opcode >= 112 && opcode <= 127) // REMOVE FROM GROUP
            {
                PropObjMemberOfGroups.Value = PropObjMemberOfGroups.Value & ~(1u << (opcode - 112));
                return false;
            }

            if (opcode >= 176 && opcode <= 191) // QUERY SCENE LEVEL
            {
                answer = _sceneLevels[opcode - 176];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Application extended commands (224..254) of the device type enabled just before.
        /// </summary>
        private bool InterpretExtendedCommand(byte enabledDeviceType, byte opcode, out byte answer)
        {
            answer = 0;
            if (enabledDeviceType == NoEnabledDeviceType || !_deviceTypes.Contains((DaliRealBallastDeviceType)enabledDeviceType))
                return false;

            if (enabledDeviceType == (byte)DaliRealBallastDeviceType.Dt6LedModules)
            {
                switch (opcode)
                {
                    case 227: // SELECT DIMMING CURVE (DTR0)
                        if (_dtr0 <= 1) SetDimmingCurve((DaliDimmingCurveType)_dtr0);
                        return false;
                    case 238: // QUERY DIMMING CURVE
                        answer = (byte)GetDimmingCurve();
                        return true;
                    case 255: // QUERY EXTENDED VERSION NUMBER
                        answer = 1;
                        return true;
                }

                return false;
            }

            if (enabledDeviceType == (byte)DaliRealBallastDeviceType.Dt8ColorControl)
            {
                switch (opcode)
                {
                    case 226: // ACTIVATE: the colour type set last takes its temporary values; MASK keeps a value
                        if (_temporaryColourType == ColourTypeTc)
                        {
                            ColourTemperatureMirek = _temporaryMirek;
                        }
                        else if (_temporaryColourType == ColourTypeRgbwaf)
                        {
                            for (int i = 0; i < RgbwLevels.Length; i++)
                            {
                                if (_temporaryRgbw[i] != Mask) RgbwLevels[i] = _temporaryRgbw[i];
                            }
                        }

                        // The temporary values are used up.
                        for (int i = 0; i < _temporaryRgbw.Length; i++) _temporaryRgbw[i] = Mask;
                        _temporaryColourType = NoColourType;
                        return false;
                    case 231: // SET TEMPORARY COLOUR TEMPERATURE Tc (DTR1:DTR0)
                        _temporaryMirek = (ushort)Math.Min(Math.Max((_dtr1 << 8) | _dtr0, ColourTemperatureCoolestMirek), ColourTemperatureWarmestMirek);
                        _temporaryColourType = ColourTypeTc;
                        return false;
                    case 235: // SET TEMPORARY RGB DIMLEVEL (DTR0, DTR1, DTR2)
                        if (!SupportsRgb()) return false;

                        _temporaryRgbw[0] = _dtr0;
                        _temporaryRgbw[1] = _dtr1;
                        _temporaryRgbw[2] = _dtr2;
                        _temporaryColourType = ColourTypeRgbwaf;
                        return false;
                    case 236: // SET TEMPORARY WAF DIMLEVEL (DTR0)
                        if (!SupportsRgb()) return false;

                        _temporaryRgbw[3] = _dtr0;
                        _temporaryColourType = ColourTypeRgbwaf;
                        return false;
                    case 242: // STORE COLOUR TEMPERATURE Tc LIMIT (DTR2 selects the limit)
                        ushort mirek = (ushort)((_dtr1 << 8) | _dtr0);
                        if (_dtr2 == 0 || _dtr2 == 2) ColourTemperatureCoolestMirek = mirek;
                        if (_dtr2 == 1 || _dtr2 == 3) ColourTemperatureWarmestMirek = mirek;
                        return false;
                    case 250: // QUERY COLOUR VALUE (DTR0 selects; MSB answered, LSB to DTR0)
                        if (_dtr0 >= 9 && _dtr0 <= 12) // red, green, blue, white dimlevel: 8 bits, answered as they are
                        {
                            answer = SupportsRgb() ? RgbwLevels[_dtr0 - 9] : Mask;
                            return true;
                        }

                        if (_dtr0 != 2) return false;

                        answer = (byte)(ColourTemperatureMirek >> 8);
                        _dtr0 = (byte)ColourTemperatureMirek;
                        return true;
                    case 249: // QUERY COLOUR TYPE FEATURES
                        answer = GetColourTypeFeatures();
                        return true;
                    case 255: // QUERY EXTENDED VERSION NUMBER
                        answer = 2;
                        return true;
                }
            }

            return false;
        }

        private void Reset()
        {
            ActualLevel.Value = 254;
            MaxLevel.Value = 254;
            MinLevel.Value = 1;
            PowerOnLevel.Value = 254;
            SystemFailureLevel.Value = 254;
            PropObjMemberOfGroups.Value = 0;
            _fadeTimeRate = 0x07;
            for (int i = 0; i < _sceneLevels.Length; i++) _sceneLevels[i] = 0xFF;
            RandomAddress = 0xFFFFFF;
            _searchAddress = 0xFFFFFF;
            _isResetState = true;
        }

        /// <summary>
        /// DT6 dimming curve; a device without a stored curve uses the standard (logarithmic) one.
        /// </summary>
        protected virtual DaliDimmingCurveType GetDimmingCurve()
        {
            return DaliDimmingCurveType.Log;
        }

        protected virtual void SetDimmingCurve(DaliDimmingCurveType curveType)
        {
        }

        /// <summary>
        /// DT8 colour type features (bit 0 xy, bit 1 Tc, bits 2-4 primaries, bits 5-7 RGBWAF channels).
        /// </summary>
        protected virtual byte GetColourTypeFeatures()
        {
            return 0x02;
        }

        /// <summary>
        /// True when the DT8 device has RGB(WAF) channels. The engine reads the channel count from
        /// bits 2-4 of the colour type features (as DaliRealBallastExtensionDt8 does), and the line
        /// simulator gives an RGB lamp 0x0C there.
        /// </summary>
        private bool SupportsRgb()
        {
            return ((GetColourTypeFeatures() >> 2) & 0x07) > 0;
        }

        #endregion
    }
}
