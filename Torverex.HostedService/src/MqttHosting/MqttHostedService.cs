using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cipwwtkw1Ogb8HYSRu6;
using Torverex.Fundamentals.Information;
using Torverex.HostedService.Properties;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet.AspNetCore.Extensions;
using CertificateProvider = MQTTnet.Certificates.X509CertificateProvider;

namespace MqttHosting;

[Torverex.Fundamentals.DependencyInjection.HostedService]
sealed class MqttHostedService : IHostedService
{
  internal static readonly Action<HostBuilderContext, IServiceCollection> ConfigureHostAction;

  internal static readonly Action<IConfiguration, IServiceCollection> ConfigureServicesAction;

  readonly ILogger logger;

  readonly MQTTnet.Server.IMqttServer mqttServer;

  readonly MQTTnet.Server.IMqttServerOptions mqttServerOptions;

  public MqttHostedService(IConfiguration configuration, ILoggerFactory loggerFactory, IInstanceInformationProvider instanceInformationProvider, IEnumerable<MQTTnet.Server.IMqttServer> servers, IEnumerable<MQTTnet.Server.IMqttServerOptions> serverOptions)
  {
    logger = loggerFactory.CreateLogger(Resources.Mqtt_Logger);
    mqttServer = servers.FirstOrDefault();
    mqttServerOptions = serverOptions.FirstOrDefault();
    if (mqttServer != null && mqttServerOptions != null)
    {
      CertificateService.gcO04tQmT2(instanceInformationProvider);
      mqttServerOptions.TlsEndpointOptions.CertificateProvider = new CertificateProvider(CertificateService.dNs03WaUyu());
      logger.LogInformation(Resources.MqttUsingLocalServer, mqttServerOptions.DefaultEndpointOptions.IsEnabled ? mqttServerOptions.DefaultEndpointOptions.Port.ToString() : Resources.MqttPortNone, mqttServerOptions.TlsEndpointOptions.IsEnabled ? mqttServerOptions.TlsEndpointOptions.Port.ToString() : Resources.MqttPortNone, AcceptsLocalAndNetworkConnections(configuration));
    }
  }

  public Task StartAsync(CancellationToken cancellationToken)
  {
    if (mqttServer != null && mqttServerOptions != null)
      CertificateService.bK30CNnBMx(OnCertificateChanged);
    return Task.CompletedTask;
  }

  public Task StopAsync(CancellationToken cancellationToken)
  {
    CertificateService.sHB0xKw0EX(OnCertificateChanged);
    return Task.CompletedTask;
  }

  async void OnCertificateChanged(object sender, EventArgs e)
  {
    logger.LogInformation(Resources.MqttRestartingWithNewCertificate);
    await mqttServer.StopAsync();
    mqttServerOptions.TlsEndpointOptions.CertificateProvider = new CertificateProvider(CertificateService.dNs03WaUyu());
    await mqttServer.StartAsync(mqttServerOptions);
  }

  static bool TryGetTcpPorts(IConfiguration configuration, out int port, out int securePort)
  {
    port = configuration.GetValue<int>("DistributedData:Tcp:Port", 0);
    securePort = configuration.GetValue<int>("DistributedData:Tcp:SecurePort", 0);
    return port > 0 || securePort > 0;
  }

  static bool AcceptsLocalAndNetworkConnections(IConfiguration configuration) => configuration.GetValue<bool>("DistributedData:LocalServer:AcceptLocalAndNetworkConnections", false);

  static void ConfigureMqttOptions(IConfiguration configuration, MQTTnet.AspNetCore.AspNetMqttServerOptionsBuilder builder)
  {
    if (TryGetTcpPorts(configuration, out var port, out var securePort))
    {
      if (port > 0)
        builder.WithDefaultEndpointPort(port);
      else
        builder.WithoutDefaultEndpoint();
      if (securePort > 0)
      {
        builder.WithEncryptedEndpoint();
        builder.WithEncryptedEndpointPort(securePort);
        builder.WithEncryptionSslProtocol(System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13);
      }
    }
    else
      builder.WithoutDefaultEndpoint();
    if (!System.Net.Sockets.Socket.OSSupportsIPv6)
    {
      builder.WithDefaultEndpointBoundIPV6Address(System.Net.IPAddress.None);
      builder.WithEncryptedEndpointBoundIPV6Address(System.Net.IPAddress.None);
    }
    builder.WithConnectionValidator(new ConnectionValidator(configuration, builder.ServiceProvider.GetServices<Torverex.Fundamentals.UserManagement.IUserAuthorization>()));
    builder.WithApplicationMessageInterceptor(Torverex.DistributedData.NetCore.MqttLocalServerMessageForwarder.InterceptorProxy);
    builder.WithClientId(Guid.NewGuid().ToString("D"));
  }

