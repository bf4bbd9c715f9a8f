/*
 * Keeps a 64-bit integer property. SetStageValue compares with the staged number, writes a change
 * to the repository accessor immediately and flags it. Commit later copies the staged number into
 * Value. Both start at 0.
 */
using A;
using Torverex.Contracts.Internal.KeyValueStore;
using System;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public class StoredLongProperty : IStageable<long>, IStoredProperty<long>, IStoredProperty, ICommittable
    {
        public static string Type = "Sympholight::Property::Long";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// The default of 0 means that staging 0 first does nothing and sends no write.
        /// </summary>
        private long _stageValue;

        /// <summary>
        /// Lets Commit skip publishing when nothing new was staged.
        /// </summary>
        private bool _valueChanged;

        private readonly string _repositoryIdentifier;

        private readonly string _objectIdentifier;

        private readonly string _namespaceIdentifier;

        private readonly string _propertyIdentifier;

        /// <summary>
        /// Checks run in this order: property identifier, accessor, then the repository, object and
        /// namespace identifiers; the first failure throws.
        /// </summary>
        public StoredLongProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }
            if (storedRepositoryAccessor == null)
            {
                throw new ArgumentNullException("storedPropertyAccessor");
            }
            if (string.IsNullOrEmpty(repositoryIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "repositoryIdentifier");
            }
            if (string.IsNullOrEmpty(objectIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "objectIdentifier");
            }
            if (string.IsNullOrEmpty(namespaceIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "namespaceIdentifier");
            }
            _storedRepositoryAccessor = storedRepositoryAccessor;

            _repositoryIdentifier = repositoryIdentifier;
            _objectIdentifier = objectIdentifier;
            _namespaceIdentifier = namespaceIdentifier;
            _propertyIdentifier = propertyIdentifier;
        }

        /// <summary>
        /// Exact integer comparison: staging 5, 5, 7 returns true, false, true and produces two
        /// repository writes.
        /// </summary>
        bool IStageable<long>.TrySetStageValue(long value)
        {
            if (value.Equals(_stageValue))
            {
                return false;
            }

            _stageValue = value;
            _valueChanged = true;
            return true;
        }

        public string RepositoryIdentifier
        {
            get
            {
                return _repositoryIdentifier;
            }
        }

        public string ObjectIdentifier
        {
            get
            {
                return _objectIdentifier;
            }
        }

        public string NamespaceIdentifier
        {
            get
            {
                return _namespaceIdentifier;
            }
        }

        public string PropertyIdentifier
        {
            get
            {
                return _propertyIdentifier;
            }
        }

        void ICommittable.Commit()
        {
            if (_valueChanged)
            {
                // After this line Value equals the staged number and the flag is reset, so a
                // second Commit in a row changes nothing.
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        /// <summary>
        /// The committed number, changed only by Commit.
        /// </summary>
        public long Value { get; private set; }

        public void SetStageValue(long value)
        {
            // The repository call depends on what TrySetStageValue returns, so staging must come
            // first to decide whether to write.
            if (((IStageable<long>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }
    }
}
