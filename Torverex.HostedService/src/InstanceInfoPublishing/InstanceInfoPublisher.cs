/*
 * Publishes this instance's identity and host metrics to MQTT topics under the accessor's
 * instance-information prefix, driven by a 5-second timer. Descriptors such as type, version, CPU,
 * memory and disk capacity are built once in the constructor. On a tick, those descriptors,
 * together with the state and name, are republished at most once per 60 seconds and only while the
 * accessor is available. CPU load, uptime, memory use and disk use are sent on every tick
 * regardless. StartAsync and StopAsync control the timer, while Pause and Continue only flip the
 * flag that picks RUNNING or SHUTDOWN in the state message.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Hosting;
using MQTTnet;
using Timer=System.Timers.Timer;

namespace InstanceInfoPublishing
{
[HostedService]
internal sealed class InstanceInfoPublisher : IInterruptibleHostedService
{
	#region Fields
	private readonly IInstanceInformationProvider _instanceInfo;
	private readonly IMqttAccessor _accessor;
	private readonly ISystemInformationProvider _systemInfo;
	private readonly Timer _timer;
	/// <summary>
	/// Payloads are read once here, so changes to these values after construction are not
	/// published.
	/// </summary>
	private readonly MqttApplicationMessage[] _messages;
	private bool _isRunning  = false;
	/// <summary>
	/// Microsecond time of the last full publish; starting at zero, the first full publish waits
	/// until the counter reads more than 60,000,000.
	/// </summary>
	private Int64  _lastMessage = 0;
	#endregion

	#region Constructor
	public InstanceInfoPublisher(IMqttAccessor accessor, IInstanceInformationProvider instanceInfo, ISystemInformationProvider systemInfo)
	{
		_accessor = accessor;
		_instanceInfo = instanceInfo;
		_systemInfo = systemInfo;
		// ToString(3) yields major.minor.build, such as 2.1.5, and needs the version to define a
		// build part. Invariant culture keeps numeric payloads free of locale-specific separators.
		_messages = new MqttApplicationMessage[] {
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "instance-type")
				.WithPayload(_instanceInfo.InstanceType)
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "instance-version")
				.WithPayload(_instanceInfo.InstanceVersion.ToString(3))
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "system-descriptor")
				.WithPayload(_systemInfo.SystemDescription)
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "cpu-model")
				.WithPayload(_systemInfo.CpuModelName)
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "cpu-cores")
				.WithPayload(_systemInfo.CpuCores.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "cpu-clock")
				.WithPayload($"{_systemInfo.CpuSpeed.ToString(CultureInfo.InvariantCulture)}MHz")
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "memory-capacity")
				.WithPayload(_systemInfo.MemoryTotal.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build(),
			new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "disk-capacity")
				.WithPayload(_systemInfo.DiskSpaceTotal.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build()
		};
		// Auto-reset makes the timer fire every 5 seconds until it is stopped, not just once.
		_timer = new Timer(5000) {
			AutoReset = true
		};
		_timer.Elapsed += this.OnTimerElapsed;
	}
	#endregion

	#region Implementation of IDisposable
	public void Dispose()
	{
		_timer.Dispose();
	}
	#endregion

	#region Implementation of IInterruptibleHostedService
	public Task StartAsync(CancellationToken cancellationToken)
	{
		_isRunning = true;
		_timer.Start();
		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		_timer.Stop();
		_isRunning = false;
		return Task.CompletedTask;
	}

	/// <summary>
	/// The timer keeps running, so metrics continue and the state topic reports SHUTDOWN until
	/// Continue is called.
	/// </summary>
	public void Pause()
	{
		_isRunning = false;
	}

	public void Continue()
	{
		_isRunning = true;
	}
	#endregion

	#region Implementation details
	private void OnTimerElapsed(object? sender, System.Timers.ElapsedEventArgs args)
	{
		// 60,000,000 microseconds is 60 seconds, so with a 5-second timer the full set goes out
		// roughly every twelfth tick.
		Int64 now = HighResolutionCounter.ClockMicroseconds;
		if (now - _lastMessage > 60000000 && _accessor.IsAvailable)
		{
			string message = _isRunning ? "RUNNING" : "SHUTDOWN";
			_accessor.PublishAsync(new MqttApplicationMessageBuilder()
					.WithTopic(_accessor.InstanceInformationTopic + "instance-state")
					.WithPayload(message)
					.WithAtLeastOnceQoS()
					.Build()
			);
			_accessor.PublishAsync(new MqttApplicationMessageBuilder()
					.WithTopic(_accessor.InstanceInformationTopic + "instance-name")
					.WithPayload(_instanceInfo.InstanceName)
					.WithAtLeastOnceQoS()
					.Build()
			);
			foreach (var m in _messages)
			#pragma warning disable 4014
				_accessor.PublishAsync(m);
			#pragma warning restore 4014
			// The stamp is set after the publishes are started, not when they succeed, so a failed
			// delivery waits the full 60 seconds before it is retried.
			_lastMessage = now;
		}
		// These metrics are sent on every tick, without the IsAvailable check that guards the
		// block above.
		_accessor.PublishAsync(new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "cpu-load")
				.WithPayload(_systemInfo.CpuLoad.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build()
		);
		_accessor.PublishAsync(new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "uptime")
				.WithPayload(_systemInfo.Uptime.ToString())
				.WithAtLeastOnceQoS()
				.Build()
		);
		_accessor.PublishAsync(new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "memory-used")
				.WithPayload(_systemInfo.MemoryUsed.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build()
		);
		_accessor.PublishAsync(new MqttApplicationMessageBuilder()
				.WithTopic(_accessor.InstanceInformationTopic + "disk-used")
				.WithPayload(_systemInfo.DiskSpaceUsed.ToString(CultureInfo.InvariantCulture))
				.WithAtLeastOnceQoS()
				.Build()
		);
	}
	#endregion
}
}
