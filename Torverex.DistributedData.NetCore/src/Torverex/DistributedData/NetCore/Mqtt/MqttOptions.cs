/*
 * Option groups for the "Mqtt" configuration section, which has the same name as Position. There
 * are three optional groups: a remote broker connection, local broker listeners and a WebSocket
 * route, and live data publishing.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore.Mqtt;

[OptionBinding("Mqtt")]
public sealed class MqttOptions
{
    public const string Position = "Mqtt";

    public RemoteBrokerOptions? RemoteBroker { get; set; }

    public LocalBrokerOptions? LocalBroker { get; set; }

    public LiveDataOptions? LiveData { get; set; }

    public sealed class RemoteBrokerOptions
    {
        public bool Enabled { get; set; }

        public string? Host { get; set; }

        public int? TcpPort { get; set; }

        public bool UseTls { get; set; }

        public bool UseWebSockets { get; set; }

        /// <summary>
        /// Defaults to 30 seconds when no value is configured.
        /// </summary>
        public int ConnectionTimeoutSeconds { get; set; } = 30;

        public string? UserName { get; set; }

        public string? Password { get; set; }

        public bool IgnoreInvalidServerCertificates { get; set; }

        /// <summary>
        /// Compares every connection field, including Password and ConnectionTimeoutSeconds, but
        /// not Enabled, so two instances that differ only in Enabled count as equal. Two nulls are
        /// equal; a single null is not.
        /// </summary>
        public static bool Equals(RemoteBrokerOptions? x, RemoteBrokerOptions? y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null)
            {
                return false;
            }

            if (y == null)
            {
                return false;
            }

            if (x.GetType() != y.GetType())
            {
                return false;
            }

            return x.Host == y.Host && x.TcpPort == y.TcpPort && x.UseTls == y.UseTls && x.UseWebSockets == y.UseWebSockets && x.UserName == y.UserName &&
                   x.Password == y.Password && x.IgnoreInvalidServerCertificates == y.IgnoreInvalidServerCertificates && x.ConnectionTimeoutSeconds == y.ConnectionTimeoutSeconds;
        }
    }

    public sealed class LocalBrokerOptions
    {
        public int? WithUnencryptedTcp { get; set; }

        public int? WithEncryptedTcp { get; set; }

        public string? WebSocketRoute { get; set; }

        public int? KeepAliveInterval { get; set; }
    }

    public sealed class LiveDataOptions
    {
        public bool PublishServiceStatus { get; set; }
    }
}
