/*
 * Keeps a byte-array property in two steps. SetStageValue stages a new array and, when its
 * contents differ from the staged one, writes it through the repository accessor immediately.
 * Commit later publishes the staged array as Value. Until a Commit follows a change, Value stays
 * null. Contents, not references, decide whether a write happens.
 */
using System;
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public class StoredBinaryProperty : IStageable<byte[]>, IStoredProperty<byte[]>, IStoredProperty, ICommittable
    {
        public static string Type = "Sympholight::Property::Binary";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Holds the last staged array; the reference the caller passed in is kept, and Commit
        /// hands this same reference to Value.
        /// </summary>
        private byte[] _stageValue;

        /// <summary>
        /// Set on each accepted stage and cleared by Commit, so a second Commit without a new stage
        /// leaves Value alone.
        /// </summary>
        private bool _valueChanged;

        private readonly string _repositoryIdentifier;

        private readonly string _objectIdentifier;

        private readonly string _namespaceIdentifier;

        private readonly string _propertyIdentifier;

        /// <summary>
        /// Throws if the accessor is null or any identifier is null or empty; propertyIdentifier is
        /// checked first.
        /// </summary>
        public StoredBinaryProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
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
        /// Returns false and leaves state alone when the contents match the staged array. Otherwise
        /// it records the new array and marks it for the next Commit.
        /// </summary>
        bool IStageable<byte[]>.TrySetStageValue(byte[] value)
        {
            if (IsCurrentStageValue(value))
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
                // Only here does the published Value catch up with what SetStageValue has already
                // written to the repository.
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        public byte[] Value { get; private set; }

        public void SetStageValue(byte[] value)
        {
            // The write happens only when staging reports a change, so resending identical bytes
            // makes no repository call.
            if (((IStageable<byte[]>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }

        private bool IsCurrentStageValue(byte[] value)
        {
            // Two arrays match only when both are non-null, have equal length and hold equal
            // bytes; {1,2} against {1,3} fails at index 1. A null on either side returns false, so
            // a null array is staged and written every time.
            if (_stageValue != null && value != null && _stageValue.Length == value.Length)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != _stageValue[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
