/*
 * Stores one fixture's universe, address, layout, arrangement and group membership in its own
 * property namespace of the key-value store. The constructor creates that namespace and its
 * properties, with -1 as the default for the three numeric ones, and fails if the namespace
 * already exists. Each accessor first looks its property up; getters fall back to -1 or a default
 * arrangement when it is missing, and setters stage a new value or create the property with it.
 * The layout observer calls CommitPendingChanges on the repository after changing fixtures.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.TypeDefinitions;

namespace Torverex.Devices.Repository
{
    public class Fixture : Sympholight.RedisKeyValueStore.StoredObject
    {
        /// <summary>
        /// These names are the keys under which the values are stored; changing one makes fixtures
        /// look up different stored data.
        /// </summary>
        public static string DefaultNamespace = "symplfixture";

        public static string UniverseProperty = "symplfixtureuniverseproperty";

        public static string AddressProperty = "symplfixtureaddressproperty";

        public static string LayoutProperty = "symplfixturelayoutproperty";

        public static string ArrangementProperty = "symplfixturearrangementproperty";

        public static string GroupsProperty = "symplfixturegroupsproperty";

        private readonly IStoredPropertyNamespace propertyNamespace;

        public Fixture (IStoredRepositoryAccessor database, string repositoryIdentifier, string type, string identifier,
            IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory) : base (database,
            propertyFactory, repositoryIdentifier, type, identifier)
        {
            // A false result means a namespace with this name already exists for the fixture,
            // which is treated as an error rather than reused.
            bool success = CreateNamespace (database, propertyFactory, propertySetFactory, repositoryIdentifier,
                identifier, DefaultNamespace, out propertyNamespace);

            if (!success)
            {
                throw new InvalidOperationException (Resources.InvalidOperationExceptionPropertyNamespaceAlreadyExisting);
            }

            // -1 marks a universe, address or layout not yet assigned; the getters return the same
            // -1 when the property is absent.
            propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, UniverseProperty, -1);

            propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, AddressProperty, -1);

            propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, LayoutProperty, -1);

            // The arrangement gets no default value here; it is filled on its first set.
            propertyNamespace.CreateProperty<byte[]> (StoredPropertyType.Binary.Identifier, ArrangementProperty);

            // Holds the ids of the layout groups this fixture belongs to, changed through
            // AddToGroup and RemoveFromGroup.
            propertyNamespace.CreatePropertySet<long> ("LongStageSet", GroupsProperty);
        }

        /// <summary>
        /// No setup beyond the constructor is done, and no object commands are handled.
        /// </summary>
        public override void Initialize()
        {
        }

        public override void OnObjectCommand (string command)
        {
        }

        /// <summary>
        /// The getter reads the property's value; the setter stages the new value, or creates the
        /// property with it if it is missing.
        /// </summary>
        public long Universe
        {
            get
            {
                if (propertyNamespace.TryGetProperty (UniverseProperty, out IStoredProperty<long> universe))
                {
                    return universe.Value;
                }

                return -1;
            }
            set
            {
                if (propertyNamespace.TryGetProperty (UniverseProperty, out IStoredProperty<long> universe))
                {
                    universe.SetStageValue (value);
                }
                else
                {
                    propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, UniverseProperty, value);
                }
            }
        }

        public long Address
        {
            get
            {
                if (propertyNamespace.TryGetProperty (AddressProperty, out IStoredProperty<long> address))
                {
                    return address.Value;
                }

                return -1;
            }
            set
            {
                if (propertyNamespace.TryGetProperty (AddressProperty, out IStoredProperty<long> address))
                {
                    address.SetStageValue (value);
                }
                else
                {
                    propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, AddressProperty, value);
                }
            }
        }

        public long Layout
        {
            get
            {
                if (propertyNamespace.TryGetProperty (LayoutProperty, out IStoredProperty<long> layout))
                {
                    return layout.Value;
                }

                return -1;
            }
            set
            {
                if (propertyNamespace.TryGetProperty (LayoutProperty, out IStoredProperty<long> layout))
                {
                    layout.SetStageValue (value);
                }
                else
                {
                    propertyNamespace.CreateProperty<long> (StoredPropertyType.Int.Identifier, LayoutProperty, value);
                }
            }
        }

        /// <summary>
        /// Stored as bytes through ToByteArray and read back with
        /// LayoutItemArrangement.FromByteArray; a missing property makes the getter return the
        /// type's default value.
        /// </summary>
        public LayoutItemArrangement Arrangement
        {
            get
            {
                if (propertyNamespace.TryGetProperty (ArrangementProperty, out IStoredProperty<byte[]> arrangement))
                {
                    return LayoutItemArrangement.FromByteArray (arrangement.Value);
                }

                return default (LayoutItemArrangement);
            }
            set
            {
                if (propertyNamespace.TryGetProperty (ArrangementProperty, out IStoredProperty<byte[]> arrangement))
                {
                    arrangement.SetStageValue (value.ToByteArray());
                }
                else
                {
                    propertyNamespace.CreateProperty<byte[]> (StoredPropertyType.Binary.Identifier, ArrangementProperty, value.ToByteArray());
                }
            }
        }

        /// <summary>
        /// Does nothing when the groups set is missing; the change is staged until the repository
        /// commits.
        /// </summary>
        public void AddToGroup (long groupId)
        {
            if (propertyNamespace.TryGetPropertySet (GroupsProperty, out IStagedSet<long> groups))
            {
                groups.Add (groupId);
            }
        }

        public void RemoveFromGroup (long groupId)
        {
            if (propertyNamespace.TryGetPropertySet (GroupsProperty, out IStagedSet<long> groups))
            {
                groups.Remove (groupId);
            }
        }
    }
}
