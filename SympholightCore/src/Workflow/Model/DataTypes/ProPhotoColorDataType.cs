/*
 * Describes the ProPhotoColor type for workflow blocks, usable as a data port and as a block
 * property. Factories cast descriptors to their typed form and wrap them in design-time or runtime
 * classes. Text conversion uses the ProPhotoColorSerializer singleton given to the base
 * constructor. New descriptors derived from other types start at ProPhotoColors.Black.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The ProPhotoColor data type.
    /// </summary>
    internal sealed class ProPhotoColorDataType : ValueTypeBlockDataType<ProPhotoColor>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private ProPhotoColorDataType()
            : base("ProPhotoColor", false, Torverex.Base.Data.Serialization.ProPhotoColorSerializer.Instance)
        {
            
        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static ProPhotoColorDataType Instance = new ProPhotoColorDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor) description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // Throws InvalidCastException unless the descriptor is typed with ProPhotoColor for
            // both type arguments.
            BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor> descriptorT =
                (BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor>)description;

            return new ProPhotoColorDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override ProPhotoColor DoConvert<TOtherType>(TOtherType other)
        {
            // Converts through the argument's text: ToString is called first and the result is
            // handed to ProPhotoColor.Parse. A null reference argument therefore throws
            // NullReferenceException before parsing starts.
            return ProPhotoColor.Parse(other.ToString());
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                    IPortAttribute[] attributes)
        {
            // Runtime ports receive this singleton as their data type, together with the port's
            // attributes.
            return new RuntimeDataPort<ProPhotoColor>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            // Same typed-descriptor precondition as the design-time property factory.
            BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor> descriptorT =
                (BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor>)description;

            return new ProPhotoColorRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // The new descriptor's allowed types are the source's list without duplicates or this
            // type, plus the source's own type. A null list yields just that type.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                                        ? new HashSet<IBlockDataType>(source.DataTypes)
                                                        : new HashSet<IBlockDataType>();
            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // Black is the initial color, and the source's attributes are copied onto the result
            // afterwards.
            ProPhotoColorBlockPropertyDescriptor result = new ProPhotoColorBlockPropertyDescriptor(
                source.Identifier, source.DisplayName, ProPhotoColors.Black, source.Access, source.Description,
                source.Category, allowedDataTypes.ToArray());
            result.SetAttributes(source.GetAttributes());

            return result;
        }
    }
}
