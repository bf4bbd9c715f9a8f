/*
 * Keeps a string property with a staged value and a committed Value. SetStageValue writes a
 * changed string to the repository accessor at once and marks it, and Commit later copies it into
 * Value. The staged value and Value start as null. Staging compares against the staged string, not
 * against Value.
 */
using System;
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public sealed class StoredStringProperty : IStageable<string>, IStoredProperty<string>, IStoredProperty, ICommittable
    {
        public static string Type = "Sympholight::Property::String";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Null until the first accepted stage. Staging null on a new instance matches it, so no
        /// write happens; an empty string differs from null and is written.
        /// </summary>
        private string _stageValue;

        /// <summary>
        /// Set on each accepted stage and read by Commit.
        /// </summary>
        private bool _valueChanged;

        private readonly string _repositoryIdentifier;

        private readonly string _objectIdentifier;

        private readonly string _namespaceIdentifier;

        private readonly string _propertyIdentifier;

        /// <summary>
        /// Rejects a null accessor and any null or empty identifier with an exception, before
        /// assigning fields.
        /// </summary>
        public StoredStringProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier,
            string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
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
        /// Uses the static string Equals, an ordinal and case-sensitive comparison, so "Lamp" and
        /// "lamp" are treated as different values.
        /// </summary>
        bool IStageable<string>.TrySetStageValue(string value)
        {
            // Handles null without throwing: two nulls compare equal, and null against any string
            // compares unequal.
            if (string.Equals(value, _stageValue))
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
                // Value takes the staged string, which may be null if null was staged after
                // another value.
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        public string Value { get; private set; }

        public void SetStageValue(string value)
        {
            // A write is sent only when TrySetStageValue reports a change; staging "a", "a", "b"
            // produces two writes.
            if (((IStageable<string>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }
    }
}
