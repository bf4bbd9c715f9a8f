namespace SympholightCore.Workflow.Model
{
    using System;
    using Torverex.Contracts.Internal.EventArgs;
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Describes a connection between an inbound port and an outbound port.
    /// </summary>
    public interface IDesignTimeConnection
    {
        /// <summary>
        /// Raised when the connection colour changes.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<ProPhotoColor>> ColorChanged;

        /// <summary>
        /// Gets the id of the signal flag used from this connection
        /// </summary>
        Guid SignalFlagId { get; }

        /// <summary>
        /// Gets the color of this connection.
        /// </summary>
        ProPhotoColor Color { get; set; }

        /// <summary>
        /// Gets the inbound port of this connection.
        /// </summary>
        IDesignTimePort InPort { get; }

        /// <summary>
        /// Gets the outbound port of this connection.
        /// </summary>
        IDesignTimePort OutPort { get; }
    }
}
