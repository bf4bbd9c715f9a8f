/*
 * Publishes instance and host information to an MQTT broker on a 5-second timer while the service
 * runs. The constructor builds the unchanging messages once. Each tick sends status, host name and
 * those messages at most about once a minute, then sends current CPU load, uptime, RAM and disk
 * usage. StartAsync and StopAsync start and stop the timer. Pause and Continue only toggle the
 * flag that picks the Online or Offline status.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Hosting;
using MQTTnet;

namespace InstanceMonitoring
{
    [HostedService]
    internal sealed class InstanceInfoPublisher : IInterruptibleHostedService, IDisposable
    {
        private readonly IInstanceInformationProvider instanceInfo;
        private readonly IMqttAccessor mqtt;
        private readonly ISystemInformationProvider systemInfo;
        private readonly MqttApplicationMessage[] m_Messages;
        private readonly System.Timers.Timer timer;

        /// <summary>
        /// Set by StartAsync and Continue and cleared by StopAsync and Pause; it does not stop
        /// ticks, it only selects the "Online" or "Offline" status payload.
        /// </summary>
        private bool timerRunning;
        /// <summary>
        /// Holds the clock reading, in microseconds, of the last full update; it starts at 0, so
        /// the first full update waits for a tick where the clock exceeds 60,000,000 and the broker
        /// is available.
        /// </summary>
        private long nextFullUpdateTimestamp;

        public InstanceInfoPublisher(IMqttAccessor mqtt, IInstanceInformationProvider instanceInfo, ISystemInformationProvider systemInfo)
        {
            this.mqtt = mqtt;
            this.instanceInfo = instanceInfo;
            this.systemInfo = systemInfo;

            this.m_Messages = new MqttApplicationMessage[]
            {
                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "Type")
                .WithPayload(instanceInfo.InstanceType)
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "Ver")
                .WithPayload(instanceInfo.InstanceVersion.ToString(3))
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "OsName")
                .WithPayload(systemInfo.SystemDescription)
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "CpuName")
                .WithPayload(systemInfo.CpuModelName)
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "CpuCores")
                .WithPayload(systemInfo.CpuCores.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "CpuSpeed")
                .WithPayload(systemInfo.CpuSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture) + "Mhz")
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "RAMTotal")
                .WithPayload(systemInfo.MemoryTotal.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build(),

                new MqttApplicationMessageBuilder()
                .WithTopic(mqtt.InstanceInformationTopic + "DiskTotal")
                .WithPayload(systemInfo.DiskSpaceTotal.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build()
            };

            // AutoReset makes Elapsed fire every 5000 ms until stopped, on a thread-pool thread
            // separate from the hosted-service calls.
            this.timer = new System.Timers.Timer(5000.0) { AutoReset = true };
            this.timer.Elapsed += this.Timer_Elapsed;
        }

        public void Dispose()
        {
            this.timer.Dispose();
        }

        /// <summary>
        /// The flag is set before the timer starts, so the first tick already reports Online.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            this.timerRunning = true;
            this.timer.Start();

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            this.timer.Stop();
            this.timerRunning = false;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The timer keeps running, so usage values are still published and the next full update
        /// reports "Offline".
        /// </summary>
        public void Pause()
        {
            this.timerRunning = false;
        }

        public void Continue()
        {
            this.timerRunning = true;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var current = HighResolutionCounter.ClockMicroseconds;

            // 60,000,000 microseconds is 60 seconds; with 5-second ticks the gap must exceed that,
            // so a full update typically goes out every 13th tick (65 s). While IsAvailable is not
            // true the timestamp is left unchanged and the full update is retried on each later
            // tick.
            if ((current - this.nextFullUpdateTimestamp) > 60000000L && this.mqtt.IsAvailable == true)
            {
                string online = this.timerRunning ? "Online" : "Offline";

                // Status and host name are rebuilt on each full update because the flag and
                // instance name can differ from construction time.
                this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "Status")
                .WithPayload(online)
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);

                this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "Hostname")
                .WithPayload(this.instanceInfo.InstanceName)
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);

                for (int i = 0; i < this.m_Messages.Length; i++)
                {
                    this.mqtt.PublishAsync(m_Messages[i], CancellationToken.None);
                }

                // Recorded only after a full update, which restarts the 60-second gap.
                this.nextFullUpdateTimestamp = current;
            }

            // These four usage messages are sent on every tick regardless of IsAvailable; numbers
            // use the invariant culture so the decimal separator does not depend on the host
            // locale.
            this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "CPULoad")
                .WithPayload(this.systemInfo.CpuLoad.ToString(CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);

            this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "Uptime")
                .WithPayload(this.systemInfo.Uptime.ToString())
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);

            this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "RAMUsed")
                .WithPayload(this.systemInfo.MemoryUsed.ToString(CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);

            this.mqtt.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(this.mqtt.InstanceInformationTopic + "DiskUsed")
                .WithPayload(this.systemInfo.DiskSpaceUsed.ToString(CultureInfo.InvariantCulture))
                .WithAtLeastOnceQoS()
                .Build(), CancellationToken.None);
        }
    }
}
