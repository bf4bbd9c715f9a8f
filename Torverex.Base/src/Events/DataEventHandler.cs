/*
 * Handler signature for events carrying a DataEventArgs of type T.
 */
namespace Torverex.Base.Events
{
    public delegate void DataEventHandler<T>(object sender, DataEventArgs<T> args);
}
