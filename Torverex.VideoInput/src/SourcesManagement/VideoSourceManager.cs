/*
 * Keeps the list of currently available video sources as descriptors and exposes it only through a
 * read-only observable view. The engine calls AddSource, RemoveSource and ClearSources as the
 * capture library reports changes; each of these changes the backing collection under a lock on
 * that collection, and sources are matched by identifier.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.SourcesManagement
{
    internal class VideoSourceManager : IVideoSourceManager
	{
		#region Fields                                                                                                  

		private bool _isDisposed;

        private readonly ObservableCollection<IVideoSourceDescriptor> _sources = new ObservableCollection<IVideoSourceDescriptor>();

		#endregion Fields                                                                                               

		#region Constructors                                                                                            

		public VideoSourceManager()
		{
			// The read-only wrapper forwards the backing collection's change notifications, so
			// subscribers to Sources see every add, remove and clear.
			Sources = new ReadOnlyObservableCollection<IVideoSourceDescriptor>(_sources);
		}

		#endregion Constructors                                                                                         

		#region Properties                                                                                              

		public ReadOnlyObservableCollection<IVideoSourceDescriptor> Sources { get; }

		#endregion Properties                                                                                           

		#region Methods                                                                                                 

		public void Dispose()
		{
			// The flag makes the clear happen once; later calls do nothing.
			if (!_isDisposed)
			{
				_isDisposed = true;
                _sources.Clear();
			}
		}

		internal void AddSource(IVideoSource source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			lock (_sources)
			{
				// Identifiers are compared with ordinal, case-sensitive string.Equals, so a second
				// source with the same identifier is ignored and the first descriptor stays.
				if (_sources.Any(item => string.Equals(item.Identifier, source.Identifier)))
				{
					return;
				}

				_sources.Add(new VideoSourceDescriptor(source));
			}
		}

		internal void RemoveSource(IVideoSource source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			lock (_sources)
			{
				// Only the first descriptor with a matching identifier is removed; an unknown
				// source leaves the collection unchanged.
				for (var i = 0; i < _sources.Count; i++)
				{
					if (string.Equals(_sources[i].Identifier, source.Identifier))
					{
						_sources.RemoveAt(i);
						return;
					}
				}
			}
		}

		internal void ClearSources()
		{
			lock (_sources)
			{
				_sources.Clear();
			}
		}

		#endregion Methods                                                                                              
	}
}
