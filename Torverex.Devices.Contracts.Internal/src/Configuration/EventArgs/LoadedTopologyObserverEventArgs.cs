using System;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;

namespace Torverex.Devices.Contracts.Internal.Configuration.EventArgs
{
  /// <summary>
  /// Event raised when showtopology is loaded
  /// </summary>
  public class LoadedTopologyObserverEventArgs : System.EventArgs
  {
    /// <summary>
    /// Tells handlers which caller started the update that ended with this load.
    /// </summary>
    private readonly UpdateCallerType m_Caller;

    /// <summary>
    /// Constructor
    /// </summary>
    public LoadedTopologyObserverEventArgs(UpdateCallerType callerType) 
    {
      m_Caller = callerType;
    }

    /// <summary>
    /// The caller of the Event.
    /// </summary>
    public UpdateCallerType CallerType
    {
      get { return m_Caller; }
    }
  }
}
