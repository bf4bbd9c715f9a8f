using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.UserManagement;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Torverex.Fundamentals.DependencyInjection;
using MQTTnet;
using MQTTnet.Adapter;
using MQTTnet.AspNetCore;
using MQTTnet.AspNetCore.Extensions;
using MQTTnet.Certificates;
using MQTTnet.Implementations;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Torverex.DistributedData.NetCore;
using Torverex.HostedService.Properties;
using Torverex.MqttClient;
using Microsoft.Extensions.Logging;

namespace MqttHosting
{
  [HostedService]
  internal sealed class MqttHostedService : IHostedService
  {
    internal static readonly Action<HostBuilderContext, IServiceCollection> ConfigureServicesAction =
      delegate(HostBuilderContext context, IServiceCollection services)
      {
        var cfg = context.Configuration;
        if (UsingLocalMqttServer(cfg, out _, out _) && !UsingLocalMqttTunnel(cfg))
        {
          services.AddSingleton<MqttTcpServerAdapter>();
          services.AddSingleton<IMqttServerAdapter>(s =>
          {
            var adapter = s.GetRequiredService<MqttTcpServerAdapter>();
            adapter.TreatSocketOpeningErrorAsWarning = true;
            return adapter;
          });
          services.AddHostedMqttServerWithServices(ConfigureMqttLocalServer);
        }

        void ConfigureMqttLocalServer(AspNetMqttServerOptionsBuilder mqttOptions)
          => SetupMqttLocalServer(cfg, mqttOptions);
      };
    internal static readonly Action<IConfiguration, IServiceCollection> ConfigureServicesFromConfigurationAction =
      delegate(IConfiguration configuration, IServiceCollection services)
      {
        if (UsingLocalMqttServer(configuration, out _, out _))
        {
          services.AddSingleton<MqttTcpServerAdapter>();
          services.AddSingleton<IMqttServerAdapter>(s =>
          {
            var adapter = s.GetRequiredService<MqttTcpServerAdapter>();
            adapter.TreatSocketOpeningErrorAsWarning = true;
            return adapter;
          });
        }
        services.AddMqttWebSocketServerAdapter();
        services.AddHostedMqttServerWithServices(ConfigureMqttTunnel);

        void ConfigureMqttTunnel(AspNetMqttServerOptionsBuilder mqttOptions)
          => SetupMqttLocalServer(configuration, mqttOptions);
      };

    private readonly ILogger _logger;
    private readonly IMqttServer? _local;
    private readonly IMqttServerOptions? _opts;

    public MqttHostedService(
      IConfiguration configuration,
      ILoggerFactory loggerFactory,
      IInstanceInformationProvider instanceInformationProvider,
      IEnumerable<IMqttServer> servers,
      IEnumerable<IMqttServerOptions> options)
    {
      _logger = loggerFactory.CreateLogger(Resources.Mqtt_Logger);
      _local = servers.FirstOrDefault();
      _opts = options.FirstOrDefault();
      if (_local == null || _opts == null) return;
      LocalCA.Instance.LoadOrCreate(instanceInformationProvider);
      _opts.TlsEndpointOptions.CertificateProvider =
        new X509CertificateProvider(LocalCA.Instance.GetCertificate());
      _logger.LogInformation(Resources.MqttUsingLocalServer,
        _opts.DefaultEndpointOptions.IsEnabled
          ? _opts.DefaultEndpointOptions.Port.ToString()
          : Resources.MqttPortNone,
        _opts.TlsEndpointOptions.IsEnabled
          ? _opts.TlsEndpointOptions.Port.ToString()
          : Resources.MqttPortNone,
        UsingLocalMqttTunnel(configuration));
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
      if (_local != null && _opts != null)
      {
        LocalCA.Instance.CertificateChanged += OnMqttCertificateChanged;
      }

      return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
      LocalCA.Instance.CertificateChanged -= OnMqttCertificateChanged;
      return Task.CompletedTask;
    }

    private async void OnMqttCertificateChanged(object? sender, EventArgs e)
    {
      _logger.LogInformation(Resources.MqttRestartingWithNewCertificate);
      await _local!.StopAsync();
      _opts!.TlsEndpointOptions.CertificateProvider =
        new X509CertificateProvider(LocalCA.Instance.GetCertificate());
      await _local.StartAsync(_opts);
    }

