/*
 * Method argument directions In, Out and InOut, fixed at 0, 1 and 2.
 */
namespace Torverex.Content.Model
{
    public enum ContentObjectMethodArgumentDirection
    {
        In = 0,

        Out = 1,

        InOut = 2
    }
}
