namespace Torverex.OldRenderEngine.Dmx
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Manages all that need to support elegant merging between 
	/// different universe rendering.
	/// </summary>
	internal class DmxMergeableUniverses : IDisposable
	{
		/// <summary>
		/// Thread-safe registry of mergeable universes by id.
		/// </summary>
		private readonly Dictionary<Guid, IDmxMergeableUniverse> _universes;
		private readonly object _access = new object();

		/// <summary>
		/// Creates an instance.
		/// </summary>
		public DmxMergeableUniverses()
		{
			_universes = new Dictionary<Guid, IDmxMergeableUniverse>();
		}

		#region IDisposable overrides

		public void Dispose()
		{
		}

		#endregion

		/// <summary>
		/// The count of registered universes.
		/// </summary>
		public int Count
		{
			get
			{
				// The dictionary is assigned once in the constructor, so this check always passes.
				if (_universes != null)
				{
					lock (_access)
					{
						return _universes.Count;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Registers a particular universe as mergeable.
		/// </summary>
		/// <param name="universe">The universe to be registered as mergeable.</param>
		public void SetUniverse(IDmxMergeableUniverse universe)
		{
			if (universe == null)
			{
				return;
			}
			lock (_access)
			{
				// Registering the same id again replaces the earlier universe.
				_universes[universe.UniverseId] = universe;
			}
		}

		/// <summary>
		/// Tries to get access to a particular mergeable universe. This function returns false
		/// if the specified does no more exists which marks the end of opportuneness to use this
		/// unverses in any way.
		/// </summary>
		/// <param name="universeId">Id of the deisred universe.</param>
		/// <param name="universe">Will be set to the desired universe if returned true.</param>
		/// <returns></returns>
		public bool GetUniverse(Guid universeId, out IDmxMergeableUniverse universe)
		{
			lock (_access)
			{
				// False once the universe has been removed; callers should treat that as the end
				// of its use.
				return _universes.TryGetValue(universeId, out universe);
			}
		}

		/// <summary>
		/// Removes a universe from the group of universes.
		/// </summary>
		/// <param name="universeId"></param>
		public void RemoveUniverse(Guid universeId)
		{
			lock (_access)
			{
				_universes.Remove(universeId);
			}
		}
	}
}
