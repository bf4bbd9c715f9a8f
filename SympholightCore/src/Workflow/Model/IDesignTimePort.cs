namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Torverex.Contracts.Internal.EventArgs;
    using log4net;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// <para>
    /// Describes a port of a workflow block. A port can be connected to the inputs/outputs of other ports.
    /// </para>
    /// </summary>
    public interface IDesignTimePort : IInterchangeableInputContent
    {
        /// <summary>
        /// Raised when connections are added or removed, including those made through signal flags.
        /// </summary>
        event EventHandler<ListChangedEventArgs<IDesignTimeConnection>> ConnectionsChanged;
        event NotifyCollectionChangedEventHandler SignalFlagListChanged;
        event EventHandler<AttributeChangedEventArgs> AttributeChanged;

        /// <summary>
        /// <para>
        /// Gets the descriptor that was used to create this port.
        /// </para>
        /// </summary>
        IPortDescriptor PortDescriptor { get; }

        /// <summary>
        /// Gets the direction of this port.
        /// </summary>
        PortDirection Direction { get; }

        /// <summary>
        /// Tells data ports and event ports apart.
        /// </summary>
        PortClass PortClass { get; }

        IReadOnlyCollection<IPortAttribute> Attributes { get; }

        /// <summary>
        /// Attribute ids are integers and are looked up by id, not by name.
        /// </summary>
        bool HasAttribute(int id);
        IPortAttribute GetAttribute(int id);

        /// <summary>
        /// Gets a readonly list of connections which interact with this port. This list is empty if the port is not connected.
        /// </summary>
        ReadOnlyCollection<IDesignTimeConnection> Connections { get; }

        /// <summary>
        /// Gets all Signal Flags of this port
        /// </summary>
        ReadOnlyCollection<Guid> SignalFlags { get; }

        /// <summary>
        /// Returns true if the port has any connections.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// <para>
        /// Requests a connection of this port to the port specified.
        /// </para>
        /// </summary>
        /// <param name="sourcePort">The port to connect with this port.</param>
        Connectable RequestConnect(IDesignTimePort sourcePort);

        /// <summary>
        /// <para>
        /// Connects this port to the port specified.
        /// </para>
        /// </summary>
        /// <param name="targetPort">The port to connect with this port.</param>
        /// <returns>Returns the new connection.</returns>
        IDesignTimeConnection Connect(IDesignTimePort targetPort);

        /// <summary>
        /// <para>
        /// Connects this port to the port specified with the given Signal Flag Id.
        /// </para>
        /// </summary>
        /// <param name="targetPort">The port to connect with this port.</param>
        /// <param name="signalFlagId">The id of the Signal Flag which should be used to connect these ports</param>
        /// <returns>Returns the new connection.</returns>
        IDesignTimeConnection Connect(IDesignTimePort targetPort, Guid signalFlagId);

        /// <summary>
        /// Restores the port from persisted data; problems are written to logTarget when one is
        /// given.
        /// </summary>
        bool LoadPersistentPort(IPersistentWorkflowPort source, ILog logTarget = null);

        /// <summary>
        /// <para>
        /// Disconnects the port from all other ports.
        /// </para>
        /// </summary>
        void Disconnect();

        /// <summary>
        /// <para>
        /// Disconnects the port from the port specified.
        /// </para>
        /// </summary>
        /// <param name="targetPort">The port to disconnect from.</param>
        void Disconnect(IDesignTimePort targetPort);

        /// <summary>
        /// Removes only the given connection and leaves other links to the same port in place.
        /// </summary>
        void Disconnect(IDesignTimeConnection connection);

        /// <summary>
        /// Creates a new flag owned by this port.
        /// </summary>
        ISignalFlag CreateSignalFlag(string name);

        /// <summary>
        /// Links the port to an existing flag by id.
        /// </summary>
        ISignalFlag AddSignalFlag(Guid signalFlagId);

        /// <summary>
        /// Returns false if the port does not use the flag.
        /// </summary>
        bool RemoveSignalFlag(Guid id);

        ISignalFlag GetSignalFlag(Guid id);

        /// <summary>
        /// <para>
        /// Checks if the port can be connected to the port specified.
        /// </para>
        /// </summary>
        /// <param name="targetPort">The port to connect with.</param>
        Connectable CheckConnect(IDesignTimePort targetPort);
    }
}
