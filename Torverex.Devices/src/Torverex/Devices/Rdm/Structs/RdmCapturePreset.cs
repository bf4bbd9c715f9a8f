using Torverex.Devices.Rdm.Logic;
using System.Runtime.InteropServices;


namespace Torverex.Devices.Rdm.Structs
{
    /// <summary>
    ///     This structure retrieves the capture presets that are stored in the device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RdmCapturePreset
    {
        #region Helper functions

        /// <summary>
        /// The this() call zeroes all fields first; without it the struct constructor could not
        /// call the property setters. All times default to 0.
        /// </summary>
        public RdmCapturePreset(
                ushort sceneNumber,
                ushort fadeUpTime = 0,
                ushort fadeDownTime = 0,
                ushort waitTime = 0)
            : this()
        {
            SceneNumber = sceneNumber;
            FadeUpTime = fadeUpTime;
            FadeDownTime = fadeDownTime;
            WaitTime = waitTime;
        }
        #endregion

        #region Members
        /// <summary>
        /// Declaration order and Pack = 1 fix the layout at four consecutive 2-byte values, 8 bytes
        /// with no padding, so reordering these fields changes the byte image.
        /// </summary>
        ushort _sceneNumber;
        ushort _fadeUpTime;
        ushort _fadeDownTime;
        ushort _waitTime;
        #endregion

        #region Properties
        /// <summary>
        /// Each field holds the value with its bytes swapped when RdmEndian.IsLittleEndian is true,
        /// e.g. scene 1 (0x0001) is held as 0x0100. The getter swaps back, so callers always see
        /// plain values.
        /// </summary>
        public ushort SceneNumber
        {
            get { return RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(_sceneNumber) : _sceneNumber; }
            set { _sceneNumber = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(value) : value; }
        }

        public ushort FadeUpTime
        {
            get { return RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(_fadeUpTime) : _fadeUpTime; }
            set { _fadeUpTime = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(value) : value; }
        }

        public ushort FadeDownTime
        {
            get { return RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(_fadeDownTime) : _fadeDownTime; }
            set { _fadeDownTime = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(value) : value; }
        }

        public ushort WaitTime
        {
            get { return RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(_waitTime) : _waitTime; }
            set { _waitTime = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(value) : value; }
        }
        #endregion
    }
}
