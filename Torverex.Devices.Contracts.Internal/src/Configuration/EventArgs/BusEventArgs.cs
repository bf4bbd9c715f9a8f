using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.EventArgs
{
  /// <summary>
  /// EventArgs for Events that concern busses
  /// </summary>
  public sealed class BusEventArgs : System.EventArgs
  {
    /// <summary>
    /// The same argument type is used for both bus creation and bus deletion.
    /// </summary>
    private readonly IBus m_Bus;
    
    /// <summary>
    /// Constructor for the BusEventArgs class
    /// </summary>
    /// <param name="bus">The bus this event is concerned with</param>
    public BusEventArgs(IBus bus)
    {
      m_Bus = bus;
    }

    /// <summary>
    /// The bus this event is concerned.
    /// </summary>
    public IBus Bus
    {
      get { return m_Bus; }
    }
  }
}
