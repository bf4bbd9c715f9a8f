using System;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// This interface describes the behavior of a component that is able to start and stop DB.
    /// </summary>
    public interface IDatabaseManagement
    {
		/// <summary>
		/// Starts the DataHub instance.
		/// </summary>
		/// <returns>
		/// True if the DataHub instance has been started successfully, false otherwise.
		/// </returns>
		bool StartDatabase();

		/// <summary>
		/// Stops the DataHub instance.
		/// </summary>
		/// <returns>
		/// True if the DataHub instance has been stopped successfully, false otherwise.
		/// </returns>
		bool StopDatabase();

		/// <summary>
		/// This event is raised whenever the underlying DataHub service reports a new state.
		/// The EventHandler receives the new state.
		/// </summary>
		event EventHandler<ValueEventArgs<ServiceStatus>> ServiceStatusChanged;
    }
}
