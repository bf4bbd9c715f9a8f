/*
 * Keeps a typed set of values in two layers: a pending set that Add, Remove and Clear change, and
 * a committed set that Commit replaces with a copy of the pending one. Each concrete subclass also
 * writes every change straight to the repository accessor as it happens. Readers see only the
 * committed layer through GetActiveSet and Count, while IsInCurrentStageSet looks at the pending
 * layer, and only after something has changed since the last commit. The long, double, bool and
 * string subclasses share one pattern. Add writes only when the value is not already staged,
 * Remove always writes, and Clear removes every value it knows of through ClearFromRepository.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.Contracts;

namespace Torverex.Sympholight.RedisKeyValueStore.StageSetDefinitions
{
    public abstract class StageSet<T> : IStagedSet<T>, IStagedSetInternal<T>, IStageable
    {
        #region Declarations

        /// <summary>
        /// Not readonly because Commit swaps in a new instance; a caller still holding the
        /// enumerable from GetActiveSet keeps the old snapshot after a Commit.
        /// </summary>
        private HashSet<T> _committedSet = new HashSet<T>();
        /// <summary>
        /// Changed in place and never replaced, so it carries over into the next round of staging
        /// after Commit copies it.
        /// </summary>
        private readonly HashSet<T> _pendingSet = new HashSet<T>();

        protected readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Values that the subclass Add wrote to the repository since the last Clear, committed or
        /// not, so that Clear removes the uncommitted ones as well.
        /// </summary>
        protected readonly HashSet<T> _writtenValues = new HashSet<T>();


        /// <summary>
        /// Set by any staging call even when the set's contents did not change, and reset only by
        /// Commit.
        /// </summary>
        private bool _isModified = false;

        private readonly string _repositoryIdentifier;
        private readonly string _objectIdentifier;
        private readonly string _namespaceIdentifier;
        private readonly string _propertyIdentifier;

        #endregion


        #region Constructors

        /// <summary>
        /// The identifiers are checked before the accessor, starting with propertyIdentifier, so
        /// when several arguments are bad the exception names propertyIdentifier; all four
        /// identifiers must be non-empty.
        /// </summary>
        protected StageSet(
            IStoredRepositoryAccessor storedRepositoryAccessor,
            string repositoryIdentifier,
            string objectIdentifier,
            string namespaceIdentifier,
            string propertyIdentifier)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionIdentifierNullOrEmpty,
                    "propertyIdentifier");
            }

            if (storedRepositoryAccessor == null)
            {
                throw new ArgumentNullException("storedRepositoryAccessor");
            }

            if (string.IsNullOrEmpty(repositoryIdentifier))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionIdentifierNullOrEmpty, "repositoryIdentifier");
            }

            if (string.IsNullOrEmpty(objectIdentifier))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionIdentifierNullOrEmpty, "objectIdentifier");
            }

            if (string.IsNullOrEmpty(namespaceIdentifier))
            {
                throw new ArgumentException(Properties.Resources.ArgumentExceptionIdentifierNullOrEmpty, "namespaceIdentifier");
            }
            
            _storedRepositoryAccessor = storedRepositoryAccessor;

            _repositoryIdentifier = repositoryIdentifier;
            _objectIdentifier = objectIdentifier;
            _namespaceIdentifier = namespaceIdentifier;
            _propertyIdentifier = propertyIdentifier;
        }

        #endregion

        #region IStagedSet Implementation
        public abstract void Add(T element);
        public void AddInternal(T element)
        {
            // A duplicate is ignored by the HashSet, but the set is still marked modified.
            _pendingSet.Add(element);
            _isModified = true;
        }


        public abstract void Remove(T element);
        public void RemoveInternal(T element)
        {
            // Removing a value that is not staged is a no-op on the set but still marks it
            // modified.
            _pendingSet.Remove(element);
            _isModified = true;
        }

        public abstract void Clear();
        public void ClearInternal()
        {
            _pendingSet.Clear();
            _isModified = true;
        }

        /// <summary>
        /// Stages an empty set, then hands every committed value and every value written since the
        /// last Clear to removeFromRepository, one at a time.
        /// </summary>
        protected void ClearFromRepository(Action<T> removeFromRepository)
        {
            // The pending set is emptied first; the committed set itself stays untouched until the
            // next Commit, so GetActiveSet still returns the old values.
            ClearInternal();
            // Example: 1 and 2 were added and committed and 3 was added without a commit, so
            // _writtenValues becomes {1, 2, 3} and each value is removed once.
            _writtenValues.UnionWith(GetActiveSet());
            foreach (var x in _writtenValues)
            {
                removeFromRepository(x);
            }
            // Emptied so that the next Clear only covers values written after this one.
            _writtenValues.Clear();
        }

        /// <summary>
        /// Commits the staged values.
        /// </summary>
        public void Commit()
        {
            if (_isModified == false)
            {
                return;
            }

            // A copy, so that later staging does not change what GetActiveSet returns until the
            // next Commit.
            _committedSet = new HashSet<T>(_pendingSet);
            _isModified = false;
        }

        /// <summary>
        /// Checks to see if the specified element is part of the current stage set.
        /// </summary>
        /// <param name="element">The element.</param>
        public bool IsInCurrentStageSet(T element)
        {
            // When nothing has changed since the last commit this answers false even if the
            // pending set holds the element. Example: after Add(5) and Commit, a second Add(5)
            // passes the subclass check and writes 5 again.
            if (!_isModified)
            {
                return false;
            }

            return _pendingSet.Contains(element);
        }

        /// <summary>
        /// Gets the active set.
        /// </summary>
        public IEnumerable<T> GetActiveSet()
        {
            // Returns the committed instance itself, not a copy.
            return _committedSet;
        }


        public string RepositoryIdentifier => _repositoryIdentifier;

        public string ObjectIdentifier => _objectIdentifier;

        public string NamespaceIdentifier => _namespaceIdentifier;

        public string PropertySetIdentifier => _propertyIdentifier;

        public int Count()
        {
            // Counts committed values only; staged changes do not show until Commit.
            return _committedSet.Count;
        }

        #endregion
    }


    public sealed class LongStageSet : StageSet<long>
    {
        /// <summary>
        /// A static field, not a constant, holding the full type name.
        /// </summary>
        public static string Type = typeof(LongStageSet).FullName;

        public LongStageSet(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier) : base(storedRepositoryAccessor, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier)
        {
        }

        /// <summary>
        /// Adding stages the value, writes it to the repository, and records it for Clear, in that
        /// order. If the repository call throws, the value stays staged but is not recorded in
        /// _writtenValues.
        /// </summary>
        public override void Add(long element)
        {
            if (!IsInCurrentStageSet(element))
            {
                AddInternal(element);
                _storedRepositoryAccessor.AddValueToPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
                _writtenValues.Add(element);
            }
        }

        public override void Remove(long element)
        {
            // The repository write happens whether or not the value was staged, and the value
            // stays in _writtenValues, so a later Clear sends a remove for it again.
            RemoveInternal(element);
            _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
        }

        /// <summary>
        /// Stages an empty set, then removes every committed value from the repository one at a
        /// time. Values added but not yet committed are removed as well.
        /// </summary>
        public override void Clear()
        {
            // Every removal uses this set's four identifiers, so only this property set is
            // cleared.
            ClearFromRepository(x => _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, x));
        }
    }

    public sealed class DoubleStageSet : StageSet<double>
    {
        public static string Type = typeof(DoubleStageSet).FullName;


        public DoubleStageSet(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier) : base(storedRepositoryAccessor, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier)
        {
        }
        /// <summary>
        /// Values are compared with the default double equality, under which NaN equals NaN, so a
        /// second NaN is treated as already staged.
        /// </summary>
        public override void Add(double element)
        {
            if (!IsInCurrentStageSet(element))
            {
                AddInternal(element);
                _storedRepositoryAccessor.AddValueToPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
                _writtenValues.Add(element);
            }
        }

        public override void Remove(double element)
        {
            RemoveInternal(element);
            _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
        }

        public override void Clear()
        {
            ClearFromRepository(x => _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, x));
        }
    }

    public sealed class BoolStageSet : StageSet<bool>
    {
        public static string Type = typeof(BoolStageSet).FullName;

        public BoolStageSet(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier) : base(storedRepositoryAccessor, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier)
        {
        }
        /// <summary>
        /// At most two distinct values can ever be staged, so after the first modification Add
        /// writes each of true and false at most once until the next Commit.
        /// </summary>
        public override void Add(bool element)
        {
            if (!IsInCurrentStageSet(element))
            {
                AddInternal(element);
                _storedRepositoryAccessor.AddValueToPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
                _writtenValues.Add(element);
            }
        }

        public override void Remove(bool element)
        {
            RemoveInternal(element);
            _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
        }

        public override void Clear()
        {
            ClearFromRepository(x => _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, x));
        }
    }

    public sealed class StringStageSet : StageSet<string>
    {
        public static string Type = typeof(StringStageSet).FullName;

        public StringStageSet(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier) : base(storedRepositoryAccessor, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier)
        {
        }

        /// <summary>
        /// The default string comparer is ordinal and case-sensitive, so "Hello" and "hello" are
        /// staged and written as two values.
        /// </summary>
        public override void Add(string element)
        {
            if (!IsInCurrentStageSet(element))
            {
                AddInternal(element);
                _storedRepositoryAccessor.AddValueToPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
                _writtenValues.Add(element);
            }
        }

        public override void Remove(string element)
        {
            // Like the other subclasses, the remove is sent to the repository even for a value
            // that was never added.
            RemoveInternal(element);
            _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
        }

        public override void Clear()
        {
            ClearFromRepository(x => _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, x));
        }
    }
}
