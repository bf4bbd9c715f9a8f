using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using Autofac;
using SympholightCore.Backup;
using SympholightCore.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// Backup master: once its partner is connected it sends its show file to the partner's backup
  /// route, which stores it for a takeover without loading it.
  /// </summary>
  public class BackupManagerTests
  {
    /// <summary>
    /// Records the calls that reach it and answers each with an empty value.
    /// </summary>
    public class Recorder : DispatchProxy
    {
      public readonly ConcurrentQueue<(string Name, object[] Args)> Calls = new ConcurrentQueue<(string, object[])>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        Calls.Enqueue((targetMethod.Name, args));
        Type type = targetMethod.ReturnType;
        if (type.IsArray)
        {
          return Array.CreateInstance(type.GetElementType(), 0);
        }
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
      }
    }

    private sealed class DirectTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    /// <summary>
    /// The attribute accessors as the core registers them for the backup system.
    /// </summary>
    internal static IContainer BackupAccessors()
    {
      var builder = new ContainerBuilder();
      builder.RegisterType<AttributeAccessor<bool>>().As<IAttributeAccessor<bool>>();
      builder.RegisterType<AttributeAccessor<string>>().As<IAttributeAccessor<string>>();
      builder.RegisterType<AttributeAccessor<IPAddress>>().As<IAttributeAccessor<IPAddress>>();
      builder.RegisterType<AttributeAccessor<BackupStatus>>().As<IAttributeAccessor<BackupStatus>>();
      return builder.Build();
    }

    [Fact]
    public void ConnectedMasterUploadsItsShowToThePartnerAsABackupFile()
    {
      using IContainer container = BackupAccessors();
      var transfer = DispatchProxy.Create<IShowFileTransferUtil, Recorder>();
      var enet = DispatchProxy.Create<IENetSympholightDataProvider, Recorder>();
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, Recorder>();
      var manager = new BackupManager(container.BeginLifetimeScope(), enet, transfer, configuration, null, null, new DirectTarget());
      manager.IsMaster = true;
      manager.ShowFile = "/mnt/data/master.hfp";
      manager.PartnerAddress = IPAddress.Parse("10.77.4.2");
      manager.Enabled = true;
      Assert.Equal(BackupStatus.Connecting, manager.Status);

      // What the partner's ENet announcement does once the partner is verified.
      typeof(BackupManager).GetProperty(nameof(BackupManager.ConnectionEstablished)).SetValue(manager, true);
      Assert.Equal(BackupStatus.UploadPending, manager.Status);

      object[] upload = null;
      var watch = Stopwatch.StartNew();
      while (upload == null && watch.ElapsedMilliseconds < 15000)
      {
        foreach (var call in ((Recorder)(object)transfer).Calls)
        {
          if (call.Name == nameof(IShowFileTransferUtil.UploadShowFile))
          {
            upload = call.Args;
          }
        }
        Thread.Sleep(50);
      }
      manager.Enabled = false;

      Assert.NotNull(upload);
      Assert.Equal(IPAddress.Parse("10.77.4.2"), upload[0]);
      Assert.Equal("/mnt/data/master.hfp", upload[4]);
      // Not loaded on the partner: stored for its takeover.
      Assert.Equal(false, upload[5]);
      Assert.Equal(BackupStatus.Disabled, manager.Status);
    }
  }
}
