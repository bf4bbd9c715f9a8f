/*
 * Generic base for properties kept in one form and exposed in another. Subclasses supply the two
 * conversions, the equality test and the SetStageValue overloads, while this class holds the
 * staged value, the change flag and the committed Value. Neither staging path here writes to a
 * repository; the subclass does that when they return true.
 */
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public abstract class StoredExtendedProperty<TInternal, TExternal> : IStageable<TInternal>, IStoredProperty<TInternal>, IStoredProperty, ICommittable
    {
        private bool _valueChanged;

        /// <summary>
        /// Protected so subclasses can compare against it inside IsCurrentStageValue.
        /// </summary>
        protected TInternal _stageValue;

        private string _repositoryIdentifier;

        private string _objectIdentifier;

        private string _namespaceIdentifier;

        private string _propertyIdentifier;

        public string RepositoryIdentifier
        {
            get { return _repositoryIdentifier; }
            // The setters are protected so a subclass constructor can assign the identifiers after
            // validating them.
            protected set { _repositoryIdentifier = value; }
        }

        public string ObjectIdentifier
        {
            get { return _objectIdentifier; }
            protected set { _objectIdentifier = value; }
        }

        public string NamespaceIdentifier
        {
            get { return _namespaceIdentifier; }
            protected set { _namespaceIdentifier = value; }
        }

        public string PropertyIdentifier
        {
            get { return _propertyIdentifier; }
            protected set { _propertyIdentifier = value; }
        }

        public TInternal Value { get; private set; }

        public TExternal ValueExternal
        {
            get
            {
                // Converts on every read rather than caching. Before the first Commit, Value is
                // default(TInternal), and that is what gets converted.
                return ConvertToExternal(Value);
            }
        }

        void ICommittable.Commit()
        {
            if (_valueChanged)
            {
                Value = _stageValue;
                _valueChanged = false;
            }
        }

        protected abstract TInternal ConvertToInternal(TExternal externalValue);

        protected abstract TExternal ConvertToExternal(TInternal internalValue);

        public abstract void SetStageValue(TInternal value);

        public abstract void SetStageValue(TExternal value);

        protected bool SetStageValueInternal(TExternal value)
        {
            // Conversion happens before the equality test, so two external values with the same
            // internal form count as unchanged.
            TInternal internalValue = ConvertToInternal(value);

            if (!IsCurrentStageValue(internalValue))
            {
                _stageValue = internalValue;
                _valueChanged = true;
                return true;
            }

            return false;
        }

        protected abstract bool IsCurrentStageValue(TInternal value);

        bool IStageable<TInternal>.TrySetStageValue(TInternal value)
        {
            if (!IsCurrentStageValue(value))
            {
                _stageValue = value;
                _valueChanged = true;
                return true;
            }

            return false;
        }
    }
}
