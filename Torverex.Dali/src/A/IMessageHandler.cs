/*
 * Single-method contract that receives a BX message in Handle.
 */
namespace A
{
    internal interface IMessageHandler
    {
        void Handle(BX message);
    }
}
