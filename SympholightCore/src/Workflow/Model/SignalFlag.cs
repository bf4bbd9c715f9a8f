/*
 * A named, colored signal flag that groups ports and connections inside one workflow model. Ports
 * join through AddPort. An Out-direction port becomes the owning port, and every other port in the
 * flag must match its port class and, for data ports, its data type. Each change marks the owner
 * model dirty and, unless the owner is in SilentUpdate, raises a change event with old and new
 * values or added and removed items. Removing the owning port, or calling Delete, disconnects the
 * flag's connections, detaches the flag from every port and clears both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.Workflow.Model
{
  public sealed class SignalFlag : ISignalFlag
  {
    /// <summary>
    /// Connections and flags with this color are saved without a color.
    /// </summary>
    public static readonly ProPhotoColor DefaultColor = new ProPhotoColor(72, 209, 204, 255);

    private readonly List<IDesignTimeConnection> _connections;
    private readonly List<IDesignTimePort> _ports;

    private ProPhotoColor _color;
    private string _name;

    private IDesignTimePort _owningPort;

    internal SignalFlag(IDesignTimeWorkflowModel owner, string name)
      : this(owner, Guid.NewGuid(), name)
    {
    }

    internal SignalFlag(IDesignTimeWorkflowModel owner, Guid id, string name)
      : this(owner, id, name, DefaultColor)
    {
    }

    internal SignalFlag(IDesignTimeWorkflowModel owner, Guid id, string name, ProPhotoColor color)
    {
      // A null owner throws, because every setter and list change writes IsDirty on it.
      Owner = owner ?? throw new ArgumentNullException(nameof(owner));

      Id = id;
      // Assigned through the properties, so building a flag can already mark the owner dirty and
      // raise change events.
      Name = name;
      // A new color object is built from the given components, so the flag does not hold the
      // caller's instance.
      Color = new ProPhotoColor(color.R, color.G, color.B, color.A);

      _connections = new List<IDesignTimeConnection>();
      // The public collections are read-only views over the private lists, so outside code sees
      // changes but cannot add or remove directly.
      Connections = _connections.AsReadOnly();

      _ports = new List<IDesignTimePort>();
      Ports = _ports.AsReadOnly();
    }

    public IDesignTimeWorkflowModel Owner { get; }
    public Guid Id { get; }

    public string Name
    {
      get { return _name; }

      set
      {
        if (value != _name)
        {
          var oldName = _name;
          _name = value;

          Owner.IsDirty = true;

          if (!Owner.SilentUpdate)
            NameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldName, _name));
        }
      }
    }

    public ProPhotoColor Color
    {
      get { return _color; }

      set
      {
        if (value != _color)
        {
          var oldColor = _color;
          _color = value;

          Owner.IsDirty = true;

          if (!Owner.SilentUpdate)
            ColorChanged?.Invoke(this, new ValueChangedEventArgs<ProPhotoColor>(oldColor, _color));
        }
      }
    }

    public event EventHandler<ValueChangedEventArgs<string>> NameChanged;
    public event EventHandler<ValueChangedEventArgs<ProPhotoColor>> ColorChanged;

    public ReadOnlyCollection<IDesignTimeConnection> Connections { get; }

    public event EventHandler<ListChangedEventArgs<IDesignTimeConnection>> ConnectionsChanged;

    public ReadOnlyCollection<IDesignTimePort> Ports { get; }

    public IDesignTimePort OwningPort
    {
      get { return _owningPort; }

      // Before switching, every other registered port is checked against the new owning port; any
      // mismatch throws ArgumentException and leaves the old owning port in place.
      private set
      {
        for (var i = 0; i < _ports.Count; i++)
        {
          var port = _ports[i];

          if (!ReferenceEquals(value, port))
          {
            CheckPortCompatibility(port, value);
          }
        }

        _owningPort = value;
      }
    }

    public event EventHandler<ListChangedEventArgs<IDesignTimePort>> PortsChanged;

    /// <summary>
    /// Connections are detached through their InPort, then ports drop the flag id, and listeners
    /// get Reset events with no item lists.
    /// </summary>
    public void Delete()
    {
      for (var i = 0; i < _connections.Count; i++)
      {
        var connection = _connections[i];
        connection.InPort.Disconnect(connection);
      }
      _connections.Clear();

      // The loop runs over a copy, so the calls to RemoveSignalFlag can change _ports without
      // disturbing it.
      var portArray = new List<IDesignTimePort>(_ports);
      for (var i = 0; i < portArray.Count; i++)
      {
        var port = portArray[i];
        port.RemoveSignalFlag(Id);
      }


      _owningPort = null;
      _ports.Clear();

      if (!Owner.SilentUpdate)
      {
        ConnectionsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimeConnection>(null, null, ListAction.Reset));
        PortsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimePort>(null, null, ListAction.Reset));
      }
    }


    public void AddConnection(IDesignTimeConnection connection)
    {
      if (!_connections.Contains(connection))
      {
        Owner.IsDirty = true;

        _connections.Add(connection);

        if (!Owner.SilentUpdate)
          ConnectionsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimeConnection>(null, new IDesignTimeConnection[] { connection }, ListAction.Add));
      }
    }

    public void RemoveConnection(IDesignTimeConnection connection)
    {
      if (_connections.Remove(connection))
      {
        Owner.IsDirty = true;

        if (!Owner.SilentUpdate)
          ConnectionsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimeConnection>(new IDesignTimeConnection[] { connection }, null, ListAction.Remove));
      }
    }

    public void AddPort(IDesignTimePort port)
    {
      // The check runs before the duplicate test, so even a port already in the list throws when
      // it no longer matches the owning port.
      if (OwningPort != null)
      {
        CheckPortCompatibility(port, OwningPort);
      }

      if (!_ports.Contains(port))
      {
        Owner.IsDirty = true;

        _ports.Add(port);

        // Each Out port added becomes the new owning port, so with several Out ports the last one
        // added wins.
        if (port.Direction == PortDirection.Out)
        {
          OwningPort = port;
        }

        if (!Owner.SilentUpdate)
          PortsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimePort>(null, new IDesignTimePort[] { port }, ListAction.Add));
      }
    }

    public void RemovePort(IDesignTimePort port)
    {
      // Removing the owning port dissolves the whole flag through Delete rather than removing just
      // that port.
      if (ReferenceEquals(port, _owningPort))
      {
        Delete();
      }
      else if (_ports.Remove(port))
      {
        port.RemoveSignalFlag(Id);

        Owner.IsDirty = true;

        if (!Owner.SilentUpdate)
          PortsChanged?.Invoke(this, new ListChangedEventArgs<IDesignTimePort>(new IDesignTimePort[] { port }, null, ListAction.Remove));
      }
    }

    /// <summary>
    /// Throws ArgumentException when the port classes differ, or when the port is a data port whose
    /// data type the reference data port reports as not compatible. The message names the flag id
    /// and name together with both class or type values.
    /// </summary>
    private void CheckPortCompatibility(IDesignTimePort port, IDesignTimePort referencePort)
    {
      if (referencePort.PortClass != port.PortClass)
      {
        throw new ArgumentException($"Signal Flag ('{Id} - {Name}'): The reference port class and the port class are not equal ('{referencePort.PortClass}' != '{port.PortClass}')", nameof(port));
      }

      if (port is IDesignTimeDataPort dataPort)
      {
        var referenceDataPort = (IDesignTimeDataPort)referencePort;

        if (!referenceDataPort.IsDataTypeCompatibleTo(dataPort))
        {
          throw new ArgumentException($"Signal Flag ('{Id} - {Name}'): The reference port data type and the port data type are not equal ('{referenceDataPort.CurrentDataType}' != '{dataPort.CurrentDataType}')", nameof(port));
        }
      }
    }
  }
}
