/*
 * Handler signature for events carrying an AttributeChangedEventArgs of type T.
 */
namespace Torverex.Base.Events
{
    public delegate void AttributeChangedEventHandler<T>(object sender, AttributeChangedEventArgs<T> args);
}
