/*
 * Represents a named, colored signal flag owned by a workflow model and identified by a Guid. It
 * tracks the connections and ports that use it. Both lists change only through explicit add and
 * remove methods, and each raises its own change event. Besides the ports list, the flag records
 * the one port that owns it.
 */
namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.ObjectModel;
    using Torverex.Contracts.Internal.EventArgs;
    using Torverex.Scripting.Compatibility;

    public interface ISignalFlag
    {
        event EventHandler<ValueChangedEventArgs<string>> NameChanged;
        event EventHandler<ValueChangedEventArgs<ProPhotoColor>> ColorChanged;

        event EventHandler<ListChangedEventArgs<IDesignTimeConnection>> ConnectionsChanged;
        event EventHandler<ListChangedEventArgs<IDesignTimePort>> PortsChanged;

        IDesignTimeWorkflowModel Owner { get; }

        Guid Id { get; }

        string Name { get; set; }

        ProPhotoColor Color { get; set; }

        void Delete();

        ReadOnlyCollection<IDesignTimeConnection> Connections { get; }
        void AddConnection(IDesignTimeConnection connection);
        void RemoveConnection(IDesignTimeConnection connection);

        ReadOnlyCollection<IDesignTimePort> Ports { get; }

        /// <summary>
        /// Gets the port that owns the flag.
        /// </summary>
        IDesignTimePort OwningPort { get; }

        void AddPort(IDesignTimePort port);
        void RemovePort(IDesignTimePort port);
    }
}
