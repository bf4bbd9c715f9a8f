/*
 * Protocol field lengths and limits held as static ints, for example 6 for Mac and 4 for Ip4.
 * Because they are not const, they are read at run time.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public static class Defines
    {
        public static int EngineInstanceName = 20;
        public static int EngineDatabaseHost = 14;
        public static int EngineInstanceId = 4;
        public static int Mac = 6;
        public static int Ip4 = 4;
        public static int DName = 8;
        public static int CName = 8;
        public static int Passw = 8;
        public static int Dmx512 = 512;
        public static int Enet2MaxEpixDataSize = 1024;
        /// <summary>
        /// Static initializers run in textual order. This field therefore takes
        /// Enet2MaxEpixDataSize's value of 1024 at class initialization and does not follow later
        /// changes to it.
        /// </summary>
        public static int Enet2MaxDmxSendSize = Enet2MaxEpixDataSize;
        public static int Username = 8;
        public static int Language = 4;
        public static int Frame = 40;

        public static int ECubeFileTimeout = 10000; 
        public static int ECubeFileMaxPath = 128;

        public static int TerminalCount = 4;
    }

}