  sealed class ConnectionValidator : MQTTnet.Server.IMqttServerConnectionValidator
  {
    static readonly System.Net.IPAddress HostGatewayAddress;

    readonly bool trustLocalConnections;

    readonly Torverex.Fundamentals.UserManagement.IUserAuthorization[] userAuthorizations;

    public ConnectionValidator(IConfiguration configuration, IEnumerable<Torverex.Fundamentals.UserManagement.IUserAuthorization> authorizations)
    {
      trustLocalConnections = configuration.GetValue<bool>("DistributedData:LocalServer:TrustLocalConnections", false);
      userAuthorizations = authorizations.ToArray();
    }

    public Task ValidateConnectionAsync(MQTTnet.Server.MqttConnectionValidatorContext context)
    {
      if (trustLocalConnections)
      {
        var separatorIndex = context.Endpoint.LastIndexOf(':');
        if (separatorIndex > 0 && System.Net.IPAddress.TryParse(context.Endpoint.Substring(0, separatorIndex), out var address) && (Equals(address, System.Net.IPAddress.IPv6Loopback) || Equals(address, System.Net.IPAddress.Loopback) || Equals(address, HostGatewayAddress)))
        {
          context.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.Success;
          return Task.CompletedTask;
        }
      }
      var credentials = new Torverex.Fundamentals.UserManagement.UsernameAndPasswordCredentials(context.Username, context.Password);
      for (var index = 0; index < userAuthorizations.Length; index++)
      {
        var claims = userAuthorizations[index].VerifyCredentials(credentials);
        if (claims != null && claims.Any(static claim => claim.Type == JwtClaimTypes.Role && claim.Value is Torverex.Fundamentals.UserManagement.UserRoleNames.DistributedDataPublisher or Torverex.Fundamentals.UserManagement.UserRoleNames.Administrator))
        {
          context.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.Success;
          return Task.Delay(100);
        }
      }
      context.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.NotAuthorized;
      return Task.Delay(100);
    }

    static ConnectionValidator() => HostGatewayAddress = System.Net.IPAddress.Parse("172.255.255.1");
  }

  static MqttHostedService()
  {
    ConfigureHostAction = (context, services) =>
    {
      if (TryGetTcpPorts(context.Configuration, out _, out _) && !AcceptsLocalAndNetworkConnections(context.Configuration))
      {
        services.AddSingleton<MQTTnet.Implementations.MqttTcpServerAdapter>();
        services.AddSingleton<MQTTnet.Adapter.IMqttServerAdapter>(static s => { var adapter = s.GetRequiredService<MQTTnet.Implementations.MqttTcpServerAdapter>(); adapter.TreatSocketOpeningErrorAsWarning = true; return adapter; });
        services.AddHostedMqttServerWithServices(mqttOptions => ConfigureMqttOptions(context.Configuration, mqttOptions));
      }
    };
    ConfigureServicesAction = (configuration, services) =>
    {
      if (TryGetTcpPorts(configuration, out _, out _))
      {
        services.AddSingleton<MQTTnet.Implementations.MqttTcpServerAdapter>();
        services.AddSingleton<MQTTnet.Adapter.IMqttServerAdapter>(static s => { var adapter = s.GetRequiredService<MQTTnet.Implementations.MqttTcpServerAdapter>(); adapter.TreatSocketOpeningErrorAsWarning = true; return adapter; });
      }
      services.AddMqttWebSocketServerAdapter();
      services.AddHostedMqttServerWithServices(mqttOptions => ConfigureMqttOptions(configuration, mqttOptions));
    };
  }
}
