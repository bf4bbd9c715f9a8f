using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Interfaces.Dali;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// The attribute descriptors of the DALI OSM input device types.
    /// </summary>
    public class DaliOsmInputTypesTests
    {
        [Fact]
        public void EveryLightSensorAttributeHasALabel()
        {
            // The element ID is the one default attribute that carries no label.
            foreach (var descriptor in DaliOsmInputTypes.DaliLightSensor.Attributes)
                if (descriptor != AttributedElement.IDAttributeDescriptor)
                    Assert.False(string.IsNullOrEmpty(descriptor.Description), descriptor.Identifier);
        }
    }
}
