/*
 * Describes the SecureString type for workflow blocks, usable as a data port and as a block
 * property. Text conversion goes to the SecureStringSerializer singleton passed to the base
 * constructor. Nothing converts into this type: CheckCanConvert refuses every source and DoConvert
 * throws. Descriptors derived from other types are rebuilt with a null initial value.
 */
using System;
using System.Linq;
using System.Security;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// Singleton data type: the private constructor leaves Instance as the only object, created
    /// when the type is first initialized.
    /// </summary>
    internal sealed class SecureStringDataType : ValueTypeBlockDataType<SecureString>
    {
        /// <summary>
        /// Private default constructor.
        /// </summary>
        private SecureStringDataType()
            : base("SecureString", false, Torverex.Base.Data.Serialization.SecureStringSerializer.Instance)
        {
            
        }

        /// <summary>
        /// The singleton instance of this data type.
        /// </summary>
        public static SecureStringDataType Instance = new SecureStringDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                            IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // The cast throws InvalidCastException unless the descriptor is typed with
            // SecureString for both type arguments; the runtime property factory shares this
            // precondition.
            BlockPropertyDescriptor<SecureString, SecureString> descriptorT = 
                (BlockPropertyDescriptor<SecureString, SecureString>) description;

            return new SecureStringDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        protected override bool CheckCanConvert(Type from)
        {
            return false;
        }

        protected override SecureString DoConvert<TOtherType>(TOtherType other)
        {
            // Every argument throws here, consistent with CheckCanConvert refusing all source
            // types.
            throw new InvalidOperationException();
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner,
                                                                        IPortDescriptor description,
                                                                        IPortAttribute[] attributes)
        {
            // Runtime ports carry SecureString values and receive this singleton as their data
            // type.
            return new RuntimeDataPort<SecureString>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner,
                                                                                BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<SecureString, SecureString> descriptorT =
                (BlockPropertyDescriptor<SecureString, SecureString>)description;

            return new SecureStringRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // Unlike the descriptors built by the other data types here, the result gets no
            // allowed-types list and none of the source's attributes. It keeps only identifier,
            // display name, access, description and category, and starts from null.
            SecureStringBlockPropertyDescriptor result = new SecureStringBlockPropertyDescriptor(source.Identifier,
                                                                                                source.DisplayName,
                                                                                                null,
                                                                                                source.Access,
                                                                                                source.Description,
                                                                                                source.Category);

            return result;
        }
    }
}
