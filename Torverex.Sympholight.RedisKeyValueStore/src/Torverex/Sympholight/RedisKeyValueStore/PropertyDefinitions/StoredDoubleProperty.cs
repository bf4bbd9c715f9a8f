/*
 * Keeps a double-valued property. SetStageValue compares against the staged number, writes a
 * changed value through the repository accessor at once, and flags it so Commit later copies it
 * into Value. The staged value and Value both start at 0.
 */
using A;
using Torverex.Contracts.Internal.KeyValueStore;
using System;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public class StoredDoubleProperty : IStageable<double>, IStoredProperty<double>, IStoredProperty, ICommittable
    {
        public static string Type = "Sympholight::Property::Double";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Starts at 0.0, so staging 0.0 on a new instance is treated as no change and sends no
        /// write.
        /// </summary>
        private double _stageValue;

        /// <summary>
        /// Set by each accepted stage and cleared by Commit.
        /// </summary>
        private bool _valueChanged;

        private readonly string _repositoryIdentifier;

        private readonly string _objectIdentifier;

        private readonly string _namespaceIdentifier;

        private readonly string _propertyIdentifier;

        /// <summary>
        /// A null accessor or an empty identifier throws before the instance holds any state.
        /// </summary>
        public StoredDoubleProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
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
        /// Uses double.Equals, which treats NaN as equal to NaN and 0.0 as equal to -0.0. So a
        /// repeated NaN is not written again, and -0.0 after 0.0 is skipped.
        /// </summary>
        bool IStageable<double>.TrySetStageValue(double value)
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
                // The new number becomes visible in Value only here; reads before this still see
                // the previous commit.
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        public double Value { get; private set; }

        public void SetStageValue(double value)
        {
            // Writes the exact double passed in. Values that differ only in the last bit, such as
            // 0.1+0.2 against 0.3, still count as a change.
            if (((IStageable<double>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }
    }
}
