namespace Torverex.OldRenderEngine.Dmx
{
	using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

	/// <summary>
	/// Associates one dmx interface with one output universe.
	/// </summary>
	internal sealed class DispatchableDmxInterface
	{
		private readonly DmxDispatcher _dispatcher;

		/// <summary>
		/// Creates and instance.
		/// </summary>
		/// <param name="dispatcher"></param>
		/// <param name="interface">An interface whose universes should be updated.</param>
		internal DispatchableDmxInterface(DmxDispatcher dispatcher, IDmxInterface @interface)
		{
			_dispatcher = dispatcher;
			Interface = @interface;
			// One slot per interface port; empty slots are null until a universe is mapped.
			this.Universes = new DmxOutputUniverse[Interface.NumPorts];
		}

		/// <summary>
		/// Gets the interface.
		/// </summary>
		/// <value>The interface.</value>
		public IDmxInterface Interface { get; }

		/// <summary>
		/// Gets the universes.
		/// </summary>
		/// <value>The universes.</value>
		internal DmxOutputUniverse[] Universes { get; }

		/// <summary>
		/// Maps a universe to the interface.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="universe">The universe to map.</param>
		public void MapUniverse(int port, DmxOutputUniverse universe)
		{
			// Ports outside the interface are ignored without notice.
			if (port < 0 || port >= Universes.Length)
			{
				return;
			}
			// Goes through the dispatcher, which calls back to the internal map method, so the
			// dispatcher's own mapping stays in step.
			_dispatcher.MapUniverse(this, port, universe);
		}

		/// <summary>
		/// Unmaps a universe from the interface.
		/// </summary>
		/// <param name="port">The port.</param>
		public void UnMapUniverse(int port)
		{
			if (port < 0 || port >= Universes.Length)
			{
				return;
			}
			_dispatcher.UnmapUniverse(this, port);
		}

		/// <summary>
		/// Unmaps all universes from the interface.
		/// </summary>
		public void UnMapAllUniverses()
		{
			// Every port is unmapped, including ports that hold no universe.
			var portCount = Universes.Length;
			for (var i = 0; i < portCount; i++)
			{
				_dispatcher.UnmapUniverse(this, i);
			}
		}

		/// <summary>
		/// Maps a universe.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="universe">The universe.</param>
		internal void InternalMapUniverse(int port, DmxOutputUniverse universe)
		{
			// For dispatcher use only; the port is not checked here, so callers must pass a valid
			// one.
			Universes[port] = universe;
		}

		/// <summary>
		/// Unmaps a universe.
		/// </summary>
		/// <param name="port">The port.</param>
		internal void InternalUnMapUniverse(int port)
		{
			Universes[port] = null;
		}
	}
}
