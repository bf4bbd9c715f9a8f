using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Configuration;
using MQTTnet;
using MQTTnet.Protocol;
using System.Timers;

namespace InstanceMonitoring {
    [HostedService]
    internal sealed class InstanceInfoPublisher : IInterruptibleHostedService {
        private readonly IInstanceInformationProvider informationProvider;
        private readonly IMqttAccessor mqttAccessor;
        private readonly IHistoricalDataAccessor historicalDataAccessor;
        private readonly ISystemInformationProvider systemInformationProvider;
        private readonly System.Timers.Timer timer;
        private readonly MqttApplicationMessage[] infrequentlyUpdatedMessages;
        private readonly string cpuLoadDataPointName;
        private readonly string memoryUsageDataPointName;
        private bool running;
        private long lastInfrequentUpdate;

        public InstanceInfoPublisher(IMqttAccessor mqtt, IHistoricalDataAccessor da, IInstanceInformationProvider ip, ISystemInformationProvider sp) {
            timer = new System.Timers.Timer(5000) { AutoReset = true };
            mqttAccessor = mqtt;
            historicalDataAccessor = da;
            informationProvider = ip;
            systemInformationProvider = sp;

            infrequentlyUpdatedMessages = new[]{
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_id")
                                                       .WithPayload(informationProvider.InstanceType)
                                                       .WithAtLeastOnceQoS()
                                                       .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_v")
                                                       .WithPayload(informationProvider.InstanceVersion.ToString(3))
                                                       .WithAtLeastOnceQoS()
                                                       .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_os")
                                                        .WithPayload(systemInformationProvider.SystemDescription)
                                                        .WithAtLeastOnceQoS()
                                                        .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_cm")
                                                        .WithPayload(systemInformationProvider.CpuModelName)
                                                        .WithAtLeastOnceQoS()
                                                        .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_cc")
                                                        .WithPayload(systemInformationProvider.CpuCores.ToString(CultureInfo.InvariantCulture))
                                                        .WithAtLeastOnceQoS()
                                                        .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_cs")
                                                        .WithPayload(systemInformationProvider.CpuSpeed.ToString(CultureInfo.InvariantCulture) + " MHz")
                                                        .WithAtLeastOnceQoS()
                                                        .Build(),
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_mt")
                                                        .WithPayload(systemInformationProvider.MemoryTotal.ToString(CultureInfo.InvariantCulture))
                                                        .WithAtLeastOnceQoS()
                                                        .Build()
                ,
                    new MqttApplicationMessageBuilder().WithTopic($"{mqttAccessor.InstanceInformationTopic}/o_dt")
                                                        .WithPayload(systemInformationProvider.DiskSpaceTotal.ToString(CultureInfo.InvariantCulture))
                                                        .WithAtLeastOnceQoS()
                                                        .Build()
                ,
            };

            cpuLoadDataPointName = string.Format("o_cl:{0}:{1}", informationProvider.InstanceId,
                                                 informationProvider.InstanceType.Replace("OpenCRISP", string.Empty)
                                                                    .Replace("HostedService", string.Empty)
            );

            memoryUsageDataPointName = string.Format("o_mu:{0}:{1}", informationProvider.InstanceId,
                                                     informationProvider.InstanceType.Replace("OpenCRISP", string.Empty)
                                                                        .Replace("HostedService", string.Empty)
            );

            timer.Elapsed += PublishCallback;
        }

        public void Dispose() {
            timer.Dispose();
        }

        public Task StartAsync(CancellationToken cancellationToken) {
            running = true;
            timer.Start();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) {
            timer.Stop();
            running = false;
            return Task.CompletedTask;
        }

        public void Pause() {
            running = false;
        }

        public void Continue() {
            running = true;
        }

        void PublishCallback(object sender, ElapsedEventArgs e) {
            var clock = HighResolutionCounter.ClockMicroseconds;

            if ((clock - lastInfrequentUpdate > 60000000) && mqttAccessor.IsAvailable) {
                var runningMessageText = running ? "Running" : "Not_Started";
                var runningMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_st")
                                                                        .WithPayload(runningMessageText)
                                                                        .WithAtLeastOnceQoS()
                                                                        .Build();

                var instanceNameMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_in")
                                                                             .WithPayload(informationProvider.InstanceName)
                                                                             .WithAtLeastOnceQoS()
                                                                             .Build();

                _ = mqttAccessor.PublishAsync(runningMessage, CancellationToken.None);
                _ = mqttAccessor.PublishAsync(instanceNameMessage, CancellationToken.None);

                for (int i = 0; i < infrequentlyUpdatedMessages.Length; ++i) {
                    _ = mqttAccessor.PublishAsync(infrequentlyUpdatedMessages[i], CancellationToken.None);
                }

                lastInfrequentUpdate = clock;
            }

            var cpuMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_cl")
                                                                .WithPayload(systemInformationProvider.CpuLoad.ToString(CultureInfo.InvariantCulture))
                                                                .WithAtLeastOnceQoS()
                                                                .Build();

            var uptimeMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_ut")
                                                                   .WithPayload(systemInformationProvider.Uptime.ToString())
                                                                   .WithAtLeastOnceQoS()
                                                                   .Build();

            var memoryMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_mu")
                                                                   .WithPayload(systemInformationProvider.MemoryUsed.ToString(CultureInfo.InvariantCulture))
                                                                   .WithAtLeastOnceQoS()
                                                                   .Build();

            var diskMessage = new MqttApplicationMessageBuilder().WithTopic(mqttAccessor.InstanceInformationTopic + "/o_du")
                                                                 .WithPayload(systemInformationProvider.DiskSpaceUsed.ToString(CultureInfo.InvariantCulture))
                                                                 .WithAtLeastOnceQoS()
                                                                 .Build();

            _ = mqttAccessor.PublishAsync(cpuMessage, CancellationToken.None);
            _ = mqttAccessor.PublishAsync(uptimeMessage, CancellationToken.None);
            _ = mqttAccessor.PublishAsync(memoryMessage, CancellationToken.None);
            _ = mqttAccessor.PublishAsync(diskMessage, CancellationToken.None);

            historicalDataAccessor.WriteCustomDataPoint(cpuLoadDataPointName, systemInformationProvider.CpuLoad);
            historicalDataAccessor.WriteCustomDataPoint(memoryUsageDataPointName, systemInformationProvider.MemoryUsed);
        }
    }
}
