/*
 * Presents system status to the web API as a read-only view over another ISystemInformation. Every
 * property is getter-only and marked read-only. Each read goes straight to the wrapped object, so
 * values such as frame rate, CPU load or uptime are read at the moment of access rather than taken
 * as a snapshot.
 */
using System;
using System.ComponentModel;

using Torverex.Contracts;

namespace SympholightWebApi.Entities
{
	public class SystemInformation : ISystemInformation
	{
		private readonly ISystemInformation _systemInformation;

		public SystemInformation(ISystemInformation systemInformation)
		{
			// Rejects null at construction so the forwarding getters always have a source to read.
			if (systemInformation == null)
			{
				throw new ArgumentNullException(nameof(systemInformation));
			}

			_systemInformation = systemInformation;
		}

		[ReadOnly(true)]
		public string Name => _systemInformation.Name;

		[ReadOnly(true)]
		public string HardwareDescription => _systemInformation.HardwareDescription;

		[ReadOnly(true)]
		public string SystemVersion => _systemInformation.SystemVersion;

		[ReadOnly(true)]
		public float EngineFps => _systemInformation.EngineFps;

		[ReadOnly(true)]
		public long LatePacketsCount => _systemInformation.LatePacketsCount;

		[ReadOnly(true)]
		public double? CpuLoad => _systemInformation.CpuLoad;

		[ReadOnly(true)]
		public double? MemoryUsage => _systemInformation.MemoryUsage;

		[ReadOnly(true)]
		public double? MemoryTotal => _systemInformation.MemoryTotal;

		[ReadOnly(true)]
		public TimeSpan SystemUpTime => _systemInformation.SystemUpTime;

		[ReadOnly(true)]
		public int UsedDiskSpace => _systemInformation.UsedDiskSpace;

		[ReadOnly(true)]
		public string AvailableDiskSpaceDescription => _systemInformation.AvailableDiskSpaceDescription;
	}
}
