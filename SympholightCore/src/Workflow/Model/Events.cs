/*
 * Event argument types that carry the design-time connection involved when two ports are connected
 * or disconnected; each type stores the connection passed to its constructor as a read-only
 * property.
 */
using Torverex.Scripting.Compatibility;
using System;

namespace SympholightCore.Workflow.Model
{
  public sealed class PortsConnectedEventArgs : EventArgs
  {
    public PortsConnectedEventArgs(IDesignTimeConnection connection)
    {
      Connection = connection;
    }

    public IDesignTimeConnection Connection { get; }
  }

  public sealed class PortsDisconnectedEventArgs : EventArgs
  {
    public PortsDisconnectedEventArgs(IDesignTimeConnection connection)
    {
      Connection = connection;
    }

    public IDesignTimeConnection Connection { get; }
  }
}
