/*
 * Lists the playback commands a sequence action can issue, with None as the default value.
 */
namespace Torverex.Model.Automation.Actions
{
    public enum SequenceActionType
    {
        None,
        Play,
        Pause,
        Stop,
        Finish,
        Resume
    }
}
