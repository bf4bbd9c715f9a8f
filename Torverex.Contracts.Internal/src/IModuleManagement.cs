using System;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Lifecycle order is Initialize, then Start and Stop; each returns success. Dispose releases
    /// the module.
    /// </summary>
    public interface IModuleManagement : IDisposable
    {
        /// <summary>
        /// The unique name of the module.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Indicates if this module has been initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Indicates if this module is currently running.
        /// </summary>
        bool Running { get; }

        /// <summary>
        /// Initializes this module by e.g. reading components' initial values from a project file.
        /// </summary>
        /// <remarks>
        /// This method must be called first before the module can be used.
        /// </remarks>
        bool Initialize();

        /// <summary>
        /// Starts the service of this module.
        /// </summary>
        bool Start();

        /// <summary>
        /// Stops the service of this module.
        /// </summary>
        bool Stop();
    }
}
