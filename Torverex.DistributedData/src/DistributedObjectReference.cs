using System;

using Torverex.DistributedData.Properties;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Allows a comfortable handling of references to distributed objects
    /// </summary>
    /// <typeparam name="TObjectType">The type of the referenced object</typeparam>
    public sealed class DistributedObjectReference<TObjectType> where TObjectType : DistributedObject
    {
        #region Private class SimpleStandaloneStringProperty
        /// <summary>
        /// Holds the identifier for references that are not backed by a distributed property. It
        /// has no name and no owning object.
        /// </summary>
        private sealed class SimpleStandaloneStringProperty : IDistributedObjectProperty<string>
        {
            public SimpleStandaloneStringProperty(string initialValue)
            {
                Value = initialValue;
            }

            public string Name => string.Empty;

            public DistributedObject Owner => null;

            public string Value { get; set; }
        }
        #endregion

        #region Fields
        private readonly IDistributedObjectProperty<string> _referringProperty;
        /// <summary>
        /// Weak, so the reference does not keep its target alive. If the target is collected, Value
        /// returns null until the repository's update index changes.
        /// </summary>
        private readonly WeakReference<TObjectType> _valueReference = new WeakReference<TObjectType>(default, false);

        /// <summary>
        /// Starts at -1 while the repository's index starts at 0 and only increases, so the first
        /// read always performs a lookup.
        /// </summary>
        private long _referenceUpdateIndex = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new object reference instance.
        /// </summary>
        /// <param name="repository">The repository the object of the referenced type is registered in.</param>
        /// <param name="objectIdentifier">The identifier of the object in the given repository.</param>
        /// <remarks>
        /// This constructor creates a private temporary property to store the reference internally. This is useful if the reference in parameter <paramref name="objectIdentifier"/> is not
        /// yet available but will be set in the future.
        /// </remarks>
        /// <seealso cref="Reference"/>
        public DistributedObjectReference(DistributedRepository repository, string objectIdentifier)
        {
            TargetRepository = repository ?? throw new ArgumentNullException(nameof(repository));
            _referringProperty = new SimpleStandaloneStringProperty(objectIdentifier);
        }

        /// <summary>
        /// Creates a new object reference instance.
        /// </summary>
        /// <param name="repository">The repository the object of the referenced type is registered in.</param>
        /// <param name="referringProperty">The distributed property containing the object's identifier the reference should point to.</param>
        public DistributedObjectReference(DistributedRepository repository, IDistributedObjectProperty<string> referringProperty)
        {
            TargetRepository = repository ?? throw new ArgumentNullException(nameof(repository));
            _referringProperty = referringProperty ?? throw new ArgumentNullException(nameof(referringProperty));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the repository the targeted item belongs to.
        /// </summary>
        public DistributedRepository TargetRepository { get; }

        /// <summary>
        /// Gets the object the reference is referring to. Updates to the reference are only picked up when the repository is updated, otherwise it is gathered from a look-up table.
        /// The actual look-up only takes place when the repository has been modified since the last retrieval of the reference value.
        /// </summary>
        public TObjectType Value
        {
            get
            {
                var currentUpdateIndex = TargetRepository.UpdateIndex;
                if (currentUpdateIndex != _referenceUpdateIndex)
                {
                    // A missing object, or one of another type, resolves to null.
                    _valueReference.SetTarget(TargetRepository[_referringProperty.Value] as TObjectType);
                    _referenceUpdateIndex = currentUpdateIndex;
                }

                return _valueReference.TryGetTarget(out var value) ? value : default;
            }

            set
            {
                if (value != null)
                {
                    if (value.Owner != TargetRepository)
                    {
                        throw new ArgumentException(Resources.ObjectReferenceRepositoryMismatch);
                    }

                    // Setting Reference below decrements this again, so the next read still looks
                    // the object up by its identifier.
                    _referenceUpdateIndex = TargetRepository.UpdateIndex;
                    Reference = value.Identifier;
                    _valueReference.SetTarget(value);
                }
                else
                {
                    Reference = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference to the object .
        /// </summary>
        public string Reference
        {
            get => _referringProperty.Value;
            set
            {
                _referringProperty.Value = value;
                // Moves the cached index off the repository's current one, so the next read of
                // Value resolves the new identifier. For example, 5 becomes 4 while the repository
                // stays at 5.
                --_referenceUpdateIndex;
            }
        }
        #endregion
    }
}
