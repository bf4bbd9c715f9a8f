/*
 * Stores a LayoutItemArrangement property as the raw bytes of its marshalled form, read and
 * written through an IStoredRepositoryAccessor. The conversions pin a byte array and copy the
 * structure into or out of it, so the stored bytes follow the marshalled layout of
 * LayoutItemArrangement and change whenever that layout does. Setting a stage value compares bytes
 * with the current stage value, skips a match, and writes to the store only when the base class
 * accepts the staged value.
 */
using System;
using System.Runtime.InteropServices;
using A;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.TypeDefinitions;

namespace Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions
{
    public class LayoutItemArrangementProperty : StoredExtendedProperty<byte[], LayoutItemArrangement>
    {

        public static string Type;

        public LayoutItemArrangementProperty(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier)
        {
            #region Validation

            if (string.IsNullOrEmpty(propertyIdentifier))
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));

            if (storedRepositoryAccessor == null) //Just in case.
                throw new ArgumentNullException(UMM.K(1841));
            if (string.IsNullOrEmpty(repositoryIdentifier)) //Just in case.
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(1921));

            if (string.IsNullOrEmpty(objectIdentifier)) // JIC
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(1962));

            if (string.IsNullOrEmpty(namespaceIdentifier)) //  JIC
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(1995));

            #endregion Validation

            _storedRepositoryAccessor = storedRepositoryAccessor;
            RepositoryIdentifier = repositoryIdentifier;

            ObjectIdentifier = objectIdentifier;
            NamespaceIdentifier = namespaceIdentifier;

            PropertyIdentifier = propertyIdentifier;
        }

        #region IProperty Members

        #region ExternalValue Overrides

        #region Redis-Specific Overrides

        /// <summary>
        /// Gets the internal representation of the specified external value.
        /// </summary>
        /// <param name="externalValue">The external value whose internal representation is desired.</param>
        protected override byte[] ConvertToInternal(LayoutItemArrangement externalValue)
        {
            // The buffer is sized to the structure's marshalled size, which can differ from its
            // managed size.
            var bytes = new byte[Marshal.SizeOf(typeof(LayoutItemArrangement))];
            // Pinning stops the garbage collector from moving the array while its address is in
            // use; the handle is freed right after the copy.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // false is passed because the new buffer holds no earlier structure whose contents
            // would need releasing.
            Marshal.StructureToPtr(externalValue, handle.AddrOfPinnedObject(), false);
            handle.Free();

            return bytes;
        }

        /// <summary>
        /// Gets the external representation of the specified internal value.
        /// </summary>
        /// <param name="internalValue">The internal value whose external representation is desired.</param>
        protected override LayoutItemArrangement ConvertToExternal(byte[] internalValue)
        {
            if (internalValue == null)
                throw new ArgumentNullException(nameof(internalValue));

            // Arrays longer than the marshalled size are accepted and their extra bytes ignored;
            // shorter ones are rejected before any memory is read.
            if (internalValue.Length < Marshal.SizeOf(typeof(LayoutItemArrangement)))
                throw new ArgumentOutOfRangeException(nameof(internalValue));

            var handle = GCHandle.Alloc(internalValue, GCHandleType.Pinned);
            // PtrToStructure copies the bytes into a new structure, so the result no longer
            // depends on the array once the handle is freed.
            var value = (LayoutItemArrangement)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(LayoutItemArrangement));
            handle.Free();
            return value;
        }

        /// <summary>
        /// Sets the stage value.
        /// </summary>
        /// <param name="value">The stage value in its internal representation.</param>
        public override void SetStageValue(byte[] value)
        {
            if (IsCurrentStageValue(value))
            {
                return;
            }

            // Bytes that differ from the current stage value reach the store only if staging
            // through IStageable<byte[]> succeeds.
            if (((IStageable<byte[]>)this).TrySetStageValue(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, value);
            }
        }

        /// <summary>
        /// Sets the stage value.
        /// </summary>
        /// <param name="value">The stage value in its external representation.</param>
        public override void SetStageValue(LayoutItemArrangement value)
        {
            // The structure is marshalled once, and the same bytes serve both the comparison and
            // the store write.
            var newValue = ConvertToInternal(value);
            if (IsCurrentStageValue(newValue))
            {
                return;
            }

            if (SetStageValueInternal(value))
            {
                _storedRepositoryAccessor.SetProperty(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, newValue);
            }
        }

        protected override bool IsCurrentStageValue(byte[] value)
        {
            // A null on either side, or a length difference, makes the value count as new.
            if (_stageValue == null || value == null || _stageValue.Length != value.Length)
                return false;

            for (int i = 0; i < value.Length; i++)
                if (value[i] != _stageValue[i])
                    return false;

            return true;
        }
        #endregion Redis-Specific Overrides

        #endregion ExternalValue Overrides

        #endregion IProperty Members

        private readonly IStoredRepositoryAccessor _storedRepositoryAccessor;
    }
}
