/*
 * Names the two kinds of change a DMX channel mapping can undergo.
 */
namespace Torverex.OldRenderEngine.Dmx
{
    public enum DmxMappingEventKind
    {
        Added,
        Removed
    }
}
