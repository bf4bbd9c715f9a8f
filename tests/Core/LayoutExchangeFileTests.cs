using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.ShowManagement.Persistence.LayoutImExPort;
using Xunit;

namespace Torverex.Tests.Core
{
    public class LayoutExchangeFileTests
    {
        /// <summary>
        /// The layout exchange file keeps fixtures per item family and the groups' links to them
        /// across writing and reading.
        /// </summary>
        [Fact]
        public void Layout_Fixtures_And_Group_Links_Survive_Writing_And_Reading()
        {
            var fixtureId = Guid.NewGuid();
            var data = new IeData();
            var itemType = data.Layout.LayoutItemTypes.GetLayoutItemType(LayoutItemFamily.DmxIntensity);
            itemType.Name = "All dimmers";
            itemType.LayoutItems.Add(new IeDmxFixture(null, "Dimmer 1", "Dimmer", "Generic", LayoutItemFamily.DmxIntensity, fixtureId, 10, 20)
                                     {
                                         StartAddress = 17
                                     });
            var group = new IeLayoutGroup(itemType.LayoutGroups, "Front", Guid.NewGuid(), LayoutItemFamily.DmxIntensity, true, 0, 0, 0, 1, 1, 1, 0, 0, 0);
            itemType.LayoutGroups.Add(group);
            group.LinkedLayoutItems.Add(itemType.LayoutItems.CreateLinkedLayoutItemById(fixtureId));
            Assert.Null(itemType.LayoutItems.CreateLinkedLayoutItemById(Guid.NewGuid()));

            var serializer = new XmlSerializer(typeof(IeData));
            var stream = new MemoryStream();
            serializer.Serialize(stream, data);
            stream.Position = 0;
            var read = (IeData)serializer.Deserialize(stream);
            read.OnDeserialized(null);

            var readType = read.Layout.LayoutItemTypes.Single();
            Assert.Equal(LayoutItemFamily.DmxIntensity, readType.ItemFamily);
            Assert.Equal("All dimmers", readType.Name);
            var fixture = Assert.IsType<IeDmxFixture>(readType.LayoutItems.Single());
            Assert.Equal(17, fixture.StartAddress);
            Assert.Equal(LayoutItemFamily.DmxIntensity, fixture.ItemFamily);
            var readGroup = readType.GetLayoutGroupByName("Front");
            Assert.Equal(LayoutItemFamily.DmxIntensity, readGroup.ItemFamily);
            Assert.Same(fixture, readGroup.LinkedLayoutItems.Single().LayoutItem);
        }
    }
}
