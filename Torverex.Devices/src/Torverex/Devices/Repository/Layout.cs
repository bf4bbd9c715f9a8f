using System;
using A;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Sympholight.RedisKeyValueStore;
using System.Collections.ObjectModel;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     Class that represents a layout stored in the key value database
    /// </summary>
    public abstract class Layout : StoredObject, IEquatable<Layout>
    {
        #region Constants
        /// <summary>
        ///     Namespace containing the configurable properties 
        /// </summary>
        public static string DefaultNamespace = "Settings";

        /// <summary>
        ///     Property that stores the overall layout dimensions and the layout item arrangement as blob
        /// </summary>
        public static string ArrangementProperty = "Arrangement";

        /// <summary>
        ///     Property that stores an identifier for the children of this node
        /// </summary>
        public static string ChildrenProperty = "Children";

        /// <summary>
        ///     Property that stores an identifier for the groups of this layout
        /// </summary>
        public static string GroupsProperty = "Groups";

        /// <summary>
        ///     Property that stores the name of this node
        /// </summary>
        public static string NameProperty = "Name";
        #endregion

        /// <summary>
        /// Parsed once from the identifier string in the constructor; equality and hashing use only
        /// this value.
        /// </summary>
        private readonly long _id;

        /// <summary>
        ///     The layout identifier
        /// </summary>
        public long Identifier
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        ///     The configurable properties of the layout.
        /// </summary>
        protected IStoredPropertyNamespace _configNamespace;

        /// <summary>
        ///     Set the layout arrangement, this includes the layout dimensions.
        /// </summary>
        public LayoutItemArrangement Arrangement
        {
            set
            {
                // Stages a new blob on the existing property and creates the property only if it
                // is missing. The value must not be null, because it is serialized right away.
                if (_configNamespace.TryGetProperty(ArrangementProperty, out IStoredProperty<byte[]> property))
                {
                    property.SetStageValue(value.ToByteArray());
                }
                else
                {
                    _configNamespace.CreateProperty<byte[]>(StoredPropertyType.Binary.Identifier, ArrangementProperty, value.ToByteArray());
                }
            }
        }

        /// <summary>
        ///     Get or set the layout name.
        /// </summary>
        public string Name
        {
            get
            {
                // A missing name property reads as an empty string rather than null.
                if (_configNamespace.TryGetProperty(NameProperty, out IStoredProperty<string> property))
                {
                    return property.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                if (_configNamespace.TryGetProperty(NameProperty, out IStoredProperty<string> property))
                {
                    // Stages the value on the existing property, so a second Name property is
                    // never created.
                    property.SetStageValue(value);
                }
                else
                {
                    _configNamespace.CreateProperty<string>(StoredPropertyType.String.Identifier, NameProperty, value);
                }
            }
        }

        /// <summary>
        ///     The identifiers for the groups in this node. Child groups will reference the first group in this collection as parent.
        /// </summary>
        public IReadOnlyCollection<long> Groups
        {
            get
            {
                if (!_configNamespace.TryGetPropertySet(GroupsProperty, out IStagedSet<long> groups))
                {
                    // A missing group set reads as an empty collection, never null.
                    return new ReadOnlyCollection<long>(new List<long>());
                }

                // ToList copies the active set, so later group changes do not show through a
                // collection already returned.
                return new ReadOnlyCollection<long>(groups.GetActiveSet().ToList());
            }
        }

        #region Constructors
        /// <summary>
        /// Throws InvalidOperationException when the settings namespace already exists for this
        /// identifier, then creates the name, arrangement, children and groups entries.
        /// </summary>
        protected Layout(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
            : base(database, propertyFactory, repositoryIdentifier, type, identifier)
        {
            if (!CreateNamespace(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier, DefaultNamespace, out _configNamespace))
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionPropertyNamespaceAlreadyExisting);
            }

            _configNamespace.CreateProperty<string>(StoredPropertyType.String.Identifier, NameProperty, string.Empty);
            _configNamespace.CreateProperty<byte[]>(StoredPropertyType.Binary.Identifier, ArrangementProperty);
            _configNamespace.CreateProperty<string>(StoredPropertyType.String.Identifier, ChildrenProperty);
            _configNamespace.CreatePropertySet<long>("LongStageSet", GroupsProperty);
            // The identifier string must be one that RepositoryIdHelper can turn back into a
            // numeric id.
            _id = RepositoryIdHelper.GetIdFromIdentifierString(identifier);
        }
        #endregion

        #region Public Methods
        /// <inheritdoc/>
        public override void Initialize()
        {
        }

        /// <inheritdoc/>
        public override void OnObjectCommand(string command)
        {
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Returns false only when the group set is missing, and true even if the group was already
        /// present.
        /// </summary>
        internal bool AddGroup(long group)
        {
            if (!_configNamespace.TryGetPropertySet(GroupsProperty, out IStagedSet<long> groupSet))
            {
                return false;
            }

            groupSet.Add(group);

            return true;
        }

        /// <summary>
        /// Reports a change whenever the given set is non-empty, even if every group was already
        /// present. An empty set returns false, so callers skip the commit.
        /// </summary>
        internal bool AddGroups(ISet<long> groups)
        {
            if (!_configNamespace.TryGetPropertySet(GroupsProperty, out IStagedSet<long> groupSet))
            {
                return false;
            }

            foreach (long group in groups)
            {
                groupSet.Add(group);
            }

            // if there were groups to add, there were changes
            return groups.Count > 0;
        }

        /// <summary>
        /// Returns false only when the group set is missing, and true even if the group was not
        /// present.
        /// </summary>
        internal bool RemoveGroup(long group)
        {
            if (!_configNamespace.TryGetPropertySet(GroupsProperty, out IStagedSet<long> groupSet))
            {
                return false;
            }

            groupSet.Remove(group);

            return true;
        }

        /// <summary>
        /// Reports a change whenever the given set is non-empty, even if none of the groups were
        /// present.
        /// </summary>
        internal bool RemoveGroups(ISet<long> groups)
        {
            if (!_configNamespace.TryGetPropertySet(GroupsProperty, out IStagedSet<long> groupSet))
            {
                return false;
            }

            foreach (long group in groups)
            {
                groupSet.Remove(group);
            }

            // if there were groups to remove, there were changes
            return groups.Count > 0;
        }
        #endregion

        #region IEquatable
        /// <inheritdoc/>
        public bool Equals(Layout other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two distinct instances with the same identifier are equal here, whatever their
            // runtime type.
            return Identifier == other.Identifier;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // This overload also requires the exact same runtime type, unlike Equals(Layout),
            // which compares identifiers only.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Layout)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash matches identifier equality, which the observer relies on when using
            // layouts as dictionary keys.
            return Identifier.GetHashCode();
        }

        /// <inheritdoc/>
        public static bool operator ==(Layout left, Layout right) => Equals(left, right);

        /// <inheritdoc/>
        public static bool operator !=(Layout left, Layout right) => !Equals(left, right);
        #endregion
    }
}
