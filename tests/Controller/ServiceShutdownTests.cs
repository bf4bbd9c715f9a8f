using System.Collections;
using System.Reflection;
using Torverex.ArtNet;
using Torverex.StreamingAcn;
using Xunit;

namespace Torverex.Tests.Controller
{
    /// <summary>
    /// When the host disposes its services at shutdown, the Art-Net and Streaming ACN services
    /// close the ports they hold (else the receive threads keep the process alive).
    /// </summary>
    [Collection("Controller")]
    public class ServiceShutdownTests
    {
        private static int PortCount(object service) => ((ICollection)service.GetType().GetField("_ports", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(service)!).Count;

        [Fact]
        public void DisposingTheServicesClosesTheirPorts()
        {
            using var host = new ControllerHost();
            var artNet = host.Get<ArtNetService>();
            var streamingAcn = host.Get<StreamingAcnService>();
            host.StartArtNet();
            host.StartStreamingAcn();
            Assert.Equal(1, PortCount(artNet));
            Assert.Equal(1, PortCount(streamingAcn));

            host.Provider.Dispose();

            Assert.Equal(0, PortCount(artNet));
            Assert.Equal(0, PortCount(streamingAcn));
        }
    }
}
