/*
 * Stores a hardware address as a string. Callers stage either a raw string or a PhysicalAddress,
 * and the typed overload serializes the address with ToString. On a real change the string is
 * written through the repository accessor at once. The inherited Commit later copies the staged
 * string into Value, and ValueExternal parses it back into a PhysicalAddress on each read.
 */
using System;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public sealed class MacProperty : StoredExtendedProperty<string, PhysicalAddress>
    {
        public static string Type = "Sympholight::Property::MAC";

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;

        /// <summary>
        /// Each identifier must be non-empty and the accessor non-null, or the constructor throws
        /// before any field is set. The four identifiers are then assigned through the base class's
        /// protected setters.
        /// </summary>
        public MacProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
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

            RepositoryIdentifier = repositoryIdentifier;
            ObjectIdentifier = objectIdentifier;
            NamespaceIdentifier = namespaceIdentifier;
            PropertyIdentifier = propertyIdentifier;
        }

        /// <summary>
        /// ToString gives the bytes as uppercase hex digits with no separators, so
        /// 00-1A-2B-3C-4D-5E becomes "001A2B3C4D5E". The method expects a non-null address.
        /// </summary>
        protected override string ConvertToInternal(PhysicalAddress externalValue)
        {
            return externalValue.ToString();
        }

        /// <summary>
        /// Parse accepts the unseparated form that ConvertToInternal writes, so values round-trip;
        /// a malformed string throws FormatException.
        /// </summary>
        protected override PhysicalAddress ConvertToExternal(string internalValue)
        {
            return PhysicalAddress.Parse(internalValue);
        }

        public override void SetStageValue(string value)
        {
            // A string that matches the staged one character for character returns here, before
            // any repository write.
            if (IsCurrentStageValue(value))
            {
                return;
            }

            if (((IStageable<string>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
                return;
            }
        }

        public override void SetStageValue(PhysicalAddress value)
        {
            // The address is serialized once here, so the same string is both compared and
            // written. SetStageValueInternal converts again before staging.
            string serializedValue = ConvertToInternal(value);

            if (IsCurrentStageValue(serializedValue))
            {
                return;
            }

            if (SetStageValueInternal(value))
            {
                // The repository receives the string form, not the PhysicalAddress.
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, serializedValue);
                return;
            }
        }

        /// <summary>
        /// Compares character by character, so case matters: "001a2b3c4d5e" and "001A2B3C4D5E"
        /// count as different. A null on either side returns false, so staging null is never
        /// treated as unchanged.
        /// </summary>
        protected override bool IsCurrentStageValue(string value)
        {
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
