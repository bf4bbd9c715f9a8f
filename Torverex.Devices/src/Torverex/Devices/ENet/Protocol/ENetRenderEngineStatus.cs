/*
 * ErsOk is 0 and every other value is a distinct single bit, so values can be combined. For
 * example, ErsPaused | ErsHasWarnings = 0x05. There is no [Flags] attribute, so ToString of such a
 * combination prints the number.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ENetRenderEngineStatus : uint
    {
        ErsOk = 0x00000000,
        ErsPaused = 0x00000001,
        ErsHasErrors = 0x00000002,
        ErsHasWarnings = 0x00000004,
        ErsDbConnError = 0x00000010,
        ErsDbNotInSync = 0x00000020,
        ErsFallbackRenderer = 0x00000100,
        ErsNoVideoIo = 0x00000200,
        ErsNoAudio = 0x00000400,
    }
}
