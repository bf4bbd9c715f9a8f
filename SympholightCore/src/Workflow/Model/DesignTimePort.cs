/*
 * Models one connection point on a design-time workflow block, holding its connections, attributes
 * and signal flag ids. Connect asks both ports whether the link is allowed, builds one connection
 * object and records it on both ports, while Disconnect removes it from both ends again. A
 * connection may carry a signal flag id, which ties the port's signal flag list to the model's
 * signal flags. Most changes mark the model dirty and raise ConnectionsChanged or
 * SignalFlagListChanged, unless the model's SilentUpdate is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using log4net;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
  public abstract class DesignTimePort : InterchangeableInputContent, IDesignTimePort, IInterchangeableInputContent
  {
    /// <summary>
    /// The same connection object sits in this list on both of its ports, so every add or remove
    /// must be done on both ends.
    /// </summary>
    private readonly List<IDesignTimeConnection> _connections;
    /// <summary>
    /// Taken from owner.Owner at construction; the connection helpers use this field, while the
    /// signal flag methods read Owner.Owner each time.
    /// </summary>
    private readonly IDesignTimeWorkflowModel _model;
    protected IPortAttribute[] _attributes;
    /// <summary>
    /// Built on first read of SignalFlags and then reused; it wraps _signalFlags, so later changes
    /// show through it.
    /// </summary>
    private ReadOnlyCollection<Guid> _signalFlagsReadOnly;
    private readonly List<Guid> _signalFlags = new List<Guid>();

    protected DesignTimePort(
      SympholightCore.Workflow.Model.Descriptors.IPortDescriptor portDescriptor,
      IDesignTimeBlock owner)
      : base(owner, portDescriptor.Identifier, portDescriptor.DisplayName)
    {
      this._model = owner.Owner;
      this.PortDescriptor = portDescriptor;
      this._connections = new List<IDesignTimeConnection>();
      this.Connections = this._connections.AsReadOnly();
      // The index into this array is the attribute id; null entries are ids this port does not
      // have.
      this._attributes = portDescriptor.Attributes;
      for (int index = 0; index < this._attributes.Length; ++index)
      {
        // Handlers are hooked only here, so attributes in the array already skip null slots and
        // nothing is unhooked later.
        if (this._attributes[index] != null)
          this._attributes[index].AttributeChanged += new EventHandler<EventArgs>(this.HandleAttributeChanged);
      }
    }

    public SympholightCore.Workflow.Model.Descriptors.IPortDescriptor PortDescriptor { get; }

    public PortDirection Direction => this.PortDescriptor.Direction;

    public PortClass PortClass => this.PortDescriptor.PortClass;

    public IReadOnlyCollection<IPortAttribute> Attributes => _attributes;

    public ReadOnlyCollection<IDesignTimeConnection> Connections { get; }

    public ReadOnlyCollection<Guid> SignalFlags => this._signalFlagsReadOnly ?? (this._signalFlagsReadOnly = this._signalFlags.AsReadOnly());

    public bool IsConnected => this._connections.Count > 0;

    public event EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IDesignTimeConnection>> ConnectionsChanged;

    public event NotifyCollectionChangedEventHandler SignalFlagListChanged;

    public event EventHandler<AttributeChangedEventArgs> AttributeChanged;

    public bool HasAttribute(int id)
    {
      // The id must be a valid index with a non-null entry; for example, -1 or Length gives false.
      return id >= 0 && id < this._attributes.Length && this._attributes[id] != null;
    }

    public IPortAttribute GetAttribute(int id)
    {
      // Out-of-range ids give null rather than an exception, and a null slot also gives null.
      return id >= this._attributes.Length || id < 0 ? null : this._attributes[id];
    }

    public Connectable RequestConnect(IDesignTimePort sourcePort)
    {
      // Called on the other port by Connect so that both sides apply their own CheckConnect rules.
      return this.CheckConnect(sourcePort);
    }

    public IDesignTimeConnection Connect(IDesignTimePort targetPort)
    {
      return this.Connect(targetPort, Guid.Empty);
    }

    public IDesignTimeConnection Connect(IDesignTimePort targetPort, Guid signalFlagId)
    {
      IDesignTimeConnection timeConnection = null;
      Connectable connectable = this.CheckConnect(targetPort);
      // Both checks must not answer No, but only a Yes from this port's own check creates a
      // connection; any other value returns null.
      if (connectable != Connectable.No && targetPort.RequestConnect(this) != Connectable.No)
      {
        if (connectable == Connectable.Yes)
          timeConnection = (this.PortDescriptor.Direction & PortDirection.In) == 0 ? new DesignTimeConnection(targetPort, this, signalFlagId) : new DesignTimeConnection(this, targetPort, signalFlagId);
        if (timeConnection != null)
        {
          // Only this port raises ConnectionsChanged and marks the model dirty; the target records
          // the connection silently. The cast fails if targetPort is not a DesignTimePort.
          this.EstablishConnection(timeConnection);
          ((DesignTimePort) targetPort).EstablishConnection(timeConnection, false);
        }
      }
      return timeConnection;
    }

    public virtual bool LoadPersistentPort(
      IPersistentWorkflowPort source,
      ILog logTarget = null)
    {
      // An empty or null persisted name falls back to the descriptor's display name.
      this.DisplayName = string.IsNullOrEmpty(source.DisplayName) ? this.PortDescriptor.DisplayName : source.DisplayName;
      if (source.Attributes != null)
      {
        for (int index = 0; index < source.Attributes.Count; ++index)
        {
          IPersistentWorkflowModelAttribute attribute1 = source.Attributes[index];
          // Attributes are matched by name through their id; names with no matching slot are
          // ignored.
          IPortAttribute attribute2 = this.GetAttribute(PortAttribute.GetAttributeId(attribute1.Name));
          if (attribute2 != null)
            attribute2.ValueText = attribute1.Value;
        }
      }
      if (source.SignalFlags != null)
      {
        for (int index = 0; index < source.SignalFlags.Count; ++index)
        {
          // Ids already listed are not added twice, but the port is still registered with the
          // model's flag below.
          if (!this._signalFlags.Contains(source.SignalFlags[index]))
          {
            this._signalFlags.Add(source.SignalFlags[index]);
            if (!this.Owner.Owner.SilentUpdate)
            {
              this.Owner.Owner.IsDirty = true;
              NotifyCollectionChangedEventHandler signalFlagListChanged = this.SignalFlagListChanged;
              if (signalFlagListChanged != null)
                signalFlagListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Guid>()
                {
                  source.SignalFlags[index]
                }));
            }
          }
          // Ids the model does not know stay in the list without registration.
          ISignalFlag signalFlag = this.Owner.Owner.GetSignalFlag(source.SignalFlags[index]);
          if (signalFlag != null)
            signalFlag.AddPort(this);
        }
      }
      // Always reports success; no input in this method makes it return false.
      return true;
    }

    public void Disconnect()
    {
      // Walks backwards because each Disconnect removes the entry from _connections.
      for (int index = this._connections.Count - 1; index >= 0; --index)
        this.Disconnect(this._connections[index]);
    }

    public void Disconnect(IDesignTimePort targetPort)
    {
      for (int index = this._connections.Count - 1; index >= 0; --index)
      {
        IDesignTimeConnection connection = this._connections[index];
        // Removes every connection between this port and targetPort, whichever end it is.
        if (connection.InPort == targetPort || connection.OutPort == targetPort)
          this.Disconnect(connection);
      }
    }

    public void Disconnect(IDesignTimeConnection connection)
    {
      // Releases the other end first, then this port; both ends raise their own removal events.
      if (connection.InPort == this)
        ((DesignTimePort) connection.OutPort).ReleaseConnection(connection);
      else
        ((DesignTimePort) connection.InPort).ReleaseConnection(connection);
      this.ReleaseConnection(connection);
    }

    public ISignalFlag CreateSignalFlag(string name)
    {
      ISignalFlag signalFlag = this.Owner.Owner.CreateSignalFlag(name);
      // Adds the new id without a duplicate check, then registers this port on the created flag.
      this._signalFlags.Add(signalFlag.Id);
      if (!this.Owner.Owner.SilentUpdate)
      {
        this.Owner.Owner.IsDirty = true;
        NotifyCollectionChangedEventHandler signalFlagListChanged = this.SignalFlagListChanged;
        if (signalFlagListChanged != null)
          signalFlagListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Guid>()
          {
            signalFlag.Id
          }));
      }
      signalFlag.AddPort(this);
      return signalFlag;
    }

    public ISignalFlag AddSignalFlag(Guid signalFlagId)
    {
      // An id unknown to the model returns null and changes nothing.
      ISignalFlag signalFlag = this.Owner.Owner.GetSignalFlag(signalFlagId);
      if (signalFlag != null)
      {
        if (!this._signalFlags.Contains(signalFlagId))
        {
          this._signalFlags.Add(signalFlagId);
          if (!this.Owner.Owner.SilentUpdate)
          {
            this.Owner.Owner.IsDirty = true;
            NotifyCollectionChangedEventHandler signalFlagListChanged = this.SignalFlagListChanged;
            if (signalFlagListChanged != null)
              signalFlagListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Guid>()
              {
                signalFlagId
              }));
          }
        }
        // The port that owns the flag connects to this one with the flag id, so the connection
        // carries the flag. If CheckConnect refuses, for example because the two are already
        // linked, no connection is made but the id stays listed.
        signalFlag.OwningPort.Connect(this, signalFlagId);
      }
      return signalFlag;
    }

    public bool RemoveSignalFlag(Guid id)
    {
      bool flag = false;
      for (int index = 0; index < this._signalFlags.Count; ++index)
      {
        Guid signalFlag1 = this._signalFlags[index];
        if (signalFlag1 == id)
        {
          // Only the first matching id is removed.
          this._signalFlags.RemoveAt(index);
          flag = true;
          if (!this.Owner.Owner.SilentUpdate)
          {
            this.Owner.Owner.IsDirty = true;
            NotifyCollectionChangedEventHandler signalFlagListChanged = this.SignalFlagListChanged;
            if (signalFlagListChanged != null)
              signalFlagListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new List<Guid>()
              {
                signalFlag1
              }));
          }
          ISignalFlag signalFlag2 = this.Owner.Owner.GetSignalFlag(signalFlag1);
          if (signalFlag2 != null)
          {
            signalFlag2.RemovePort(this);
            // The model deletes the flag only when its owning port gives it up and no ports
            // remain.
            if (signalFlag2.OwningPort == this && signalFlag2.Ports.Count == 0)
              this.Owner.Owner.RemoveSignalFlag(signalFlag2.Id);
          }
          for (int index1 = 0; index1 < this.Connections.Count; ++index1)
          {
            IDesignTimeConnection connection = this.Connections[index1];
            if (connection.SignalFlagId == signalFlag1)
            {
              // Disconnect can call back into RemoveSignalFlag through ReleaseConnection on input
              // ports; the id is already gone, so that call returns false. The break also keeps
              // the loop off the list Disconnect changed.
              this.Disconnect(connection);
              signalFlag2?.RemoveConnection(connection);
              break;
            }
          }
          break;
        }
      }
      return flag;
    }

    public ISignalFlag GetSignalFlag(Guid id)
    {
      // Gives null when the id is not in this port's list, even if the model knows it.
      ISignalFlag signalFlag = null;
      for (int index = 0; index < this._signalFlags.Count; ++index)
      {
        if (this._signalFlags[index] == id)
        {
          signalFlag = this.Owner.Owner.GetSignalFlag(this._signalFlags[index]);
          break;
        }
      }
      return signalFlag;
    }

    public virtual Connectable CheckConnect(IDesignTimePort targetPort)
    {
      Connectable connectable = Connectable.No;
      if (targetPort != null)
      {
        // Rejects a null target, the port itself, a port on the same block, a different PortClass,
        // or the same direction.
        if (targetPort != this && targetPort.Owner != this.Owner && targetPort.PortDescriptor.PortClass == this.PortDescriptor.PortClass && targetPort.PortDescriptor.Direction != this.PortDescriptor.Direction)
          connectable = Connectable.Yes;
        if (connectable == Connectable.Yes)
        {
          // A second link to a target already joined in the same orientation is refused, so
          // duplicate connections are blocked.
          if ((this.PortDescriptor.Direction & PortDirection.In) != 0)
          {
            for (int index = 0; index < this._connections.Count; ++index)
            {
              if (targetPort == this._connections[index].OutPort)
              {
                connectable = Connectable.No;
                break;
              }
            }
          }
          else
          {
            for (int index = 0; index < this._connections.Count; ++index)
            {
              if (targetPort == this._connections[index].InPort)
              {
                connectable = Connectable.No;
                break;
              }
            }
          }
        }
      }
      // The base check only returns Yes or No; overrides may return other values.
      return connectable;
    }

    private void EstablishConnection(IDesignTimeConnection connection, bool fireEvent = true)
    {
      // For a flagged connection, the id is added to the list first, because GetSignalFlag below
      // only finds ids in this port's list.
      if (Guid.Empty != connection.SignalFlagId)
      {
        if (!this._signalFlags.Contains(connection.SignalFlagId))
        {
          this._signalFlags.Add(connection.SignalFlagId);
          if (!this.Owner.Owner.SilentUpdate)
          {
            this.Owner.Owner.IsDirty = true;
            NotifyCollectionChangedEventHandler signalFlagListChanged = this.SignalFlagListChanged;
            if (signalFlagListChanged != null)
              signalFlagListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<Guid>()
              {
                connection.SignalFlagId
              }));
          }
        }
        ISignalFlag signalFlag = this.GetSignalFlag(connection.SignalFlagId);
        // If the model has no flag for the id, this throws after the id was already listed, and
        // the connection is not added.
        if (signalFlag == null)
          throw new InvalidOperationException(string.Format("Failed to create a connection for a signal flag. Signal flag not found. Id: {0}", connection.SignalFlagId));
        signalFlag.AddConnection(connection);
        signalFlag.AddPort(this);
      }
      this._connections.Add(connection);
      // With fireEvent false or SilentUpdate set, neither the event nor the dirty flag is raised.
      if (this._model.SilentUpdate | !fireEvent)
        return;
      this.FireConnectionsChanged(null, new IDesignTimeConnection[1]
      {
        connection
      }, Torverex.Contracts.Internal.EventArgs.ListAction.Add);
      this._model.IsDirty = true;
    }

    private void ReleaseConnection(IDesignTimeConnection connection)
    {
      // The event and the dirty mark only happen when the connection was actually in this port's
      // list.
      if (this._connections.Remove(connection) && !this._model.SilentUpdate)
      {
        this.FireConnectionsChanged(new IDesignTimeConnection[1]
        {
          connection
        }, null, Torverex.Contracts.Internal.EventArgs.ListAction.Remove);
        this._model.IsDirty = true;
      }
      // Flag cleanup runs even if the connection was not listed here.
      if (Guid.Empty != connection.SignalFlagId)
      {
        ISignalFlag signalFlag = this.Owner.Owner.GetSignalFlag(connection.SignalFlagId);
        if (signalFlag != null)
          signalFlag.RemoveConnection(connection);
        // Only a port whose direction equals In exactly drops the flag id when its connection goes
        // away; other ports keep it.
        if (this.Direction == PortDirection.In)
          this.RemoveSignalFlag(connection.SignalFlagId);
      }
    }

    private void FireConnectionsChanged(
      IList<IDesignTimeConnection> oldItems,
      IList<IDesignTimeConnection> newItems,
      Torverex.Contracts.Internal.EventArgs.ListAction action)
    {
      // Copied to a local so a handler removed at the same time cannot leave a null delegate
      // between the check and the call.
      EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IDesignTimeConnection>> connectionsChanged = this.ConnectionsChanged;
      if (connectionsChanged == null)
        return;
      connectionsChanged(this, new Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IDesignTimeConnection>(oldItems, newItems, action));
    }

    private void HandleAttributeChanged(object sender, EventArgs e)
    {
      // Sets the model dirty even when SilentUpdate is set, unlike the connection and signal flag
      // paths.
      this.Owner.Owner.IsDirty = true;
      EventHandler<AttributeChangedEventArgs> attributeChanged = this.AttributeChanged;
      if (attributeChanged == null)
        return;
      attributeChanged(this, new AttributeChangedEventArgs((IPortAttribute) sender));
    }
  }
}
