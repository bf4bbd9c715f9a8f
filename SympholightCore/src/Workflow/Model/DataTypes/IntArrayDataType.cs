/*
 * Describes the integer-array value type for workflow blocks. It can back block properties but not
 * data ports, because both port factories throw NotSupportedException. Property instances come
 * from casting the generic descriptor and handing its initial value to the design-time or runtime
 * property class. Text conversion for the designer goes to the IntArraySerializer singleton, which
 * the base constructor also receives. No conversion from other types is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The int[] data type.
    /// </summary>
    internal class IntArrayDataType : ValueTypeBlockDataType<int[]>, IDesignTimeBlockArrayDataType<int[]>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private IntArrayDataType()
            : base("IntegerArray", false, IntArraySerializer.Instance)
        {

        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static IntArrayDataType Instance = new IntArrayDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            throw new NotSupportedException();
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // The cast throws InvalidCastException unless the descriptor was built for int[] on
            // both type arguments; the runtime property factory below has the same precondition.
            BlockPropertyDescriptor<int[], int[]> descriptorT = (BlockPropertyDescriptor<int[], int[]>)description;

            return new IntArrayDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                    IPortAttribute[] attributes)
        {
            throw new NotSupportedException();
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<int[], int[]> descriptorT = (BlockPropertyDescriptor<int[], int[]>)description;

            return new IntArrayRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // Builds the allowed-types set for a new int[] descriptor derived from another type's
            // descriptor. Copying into a HashSet drops duplicates, and a null list becomes an
            // empty set. Example: DataTypes {IntegerArray, String} with Type Double gives {String,
            // Double}, so the new descriptor admits the source's own type instead of this one.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                            ? new HashSet<IBlockDataType>(source.DataTypes)
                                            : new HashSet<IBlockDataType>();

            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // The new descriptor starts from an empty array rather than null, and takes
            // identifier, display name, access, description and category from the source.
            IntArrayBlockPropertyDescriptor result = new IntArrayBlockPropertyDescriptor(source.Identifier,
                                                                                        source.DisplayName,
                                                                                        new int[0],
                                                                                        source.Access,
                                                                                        source.Description,
                                                                                        source.Category,
                                                                                        allowedDataTypes.ToArray());

            // Attributes are copied after construction, so those set on the source also apply to
            // the result.
            result.SetAttributes(source.GetAttributes());

            return result;
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override int[] DoConvert<TOtherType>(TOtherType other)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public IList<string> GetTextValuesForDesignTime(int[] value)
        {
            return IntArraySerializer.Instance.GetTextValues(value);
        }

        /// <inheritdoc />
        public bool ParseTextValuesForDesignTime(IReadOnlyList<string> textValues, int[] fallbackValue, out int[] value)
        {
            // Design-time parsing is called with requiresValue set to false. An empty list yields
            // an empty array, and any entry int.TryParse rejects yields false with a null value.
            return IntArraySerializer.Instance.ParseTextValues(textValues, false, fallbackValue, out value);
        }
    }
}
