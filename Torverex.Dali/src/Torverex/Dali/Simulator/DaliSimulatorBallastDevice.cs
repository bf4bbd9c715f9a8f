namespace Torverex.Dali.Simulator
{
    using System;
    using Torverex.Dali.Engine;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// A simulated control gear: it answers like a real ballast, with a memory bank 0 of its own and
    /// the DT6/DT8 properties that the simulator sets.
    /// </summary>
    internal sealed class DaliSimulatorBallastDevice : DaliDevice
    {
        #region Enums

        /// <summary>
        /// DT8 colour types (the colour type bits of IEC 62386-209).
        /// </summary>
        public enum CteColorType : byte
        {
            Xy = 0x10,
            Ct = 0x20,
            PrimaryN = 0x40,
            Rgb = 0x80
        }

        #endregion

        #region Constructors

        public DaliSimulatorBallastDevice(byte shortAddress, uint randomAddress, Guid lineId, DaliDeviceState state, bool isCollisionDetected,
            bool isSimulatorDevice, DaliDeviceType deviceType)
            : base(DaliProtocolType.DaliStandard, shortAddress, randomAddress, lineId, state, isCollisionDetected, isSimulatorDevice, deviceType)
        {
            DimmingCurve = CreateProperty(DaliDevicePropertyIds.PropIdDt6DimmingCurve, (byte)DaliDimmingCurveType.Log);
            SupportColorTemperature = CreateProperty(DaliDevicePropertyIds.PropIdDt8SupportColorTemperature, 0);
            SupportColorRgb = CreateProperty(DaliDevicePropertyIds.PropIdDt8SupportColorRgb, 0);
            ColorTypeFeatures = CreateProperty(DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures, 0);
            InitColorType = CreateProperty(DaliDevicePropertyIds.PropIdDt8InitColorType, 0);

            SetMemoryBank(0, CreateMemoryBank0(RandomAddress));
            SetMemoryBank(1, CreateMemoryBank1());
        }

        #endregion

        #region Properties

        public ByteTypedDaliInstanceProperty DimmingCurve { get; }

        public ByteTypedDaliInstanceProperty SupportColorTemperature { get; }

        public ByteTypedDaliInstanceProperty SupportColorRgb { get; }

        public ByteTypedDaliInstanceProperty ColorTypeFeatures { get; }

        public ByteTypedDaliInstanceProperty InitColorType { get; }

        #endregion

        #region Protected methods

        protected override DaliDimmingCurveType GetDimmingCurve()
        {
            return (DaliDimmingCurveType)DimmingCurve.Value;
        }

        protected override void SetDimmingCurve(DaliDimmingCurveType curveType)
        {
            DimmingCurve.Value = (byte)curveType;
        }

        protected override byte GetColourTypeFeatures()
        {
            return ColorTypeFeatures.Value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Memory bank 0 (IEC 62386-102): last location, reserved, last bank, GTIN (6 bytes),
        /// firmware version (2), identification number (8), hardware version (2), 101/102/103
        /// versions, number of control devices/gears, index.
        /// </summary>
        private static byte[] CreateMemoryBank0(uint randomAddress)
        {
            var bank = new byte[0x1B];
            bank[0x00] = 0x1A;
            bank[0x01] = 0xFF;
            bank[0x02] = 0x01;
            byte[] gtin = { 0x04, 0x01, 0x23, 0x45, 0x67, 0x89 };
            Array.Copy(gtin, 0, bank, 0x03, gtin.Length);
            bank[0x09] = 1;
            bank[0x0A] = 0;
            bank[0x10] = (byte)(randomAddress >> 16);
            bank[0x11] = (byte)(randomAddress >> 8);
            bank[0x12] = (byte)randomAddress;
            bank[0x13] = 1;
            bank[0x14] = 0;
            bank[0x15] = 0x08;
            bank[0x16] = 0xFF;
            bank[0x17] = 0x08;
            bank[0x18] = 0x00;
            bank[0x19] = 0x01;
            bank[0x1A] = 0x00;
            return bank;
        }

        /// <summary>
        /// Memory bank 1 (IEC 62386-102, luminaire manufacturer data): last location, indicator byte,
        /// lock byte, then the data, here erased (0xFF).
        /// </summary>
        private static byte[] CreateMemoryBank1()
        {
            var bank = new byte[0x10];
            for (int i = 0; i < bank.Length; i++) bank[i] = 0xFF;
            bank[0x00] = 0x0F;
            bank[0x01] = 0xFF;
            bank[0x02] = 0x55;
            return bank;
        }

        private ByteTypedDaliInstanceProperty CreateProperty(string id, byte value)
        {
            return new ByteTypedDaliInstanceProperty(Properties, id, DaliInstanceProperty.DaliInstancePropertyValueSource.Default,
                DaliMethodIds.None, DaliMethodIds.None, value, 0, 255,
                DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.OnChange, 0, false);
        }

        #endregion
    }
}
