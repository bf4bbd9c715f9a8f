using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
  internal interface IENet2ManagedMessage
  {
    IENet2Message ENet2Message { get; }

    /// <summary>
    /// Increases the references by one.
    /// If reference counter > 0, the message is locked and will not be returned to the message pool.
    /// </summary>
    void AddReference();

    /// <summary>
    /// Each AddReference needs a matching call here, or the message never returns to the pool.
    /// </summary>
    void ReleaseReference();
  }
}
