/*
 * Describes the untyped object type for workflow blocks, given the name Dynamic. Values can flow
 * through data ports, but every attempt to use it for a block property throws
 * InvalidOperationException. Values convert by passing through unchanged.
 */
using System;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The Object data type.
    /// </summary>
    internal sealed class ObjectDataType : ValueTypeBlockDataType<object>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private ObjectDataType()
            : base("Dynamic", false, Torverex.Base.Data.Serialization.ObjectSerializer.Instance)
        {

        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static ObjectDataType Instance = new ObjectDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // Design-time properties of this type cannot be created, and the runtime property
            // factory below fails the same way.
            throw new InvalidOperationException("Objects cannot be used with Workflow properties.");
        }


        protected override bool CheckCanConvert(Type from)
        {
            // IsSubclassOf is false when both types are equal, so this accepts any type deriving
            // from object but rejects typeof(object) itself. Interface types, whose base type is
            // null, are rejected too.
            return from.IsSubclassOf(typeof(object));
        }

        protected override object DoConvert<TOtherType>(TOtherType other)
        {
            // The argument is returned as-is, so a value-type argument is boxed into the object
            // result.
            return other;
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                    IPortAttribute[] attributes)
        {
            // Runtime ports use the dedicated object port class rather than the generic
            // RuntimeDataPort used by the typed data types.
            return new RuntimeObjectDataPort(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            throw new InvalidOperationException("Objects cannot be used with Workflow properties.");
        }

        /// <summary>
        /// Objects are never block properties, so no suitable descriptor exists; this always throws.
        /// </summary>
        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            if (source == null)
                throw new InvalidOperationException("Objects cannot be used with Workflow properties.");

            throw new InvalidOperationException("Objects cannot be used with Workflow properties.");
        }
    }
}
