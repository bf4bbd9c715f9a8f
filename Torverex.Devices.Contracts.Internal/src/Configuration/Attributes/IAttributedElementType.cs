/*
 * Describes a kind of attributed element: its name, the attribute descriptors its instances carry,
 * and the string descriptor for their name.
 */
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration.Attributes
{
    public interface IAttributedElementType
    {
        string Name { get; }

        ReadOnlyCollection<IAttributeDescriptorBase> Attributes { get; }

        IStringAttributeDescriptor NameAttributeDescriptor { get; }

    }
}
