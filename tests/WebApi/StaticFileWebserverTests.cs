using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using SympholightWebApi;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Xunit;

namespace Torverex.Tests.WebApi
{
  [Collection("IoC")]
  public class StaticFileWebserverTests
  {
    /// <summary>
    /// The core's settings as far as the static file webserver reads them.
    /// </summary>
    public class StaticFileSettings : DispatchProxy
    {
      public static readonly string Root = Path.Combine(Path.GetTempPath(), "webapi-static-" + Guid.NewGuid().ToString("N"));

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        switch (targetMethod.Name)
        {
          case "get_UserStorageDirectory": return Root;
          case "get_StaticFileWebserverUsername": return "viewer";
          case "get_StaticFileWebserverPassword": return "secret";
          default: return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
      }
    }

    [Fact]
    public async Task ServesThePublicFolderBehindTheConfiguredPassword()
    {
      IoC.BootstrapApplication();
      Assert.IsType<StaticFileWebserver>(IoC.Get<string, IWebHostBuilderIntegration>("StaticFileWebserver"));
      var scope = IoC.MainLifetimeScope.BeginLifetimeScope(b => b.RegisterInstance(DispatchProxy.Create<ISympholightConfigurationInternal, StaticFileSettings>()).As<ISympholightConfigurationInternal>());
      IWebHostBuilderIntegration server = new StaticFileWebserver(scope);
      int port = LoopbackPort.Free();
      try
      {
        Directory.CreateDirectory(Path.Combine(StaticFileSettings.Root, "public_html"));
        File.WriteAllText(Path.Combine(StaticFileSettings.Root, "public_html", "hello.txt"), "hello");
        server.Start(new[] { "--urls", $"http://127.0.0.1:{port}" });
        Assert.True(server.IsRunning);
        using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/hello.txt")).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("viewer:wrong")));
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/hello.txt")).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("viewer:secret")));
        Assert.Equal("hello", await client.GetStringAsync("/hello.txt"));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/missing.txt")).StatusCode);
      }
      finally
      {
        server.Stop();
        scope.Dispose();
        IoC.Dispose();
        if (Directory.Exists(StaticFileSettings.Root))
        {
          Directory.Delete(StaticFileSettings.Root, true);
        }
      }
      Assert.False(server.IsRunning);
    }
  }
}
