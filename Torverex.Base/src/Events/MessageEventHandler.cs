/*
 * Handler signature for events carrying a MessageEventAgrs argument.
 */
namespace Torverex.Base.Events
{
    public delegate void MessageEventHandler(object sender, MessageEventAgrs args);
}
