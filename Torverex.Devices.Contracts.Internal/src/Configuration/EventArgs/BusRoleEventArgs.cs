using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.EventArgs
{
  /// <summary>
  /// EventArgs for Events that concern bus roles
  /// </summary>
  public sealed class BusRoleEventArgs: System.EventArgs
  {
    /// <summary>
    /// The role and the interface are kept together, so connect and disconnect handlers get both
    /// sides of the link.
    /// </summary>
    private readonly IBusRole m_BusRole;
    private readonly IBusInterface m_BusInterface;
    
    /// <summary>
    /// Constructor for the BusRoleEventArgs class
    /// </summary>
    /// <param name="busRole">The busRole this event is concerned with</param>
    /// <param name="busInterface">The busInterface this event is concerned with</param>
    public BusRoleEventArgs(IBusRole busRole, IBusInterface busInterface)
    {
      m_BusRole = busRole;
      m_BusInterface = busInterface;
    }

    /// <summary>
    /// The bus role this event is concerned.
    /// </summary>
    public IBusRole BusRole
    {
      get { return m_BusRole; }
    }

    /// <summary>
    /// The bus interface this event is concerned.
    /// </summary>
    public IBusInterface BusInterface
    {
      get { return m_BusInterface; }
    }
  }
}
