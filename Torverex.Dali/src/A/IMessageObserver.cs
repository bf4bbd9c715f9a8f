/*
 * Same shape as IMessageHandler: one Handle method taking a BX.
 */
namespace A
{
    internal interface IMessageObserver
    {
        void Handle(BX message);
    }
}
