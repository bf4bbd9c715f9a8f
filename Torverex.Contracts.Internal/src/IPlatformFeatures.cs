using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// INetworkSettings interface describes methods, properties and events that are
	/// able to get and set SYMPL information.
	/// </summary>
	public interface IPlatformFeatures
	{
		/// <summary>
		/// Indicates whether this IPlatformFeatures implementation supports a restart operation.
		/// </summary>
		bool CanRestart { get; }

        /// <summary>
        /// Indicates whether this IPlatformFeatures implementation supports a shut-down operation.
        /// </summary>
        bool CanPowerOff { get; }

		/// <summary>
		/// Indicates whether this IPlatformFeatures implementation supports a reset operation.
		/// </summary>
		bool CanReset { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> supports triggering an update.
		/// </summary>
		bool CanTriggerUpdate { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> supports triggering a web update.
		/// </summary>
		bool CanTriggerWebUpdate { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can set system date and time.
		/// </summary>
		bool CanSetDateTime { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can perform network packet captures.
		/// </summary>
		bool CanCaptureNetworkPackets { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> has detected an error and gets visualized.
		/// </summary>
		bool IsInErrorState { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve the processor speed.
		/// </summary>
		bool CanGetProcessorSpeed { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve the processor core count.
		/// </summary>
		bool CanGetProcessorCores { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve the processor load.
		/// </summary>
		bool CanGetProcessorLoad { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve the total memory.
		/// </summary>
		bool CanGetMemoryTotal { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve the free memory.
		/// </summary>
		bool CanGetMemoryFree { get; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can retrieve performance-based score.
		/// </summary>
		bool CanGetPerformanceIndex { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPlatformFeatures"/> can access the device's run-time statistics.
        /// </summary>
        bool CanAccessDeviceStatistics { get; }

        /// <summary>
        /// Returns all network settings for all network interfaces,
        /// mapped by their network interface name.
        /// </summary>
        IReadOnlyDictionary<string, INetworkPortSettings> NetworkSettings { get; }

		/// <summary>
		/// Gets the third party licenses document path.
		/// </summary>
		string ThirdPartyLicensesDocumentPath { get; }

		/// <summary>
		/// Gets the web update target path.
		/// </summary>
		string WebUpdateTargetPath { get; }

		/// <summary>
		/// Gets the number of minutes that the device was turned on since it was first produced or clear stats event.
		/// </summary>
		uint DeviceMinutes { get; }

		/// <summary>
		/// Gets the number of minutes that the device was on while its in the warranty.
		/// </summary>
		uint DeviceDutyMinutes { get; }

        /// <summary>
        /// Gets the number of times that the device was turned on since it was first produced or clear stats event
        ///but this value is still sufficient to count power cycles.
        /// </summary>
        ushort PowerCycles { get; }

        /// <summary>
        /// Starts a power-off procedure that requires a new mechanical or physical power-on operation to resume operation.
        /// </summary>
        void PowerOff();

		/// <summary>
		/// Performs a restart procedure of this platform.
		/// </summary>
		void Restart();

		/// <summary>
		/// Performs a reset procedure of this platform.
		/// </summary>
		void Reset();

		/// <summary>
		/// Checks for update.
		/// </summary>
		/// <returns>True if an update is available, false otherwise</returns>
		bool CheckForUpdate();

		/// <summary>
		/// Triggers the update by executing the necessary (shell) commands.
		/// </summary>
		void TriggerUpdate();

        /// <summary>
        /// Starts a packet capture procedure in a new process instance.
        /// </summary>
        /// <param name="device">The device name of a physical network adapter to capture from or null.</param>
        void StartNetworkPacketCapture( string device = null );

		/// <summary>
		/// Stops a packet capture procedure.
		/// </summary>
		void StopAllNetworkPacketCaptures();

        /// <summary>
        /// Sets the date and time for this platform.
        /// </summary>
        /// <param name="dateTime">The point in time to set (in local time)</param>
        void SetDateTime( DateTime dateTime );

        /// <summary>
        /// Sets the NTP server for this platform.
        /// </summary>
        /// <param name="ntpServer">The server name, i.e. 'ntp1.tp.linkedin.com'</param>
        void SetNtpServer( string ntpServer );

        /// <summary>
        /// Synchronizes the time with the configured NTP servers (<see cref="IPlatformFeatures.SetNtpServer"/>).
        /// </summary>
        /// <returns>true if successful, false if unsuccessful</returns>
        bool SynchronizeTimeWithNtpServer();

		/// <summary>
		/// Applies the given network port settings to the platform.
		/// </summary>
		/// <param name="interfaceName">The interface name to apply settings to.</param>
		/// <param name="settings">The settings to apply. This value may be null to release network port settings.</param>
        void ApplyNetworkSettings( string interfaceName, INetworkPortSettings settings );

		/// <summary>
		/// Enables (default) or disables the visual error feedback for a gateway in error state.
		/// </summary>
		/// <param name="doVisualize">A value defining whether to visualize or stop visualization.</param>
		void VisualizeError( bool doVisualize = true );

		/// <summary>
		/// Gets the device's processor speed in MHz. Uses the first detected system processor without taking multiple CPUs into account.
		/// </summary>
		/// <returns>The device's CPU speed in MHz</returns>
		uint GetProcessorSpeedMHz();

		/// <summary>
		/// Gets the device's processor load in percent without taking multiple CPUs into account.
		/// </summary>
		/// <returns>The device's CPU load in percent</returns>
		uint GetProcessorLoad();

		/// <summary>
		/// Gets the number of processor cores in the device.
		/// </summary>
		/// <returns>The number of processor cores in the device</returns>
		uint GetProcessorCores();

		/// <summary>
		/// Gets the device's total physical memory in MiB.
		/// </summary>
		/// <returns>The total physical memory in MiB.</returns>
		uint GetTotalMemory();

		/// <summary>
		/// Gets the device's total free physical memory in MiB.
		/// </summary>
		/// <returns>The total free physical memory in MiB.</returns>
		uint GetFreeMemory();

		/// <summary>
		/// Gets a performance-based score on the host's performance, higher value = higher performance (platform-dependent).
		/// </summary>
		/// <returns>The performance-based score, higher value correspondents to higher performance.</returns>
		uint GetPerformanceIndex();
	}
}
