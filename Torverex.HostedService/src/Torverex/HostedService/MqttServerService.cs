/*
 * Hosts an optional MQTT broker. The two static Configure delegates register the broker's
 * services. The standalone one adds a plain TCP adapter only when a TCP port is set and the web
 * server is off. The WebSocket one also adds a WebSocket adapter, and both apply the same endpoint
 * options from configuration. The hosted service only handles TLS: it gives the broker the current
 * certificate, logs the active ports, and restarts the broker when the certificate changes between
 * StartAsync and StopAsync. With no broker or options registered, it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.HostedService.Properties;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet.AspNetCore;
using MQTTnet.Certificates;
using MQTTnet.Implementations;
using MQTTnet.Server;
using MQTTnet.Server.Internal.Adapter;

namespace Torverex.HostedService {
  [HostedService]
  internal sealed class MqttServerService : IHostedService {
    private readonly ILogger _logger;
    private readonly MqttServer? _mqttServer;
    private readonly MqttServerOptions? _serverOptions;

    public MqttServerService(IConfiguration configuration, ILoggerFactory loggerFactory, IInstanceInformationProvider dataProvider, IEnumerable<MqttServer> mqttServer, IEnumerable<MqttServerOptions> serverOptions) {
      this._logger = loggerFactory.CreateLogger(Resources.Mqtt_Logger);
      // Injected as enumerables so the service can still be built when no broker was registered;
      // FirstOrDefault then yields null.
      this._mqttServer = mqttServer.FirstOrDefault();
      this._serverOptions = serverOptions.FirstOrDefault();
      
      if ((this._mqttServer != null) && (this._serverOptions != null)) {
        CustomCertificateProvider.Initialize(dataProvider);  // Need to initialize it here because it will be used later
        // The TLS endpoint reads its certificate through this provider, so the provider is
        // replaced as a whole whenever the certificate changes.
        this._serverOptions.TlsEndpointOptions.CertificateProvider = new X509CertificateProvider(CustomCertificateProvider.CurrentCertificate);

        this._logger.LogInformation("MQTTNet {version}", typeof(MqttServer).Assembly.GetName().Version);
        // A disabled endpoint prints the MqttPortNone resource text instead of a port. The last
        // value is the WebServer:IsEnabled flag.
        this._logger.LogInformation(Resources.MqttUsingLocalServer, (!this._serverOptions.DefaultEndpointOptions.IsEnabled ? Resources.MqttPortNone : this._serverOptions.DefaultEndpointOptions.Port.ToString()), (!this._serverOptions.TlsEndpointOptions.IsEnabled ? Resources.MqttPortNone : this._serverOptions.TlsEndpointOptions.Port.ToString()), AreWebSocketsEnabled(configuration));
      }
    }

    public Task StartAsync(CancellationToken cancellationToken) {
      if ((this._mqttServer != null) && (this._serverOptions != null)) {
        CustomCertificateProvider.CurrentCertificateChanged += this.HandleCurrentCertificateChanged;
      }

      return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken cancellationToken) {
      // Removing a handler that StartAsync never added has no effect, so this is fine when no
      // broker exists.
      CustomCertificateProvider.CurrentCertificateChanged -= this.HandleCurrentCertificateChanged;
      
      return Task.CompletedTask;
    }

    /// <summary>
    /// The broker is stopped before the provider is swapped and started again afterwards, so the
    /// restarted TLS endpoint uses the new certificate.
    /// </summary>
    private async void HandleCurrentCertificateChanged(object? sender, EventArgs e) {
      this._logger.LogInformation(Resources.MqttRestartingWithNewCertificate);

      await this._mqttServer!.StopAsync();

      this._serverOptions!.TlsEndpointOptions.CertificateProvider = new X509CertificateProvider(CustomCertificateProvider.CurrentCertificate);
      
			await this._mqttServer!.StartAsync();
    }

    private static bool IsTcpServerEnabled(IConfiguration configuration, out int unencryptedMqttTcpPort, out int encryptedMqttTcpPort) {
      // A missing or zero value reads as 0 and disables that endpoint. Example: WithUnencryptedTcp
      // 1883 with WithEncryptedTcp 0 gives only the plain endpoint.
      unencryptedMqttTcpPort = configuration.GetValue<int>("Mqtt" + ConfigurationPath.KeyDelimiter + "LocalBroker" + ConfigurationPath.KeyDelimiter + "WithUnencryptedTcp");
      encryptedMqttTcpPort = configuration.GetValue<int>("Mqtt" + ConfigurationPath.KeyDelimiter + "LocalBroker" + ConfigurationPath.KeyDelimiter + "WithEncryptedTcp");

      return (unencryptedMqttTcpPort > 0) || (encryptedMqttTcpPort > 0);
    }
    private static bool AreWebSocketsEnabled(IConfiguration configuration) {
      return configuration.GetValue<bool>("WebServer" + ConfigurationPath.KeyDelimiter + "IsEnabled");
    }

    private static void AddCommonMqttServerOptions(IConfiguration configuration, AspNetMqttServerOptionsBuilder serverOptionsBuilder) {
      // Example: unencrypted 0 with encrypted 8883 disables the default endpoint and enables TLS
      // only on 8883. With both at 0, the default endpoint is disabled and no encrypted endpoint
      // is requested.
      if (IsTcpServerEnabled(configuration, out int unencryptedMqttTcpPort, out int encryptedMqttTcpPort)) {
        if (unencryptedMqttTcpPort > 0) {
          serverOptionsBuilder.WithDefaultEndpoint();
          serverOptionsBuilder.WithDefaultEndpointPort(unencryptedMqttTcpPort);
				} else {
          serverOptionsBuilder.WithoutDefaultEndpoint();
				}  

        if (encryptedMqttTcpPort > 0) {
          serverOptionsBuilder.WithEncryptedEndpoint();
          serverOptionsBuilder.WithEncryptedEndpointPort(encryptedMqttTcpPort);

          // Using the lowest common denominator for interoperability
          serverOptionsBuilder.WithEncryptionSslProtocol(SslProtocols.Tls12 | SslProtocols.Tls13);
        }
      } else {
        serverOptionsBuilder.WithoutDefaultEndpoint();
			}

      if (!Socket.OSSupportsIPv6) {
				// https://github.com/dotnet/runtime/issues/16035: Not all devices, OSs and VM's support IPV6 and can lead to exceptions.
				serverOptionsBuilder.WithDefaultEndpointBoundIPV6Address(IPAddress.None);
				serverOptionsBuilder.WithEncryptedEndpointBoundIPV6Address(IPAddress.None);
			}
    }

    // Standalone, no WebSockets for MQTT
    internal static readonly Action<HostBuilderContext, IServiceCollection> ConfigureStandalone = static (context, services) => {
      // Registers nothing when TCP is off or the web server is on, so the hosted service later
      // finds no MqttServer and stays idle.
      if (IsTcpServerEnabled(context.Configuration, out int unencryptedMqttTcpPort, out int encryptedMqttTcpPort) && !AreWebSocketsEnabled(context.Configuration)) {
        services.AddSingleton<MqttTcpServerAdapter>();
				// The adapter is registered as itself and resolved again for the interface, so
				// both resolve to the one singleton whose flag is set here.
				services.AddSingleton<MQTTnet.Server.IMqttServerAdapter>(static s => {
					MqttTcpServerAdapter result = s.GetRequiredService<MqttTcpServerAdapter>();
					result.TreatSocketOpeningErrorAsWarning = true; // https://github.com/dotnet/runtime/issues/16035: Not all devices, OSs and VM's support IPV6 and can lead to exceptions

					return result;
				});

        services.AddHostedMqttServerWithServices(mqttOptions => AddCommonMqttServerOptions(context.Configuration, mqttOptions));
			} else {
        // If TCP is not enabled, but somebody calls us anyway, then we will simply take the defaults and have 'no' MQTT server.
      }
		};

    // If WebSockets are enabled, the ASP.NET server will take care of MQTT as well.
		internal static readonly Action<IConfiguration, IServiceCollection> ConfigureWithWebsockets = static (configuration, services) => {
      if (IsTcpServerEnabled(configuration, out int unencryptedMqttTcpPort, out int encryptedMqttTcpPort)) {
        services.AddSingleton<MqttTcpServerAdapter>();
        services.AddSingleton<MQTTnet.Server.IMqttServerAdapter>(static s => {
          MqttTcpServerAdapter result = s.GetRequiredService<MqttTcpServerAdapter>();
          result.TreatSocketOpeningErrorAsWarning = true;  // https://github.com/dotnet/runtime/issues/16035: Not all devices, OSs and VM's support IPV6 and can lead to exceptions
          
          return result;
        });
			}

      // The WebSocket adapter is added whatever the TCP settings are. With both TCP ports at 0,
      // the broker still serves WebSocket clients through the web server while
      // AddCommonMqttServerOptions disables the default endpoint.
      services.AddMqttWebSocketServerAdapter();

      services.AddHostedMqttServerWithServices(mqttOptions => AddCommonMqttServerOptions(configuration, mqttOptions));
    };
	}
}
