/*
 * Contiguous codes from 0x0001 to 0x001B, with None at 0. Blank lines group them as challenge and
 * commands, IP capabilities, known instances, license sharing, and Fathom sensor and light-value
 * messages.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer2Sympholight : ushort
    {
        None = 0x0000,
        ChallengeRequest = 0x0001,
        ChallengeResponse = 0x0002,
        CommandResponse = 0x0003,
        RestartCommand = 0x0004,
        TriggerUpdateCommand = 0x0005,
        ResetToDefaultsCommand = 0x0006,
        SetConfiguration = 0x0007,
        SetName = 0x0008,
        SetNetwork = 0x0009,
        DataSynchronization = 0x000a,
        SyncRequest = 0x000b,
        SyncResponse = 0x000c,

        /// <summary>
        /// Here the Response takes the lower code (0x000D) and the Request the next one. A response
        /// code cannot be derived from its request code by adding one.
        /// </summary>
        IpCapabilitiesResponse = 0x000d, 
        IpCapabilitiesRequest = 0x000e,
        
        IpCapabilitiesChanged = 0x000f,
        KnownInstancesRequest = 0x0010,
        /// <summary>
        /// 0X0011 with an uppercase X is the same value as 0x0011.
        /// </summary>
        KnownInstancesResponse = 0X0011,

        /// <summary>
        /// Codes 0x0012 to 0x0016: the request and the refresh each have a response member, but the
        /// release does not.
        /// </summary>
        ShareLicenseRequest = 0x0012,
        ShareLicenseRefresh = 0x0013,
        ShareLicenseRelease = 0x0014,
        ShareLicenseResponse = 0x0015,
        ShareLicenseRefreshResponse = 0x0016,

        FathomSensorUpdateRequest = 0x0017,
        FathomSensorUpdate = 0x0018,
        FathomSetLightValue = 0x0019,
        UnloadShowCommand = 0x001A,

        MuteCommand = 0x001B,
    }
}