    private static bool UsingLocalMqttServer(IConfiguration configuration, out int portMqtt, out int portMqttEncrypted)
    {
      portMqtt = configuration.GetValue<int>($"{nameof(MqttClientOptions.UseLocalServer)}:{nameof(LocalMqttServerOptions.PortMqtt)}", 0);
      portMqttEncrypted = configuration.GetValue<int>($"{nameof(MqttClientOptions.UseLocalServer)}:{nameof(LocalMqttServerOptions.PortMqttEncrypted)}", 0);
      return portMqtt > 0 || portMqttEncrypted > 0;
    }

    private static bool UsingLocalMqttTunnel(IConfiguration configuration)
      => configuration.GetValue<bool>($"{nameof(MqttClientOptions.UseLocalServer)}:{nameof(LocalMqttServerOptions.UseTunnel)}", false);

    private static void SetupMqttLocalServer(IConfiguration cfg, AspNetMqttServerOptionsBuilder builder)
    {
      if (UsingLocalMqttServer(cfg, out var port, out var portEncrypted))
      {
        if (port > 0)
        {
          builder.WithDefaultEndpointPort(port);
        }
        else
        {
          builder.WithoutDefaultEndpoint();
        }
        if (portEncrypted > 0)
        {
          builder.WithEncryptedEndpoint();
          builder.WithEncryptedEndpointPort(portEncrypted);
          builder.WithEncryptionSslProtocol(SslProtocols.Tls12 | SslProtocols.Tls13);
        }
      }
      else
      {
        builder.WithoutDefaultEndpoint();
      }
      if (!Socket.OSSupportsIPv6)
      {
        builder.WithDefaultEndpointBoundIPV6Address(IPAddress.None);
        builder.WithEncryptedEndpointBoundIPV6Address(IPAddress.None);
      }
      builder.WithConnectionValidator(new ConnectionValidator(cfg,
        builder.ServiceProvider.GetServices<IUserAuthorization>()));
      builder.WithApplicationMessageInterceptor(MqttLocalServerMessageForwarder.InterceptorProxy);
      // Generate client ID in order to force session cleaning. The clean session flag is ignored.
      // That is mandatory because some clients, like the Web MQTT client, don't emit the session
      // close packet if the tab is closed.
      builder.WithClientId(Guid.NewGuid().ToString());
    }

    private sealed class ConnectionValidator : IMqttServerConnectionValidator
    {
      private static readonly IPAddress HostOnlyAddress = IPAddress.Parse("192.168.56.1");
      private readonly bool _allowLocal;
      private readonly IUserAuthorization[] _users;

      public ConnectionValidator(IConfiguration configuration, IEnumerable<IUserAuthorization> users)
      {
        _allowLocal = configuration.GetValue($"{nameof(MqttClientOptions.UseLocalServer)}:{nameof(LocalMqttServerOptions.AllowLocalWithoutCredentials)}", false);
        _users = users.ToArray();
      }
      public Task ValidateConnectionAsync(MqttConnectionValidatorContext context)
      {
        if (_allowLocal)
        {
          var i = context.Endpoint.LastIndexOf(':');
          if (i > 0 && IPAddress.TryParse(context.Endpoint[ 0.. i ], out var ip) &&
            (Equals(ip, IPAddress.IPv6Loopback) || Equals(ip, IPAddress.Loopback) || Equals(ip, HostOnlyAddress)))
          {
            context.ReasonCode = MqttConnectReasonCode.Success;
            return Task.CompletedTask;
          }
        }
        var credentials = new UsernameAndPasswordCredentials(context.Username, context.Password);
        foreach (var authorization in _users)
        {
          var claims = authorization.VerifyCredentials(credentials);
          if (claims?.Any(claim => claim.Type == ClaimTypes.Role && claim.Value is AppRole.Administrator or AppRole.Operator) == true)
          {
            context.ReasonCode = MqttConnectReasonCode.Success;
            return Task.Delay(100);
          }
        }
        context.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
        return Task.Delay(100);
      }
    }
  }
}
