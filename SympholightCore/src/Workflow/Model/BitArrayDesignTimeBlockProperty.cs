/*
 * Defines two small types for workflow block design. One is an event argument that carries the
 * port attribute that changed. The other is a block property whose descriptor types and stored
 * value are all BitArray; it only fixes those generic types and passes its arguments straight to
 * the generic base.
 */
using System;
using System.Collections;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model
{
    #region AttributeChangedEventArgs Class

    public sealed class AttributeChangedEventArgs: EventArgs
    {
        public AttributeChangedEventArgs(IPortAttribute attribute)
        {
            Attribute = attribute;
        }

        public IPortAttribute Attribute { get; }
    }

    #endregion


    #region BitArrayDesignTimeBlockProperty Class

    internal sealed class BitArrayDesignTimeBlockProperty : DesignTimeBlockProperty<BitArray>
    {
        public BitArrayDesignTimeBlockProperty(BlockPropertyDescriptor<BitArray, BitArray> propertyDescriptor,
                                               IDesignTimeBlock owner, BitArray initialValue)
            : base(propertyDescriptor, owner, initialValue) { }
    }

    #endregion
}
