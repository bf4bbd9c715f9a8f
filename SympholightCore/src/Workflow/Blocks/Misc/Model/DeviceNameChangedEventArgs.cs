using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents arguments for an event that is raised when a device's name changes.
    /// </summary>
    internal sealed class DeviceNameChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNameChangedEventArgs"/> class.
        /// </summary>
        /// <param name="id">ID of the device that has changed.</param>
        /// <param name="name">The new name.</param>
        public DeviceNameChangedEventArgs(Guid id, string name)
        {
            // Both values are fixed at construction. Id identifies the device, and Name is the new
            // name.
            Id = id;
            // Stored as passed, so null or empty names reach handlers unchanged.
            Name = name;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        #endregion Public Properties
    }
}
