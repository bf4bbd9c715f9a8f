namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// One-byte codes for the data type of a parameter description.
    /// </summary>
    public enum RdmDataType : byte
    {
        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        NotDefined = 0x00,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        BitField = 0x01,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        Ascii = 0x02,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        UnsignedByte = 0x03,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        SignedByte = 0x04,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        UnsignedWord = 0x05,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        SignedWord = 0x06,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        UnsignedDword = 0x07,

        /// <summary>
        /// E1.20 Table A-4
        /// </summary>
        SignedDword = 0x08
    }
}
