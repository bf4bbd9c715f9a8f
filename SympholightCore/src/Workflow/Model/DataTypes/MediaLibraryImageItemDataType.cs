/*
 * Describes the media library image item type for workflow blocks, usable both as a data port and
 * as a block property. Each factory casts the incoming descriptor to its typed form and wraps it
 * in the matching design-time or runtime class. Runtime data ports receive this singleton as their
 * data type. The base constructor also receives MediaLibraryImageItemSerializer.Instance for text
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.MediaLibrary;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The MediaLibraryImageItem data type.
    /// </summary>
    internal sealed class MediaLibraryImageItemDataType : ValueTypeBlockDataType<MediaLibraryImageItem>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private MediaLibraryImageItemDataType()
            : base("MediaLibraryImageItem", false, MediaLibraryImageItemSerializer.Instance)
        {
            
        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static MediaLibraryImageItemDataType Instance = new MediaLibraryImageItemDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                IPortDescriptor description)
        {
            // Every data port of this type is created as a single-type design-time port; a
            // descriptor that is not a DataPortDescriptor makes the cast throw.
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // Throws InvalidCastException unless the descriptor is typed with
            // MediaLibraryImageItem for both type arguments; the runtime property factory has the
            // same precondition.
            BlockPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem> descriptorT =
                        (BlockPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem>)description;

            return new MediaLibraryImageItemDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                    IPortAttribute[] attributes)
        {
            return new RuntimeDataPort<MediaLibraryImageItem>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem> descriptorT =
                        (BlockPropertyDescriptor<MediaLibraryImageItem, MediaLibraryImageItem>)description;

            return new MediaLibraryImageItemRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // Rebuilds the allowed types for the new descriptor. Duplicates collapse in the set,
            // this type is removed and the source's own type is added, so {MediaLibraryImageItem,
            // String} with Type Double becomes {String, Double}.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                                        ? new HashSet<IBlockDataType>(source.DataTypes)
                                                        : new HashSet<IBlockDataType>();
            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // The descriptor starts with a null item; identifier, display name, access,
            // description and category come from the source.
            MediaLibraryImageItemBlockPropertyDescriptor result = new MediaLibraryImageItemBlockPropertyDescriptor(
                source.Identifier,
                source.DisplayName,
                null,
                source.Access,
                source.Description,
                source.Category,
                allowedDataTypes.ToArray());

            result.SetAttributes(source.GetAttributes());

            return result;
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        /// <summary>
        /// The as cast returns the argument itself when it is a MediaLibraryImageItem, and null for
        /// anything else, including null.
        /// </summary>
        protected override MediaLibraryImageItem DoConvert<TOtherType>(TOtherType other)
        {
            return other as MediaLibraryImageItem;
        }
    }
}
