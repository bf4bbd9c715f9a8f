/*
 * Holds a boolean property with a staged value and a committed Value. SetStageValue writes to the
 * repository accessor right away when the value differs from the staged one, and Commit copies it
 * into Value. Both the staged value and Value start as false.
 */
using System;
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public sealed class StoredBoolProperty : IStageable<bool>, IStoredProperty<bool>, IStoredProperty, ICommittable
    {
        public static string Type = "Sympholight::Property::Bool";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Defaults to false, so on a new instance staging false counts as unchanged: nothing is
        /// written and Commit does nothing.
        /// </summary>
        private bool _stageValue;

        /// <summary>
        /// Tells Commit whether a stage has happened since the last publish.
        /// </summary>
        private bool _valueChanged;

        private readonly string _repositoryIdentifier;

        private readonly string _objectIdentifier;

        private readonly string _namespaceIdentifier;

        private readonly string _propertyIdentifier;

        /// <summary>
        /// Validates the accessor and identifiers before storing any of them; a null or empty
        /// identifier throws ArgumentException.
        /// </summary>
        public StoredBoolProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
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
                // Value trails the repository: it changes only here, after SetStageValue has
                // already sent the new value.
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        /// <summary>
        /// Rejects a value equal to the staged one. On a new instance, staging true, true, false
        /// returns true, false, true.
        /// </summary>
        bool IStageable<bool>.TrySetStageValue(bool value)
        {
            if (value.Equals(_stageValue))
            {
                return false;
            }

            _stageValue = value;
            _valueChanged = true;
            return true;
        }

        /// <summary>
        /// The published value callers read; it is set only through Commit.
        /// </summary>
        public bool Value { get; private set; }

        public void SetStageValue(bool value)
        {
            // Repository writes are tied to a real change, so repeated calls with the same flag
            // send only one write.
            if (((IStageable<bool>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }
    }
}
