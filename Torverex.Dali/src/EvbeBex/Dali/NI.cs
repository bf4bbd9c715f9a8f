/*
 * Holds a DescriptorGetter and a RelatedVisitor given to the constructor; only RelatedVisitor is
 * readonly afterwards.
 */
using Torverex.Devices.Contracts.Internal;

namespace EvbeBex.Dali
{
    internal sealed class NI
    {
        internal readonly object RelatedVisitor;
        internal LH.HH DescriptorGetter;

        internal NI(LH.HH descriptorGetter, object relatedVisitor)
        {
            DescriptorGetter = descriptorGetter;
            RelatedVisitor = relatedVisitor;
        }
    }
}
