/*
 * Cue modes Continue, Wait and Repeat, valued 0 to 2 by order.
 */
namespace Torverex.Content.Model
{
    public enum CueMode
    {
        Continue,
        Wait,
        Repeat,
    }
}
