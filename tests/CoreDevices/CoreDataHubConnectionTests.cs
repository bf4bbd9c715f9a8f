using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Torverex.Contracts.Internal;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;
using Torverex.Tests.Host;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// The core's pool joins the DataHub named by DataHubServer: its repositories' changes go to the
  /// hub, and what the hub sends to every instance reaches its repositories (the mirrors of 001,
  /// 003 and 032 reach the backend's routes this way).
  /// </summary>
  // its WebApplication stops on SIGINT/SIGTERM, which HostStartTests sends to the whole test process
  [Collection("Process signals")]
  public class CoreDataHubConnectionTests
  {
    /// <summary>
    /// A hub that answers as the DataHub does: changes go back to every client; for each object
    /// created it also announces one of another instance.
    /// </summary>
    public sealed class EchoHub : Hub
    {
      public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

      public Task PublishExistingObjects(string repositoryName, int version, string[] types, string[] ids, byte[][] properties)
      {
        Calls.Enqueue("existing " + repositoryName);
        return Task.CompletedTask;
      }

      public Task RequestResynchronize() => Clients.Caller.SendAsync("NotifyResynchronizeCompleted");

      public Task PublishCreateObject(string repositoryName, int version, string objectType, string objectIdentifier)
      {
        Calls.Enqueue("create " + repositoryName + " " + objectIdentifier);
        return Task.WhenAll(Clients.All.SendAsync("NotifyCreateObject", repositoryName, version, objectType, objectIdentifier),
                            Clients.All.SendAsync("NotifyCreateObject", repositoryName, version, objectType, objectIdentifier + "-remote"));
      }
    }

    public class HubConfiguration : DispatchProxy
    {
      public string Server;
      public readonly Guid Instance = Guid.NewGuid();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        switch (targetMethod.Name)
        {
          case "get_DataHubServer": return Server;
          case "get_InstanceId": return Instance;
        }
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
          ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    private static bool WaitUntil(Func<bool> condition)
    {
      var watch = Stopwatch.StartNew();
      while (!condition())
      {
        if (watch.ElapsedMilliseconds > 15000)
        {
          return false;
        }
        Thread.Sleep(50);
      }
      return true;
    }

    [Fact]
    public async Task ObjectsCreatedInTheCorePoolGoThroughTheHubAndBack()
    {
      var builder = WebApplication.CreateSlimBuilder();
      builder.Logging.ClearProviders();
      builder.WebHost.UseUrls("http://127.0.0.1:0");
      builder.Services.AddSignalR().AddMessagePackProtocol();
      await using var app = builder.Build();
      app.MapHub<EchoHub>("/datahub");
      await app.StartAsync();

      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, HubConfiguration>();
      ((HubConfiguration)(object)configuration).Server = app.Urls.First() + "/datahub";
      using (var pool = new DataHubClient(configuration))
      {
        var lamps = new LampRepository(pool, Array.Empty<FunctionRepository>());
        // as the core's start does
        pool.IsEnabled = true;
        Assert.True(WaitUntil(() => pool.IsSynchronized), "the core pool did not synchronize with the hub");

        lamps.CreateObject("Lamp", "hall");

        // Created here at once (the core's callers use the object), sent to the hub, and the hub's
        // echo finds it in place.
        Assert.NotNull(lamps["hall"]);
        Assert.True(WaitUntil(() => EchoHub.Calls.Contains("create Lamps hall")), "the object did not reach the hub");
        Assert.True(WaitUntil(() => lamps["hall-remote"] != null), "the hub's object did not reach the core pool");
        Assert.Equal(2, lamps.Objects.Count);
        // "Lamps" is not saved with the show, so its changes leave the show clean.
        Assert.False(pool.IsDirty);
        pool.IsEnabled = false;
        Assert.False(pool.IsConnected);
      }
      await app.StopAsync();
    }
  }
}
