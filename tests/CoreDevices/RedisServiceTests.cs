using System.Net;
using System.Net.Sockets;
using System.Text;
using Torverex.Contracts.Internal;
using Torverex.Sympholight.Engine.Management.Database;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// New-engine mode on Linux: the Redis "service" is Debian's redis-server, started with the
  /// configuration that RedisConfiguration writes to the service path.
  /// </summary>
  public class RedisServiceTests
  {
    [Fact]
    public void RedisServerStartsWithTheWrittenConfigurationAndStops()
    {
      if (!File.Exists("/usr/bin/redis-server"))
      {
        return;
      }
      Directory.CreateDirectory(RedisConfiguration.DefaultPathService);
      int port = LoopbackPort.Free();
      new RedisConfiguration { Port = port, Password = "secret" }.SaveConfiguration(RedisConfiguration.DefaultPathService);

      using var service = new RedisService();
      Assert.Equal(ServiceStatus.Stopped, service.Status);
      service.Start();
      try
      {
        Assert.Equal(ServiceStatus.Running, service.Status);
        Assert.StartsWith("-NOAUTH", Send(port, "PING\r\n"));
        Assert.StartsWith("+OK", Send(port, "AUTH secret\r\n"));
      }
      finally
      {
        service.Stop();
      }
      Assert.Equal(ServiceStatus.Stopped, service.Status);
    }

    private static string Send(int port, string command)
    {
      using var client = new TcpClient("127.0.0.1", port);
      NetworkStream stream = client.GetStream();
      byte[] bytes = Encoding.ASCII.GetBytes(command);
      stream.Write(bytes, 0, bytes.Length);
      var buffer = new byte[256];
      int read = stream.Read(buffer, 0, buffer.Length);
      return Encoding.ASCII.GetString(buffer, 0, read);
    }
  }
}
