using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.DistributedData
{
    /// <summary>
    /// An object giving access to a list of objects associated and synchronized
    /// via some other repository based on their numerical IDs or names.
    /// 
    /// This collection will update its contents whenever the local collection
    /// containing the referring IDs or the target repository are synchronized
    /// with the server.
    /// </summary>
    /// <typeparam name="TObjectType">The expected <see cref="DistributedObject" />-derived object type.</typeparam>
    public sealed class DistributedObjectListReference<TObjectType>
        where TObjectType : DistributedObject
    {
        private readonly IDistributedObjectListProperty<string> _referringProperty;
        /// <summary>
        /// -1 marks the cache as not yet built against any repository index.
        /// </summary>
        private long _referenceUpdateIndex = -1;
        private List<WeakReference<TObjectType>> _valueReferences = new List<WeakReference<TObjectType>>();

        /// <summary>
        /// Constructs an instance of the type <see cref="DistributedObjectListReference{TObjectType}" />.
        /// </summary>
        /// <param name="repository">The repository from which the objects are to be obtained given their ID.</param>
        /// <param name="objectIdentifiers">Enumerable collection of object identifiers.</param>
        public DistributedObjectListReference(DistributedRepository<TObjectType> repository, IEnumerable<string> objectIdentifiers)
        {
            TargetRepository = repository ?? throw new ArgumentNullException(nameof(repository));
            // Identifiers kept this way stay local and are never distributed.
            _referringProperty = new SimpleStandaloneStringListProperty(objectIdentifiers);
        }

        /// <summary>
        /// Constructs an instance of the type <see cref="DistributedObjectListReference{TObjectType}" />.
        /// </summary>
        /// <param name="repository">The repository from which the objects are to be obtained given their ID.</param>
        /// <param name="referringProperty">The distributed property in the same repository that contains the list of identifiers referencing this list.</param>
        public DistributedObjectListReference(DistributedRepository<TObjectType> repository, IDistributedObjectListProperty<string> referringProperty)
        {
            TargetRepository = repository ?? throw new ArgumentNullException(nameof(repository));
            _referringProperty = referringProperty ?? throw new ArgumentNullException(nameof(referringProperty));
        }

        public DistributedRepository<TObjectType> TargetRepository { get; }

        public IEnumerable<TObjectType> Values
        {
            get
            {
                // Only the target repository's index is compared. A change that arrives only in
                // the referring property does not rebuild the cache until the repository's index
                // moves or a setter runs.
                var currentUpdateIndex = TargetRepository.UpdateIndex;
                if (currentUpdateIndex != _referenceUpdateIndex)
                {
                    var references = new List<WeakReference<TObjectType>>();
                    foreach (var identifier in _referringProperty.Value)
                    {
                        // Weak references do not keep the targets alive, so objects collected
                        // later yield null.
                        references.Add(new WeakReference<TObjectType>(TargetRepository[identifier]));
                    }
                    _valueReferences = references;
                    _referenceUpdateIndex = currentUpdateIndex;
                }
                // The selection is lazy: each enumeration reads the weak targets again and may
                // return null entries.
                return _valueReferences.Select(item => item.TryGetTarget(out var reference) ? reference : null);
            }

            set
            {
                if (value != null)
                {
                    _referringProperty.UpdateValue(value.Select(item => item.Identifier));
                    // Decrementing makes the stored index differ from the repository's. For
                    // example, a cache built at 7 becomes 6, and the next read rebuilds it.
                    _referenceUpdateIndex--;
                }
            }
        }

        public IReadOnlyCollection<string> References
        {
            get
            {
                return _referringProperty.Value;
            }
            set
            {
                // With a distributed property the new identifiers stay pending until the owner
                // commits, and Value keeps returning the committed list. A null value is passed
                // through unchanged.
                _referringProperty.UpdateValue(value);
                _referenceUpdateIndex--;
            }
        }

        private sealed class SimpleStandaloneStringListProperty : IDistributedObjectListProperty<string>
        {
            private readonly List<string> _values;

            public SimpleStandaloneStringListProperty(IEnumerable<string> objectIdentifiers)
            {
                // Null identifiers give an empty list.
                _values = objectIdentifiers != null ? new List<string>(objectIdentifiers) : new List<string>();
                Value = _values.AsReadOnly();
            }

            /// <summary>
            /// Not attached to any object, so there is no name and no owner.
            /// </summary>
            public string Name => string.Empty;

            public DistributedObject Owner => null;

            public IReadOnlyCollection<string> Value { get; }

            public void UpdateValue(IEnumerable<string> newList)
            {
                if (newList != null)
                {
                    // Updates in place, so Value shows the new identifiers at once, with no commit
                    // step.
                    _values.Clear();
                    _values.AddRange(newList);
                }
            }
        }
    }
}
