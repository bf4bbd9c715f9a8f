/*
 * Exposes operations on one controller by forwarding them to its managed ENet interface. These
 * operations upload firmware or other files, switch between bootloader and application runlevels,
 * and reset the device. Each file operation reads the whole source file into memory and enqueues
 * it with the interface.
 */
using Torverex.Contracts.Devices;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using System;
using System.IO;
using ENetProtocol = Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.DeviceManagement
{
	public class ENetDevice : IENetDevice
	{
		readonly IManagedENetInterface eNet;
		readonly IControllerInfo device;


		public IControllerInfo ControllerInfo
		{
			get
			{
			return device;
			}
		}


		/// <summary>
		/// Both arguments are checked here and the fields are readonly, so the null-conditional
		/// calls on eNet below always reach the interface.
		/// </summary>
		public ENetDevice( IManagedENetInterface eNetInterface, IControllerInfo controllerInfo )
		{
			if( eNetInterface == null )
				throw new ArgumentNullException( nameof( eNetInterface ) );

			if( controllerInfo == null )
				throw new ArgumentNullException( nameof( controllerInfo ) );

			eNet   = eNetInterface;
			device = controllerInfo;
		}

		/// <summary>
		/// Update Firmware 
		/// </summary>
		/// <param name="pathToFirmware">Path to file with firmware</param>
		/// <exception cref="FileNotFoundException"></exception>
		public void UpdateFirmware( string pathToFirmware )
		{
			// A new object is created on each call and passed as the upload's uid, so every upload
			// carries a distinct reference.
			var uid = new Object();

			// ReadAllBytes still throws if the file disappears after this check.
			if( File.Exists( pathToFirmware ) == false )
				throw new FileNotFoundException( nameof( pathToFirmware ), pathToFirmware );

			byte[] bytes    = File.ReadAllBytes( pathToFirmware );

			// Firmware always goes to the fixed recovery file name, in the bootloader runlevel,
			// with retry on error. The source file's own name is passed separately.
			eNet?.EnqueueFileUpload( uid, Path.GetFileName( pathToFirmware ), ENetFileUpdateConstants.RecoveryFirmwareFileName, ENetProtocol.ENetRunlevel.Bootloader, true, bytes, true );
		}

		/// <summary>
		/// Upload file to device.
		/// </summary>
		/// <param name="pathToSourceFile">Source file</param>
		/// <param name="targetFileName">Target file (saved on device)</param>
		public void UploadFile( string pathToSourceFile, string targetFileName, ENetRunlevel requiredRunlevel, bool retryOnError )
		{
			var uid = new Object();

			if( File.Exists( pathToSourceFile ) == false )
				throw new FileNotFoundException( nameof( pathToSourceFile ), pathToSourceFile );

			if( String.IsNullOrEmpty( targetFileName ) )
				throw new ArgumentException( nameof( pathToSourceFile ), targetFileName );

			byte[] bytes    = File.ReadAllBytes( pathToSourceFile );

			ENetProtocol.ENetRunlevel runlevel;

			// Maps the public ENetRunlevel onto the protocol enum. Any other value throws after
			// the file has been read but before anything is enqueued.
			switch( requiredRunlevel )
			{
				case ENetRunlevel.Bootloader:
					runlevel = ENetProtocol.ENetRunlevel.Bootloader;
					break;
				case ENetRunlevel.Application:
					runlevel = ENetProtocol.ENetRunlevel.Application;
					break;
				default:
					throw new ArgumentOutOfRangeException( nameof( requiredRunlevel ), requiredRunlevel, null );
			}

			// Makes the same call as UpdateFirmware, but with the caller's target name, runlevel
			// and retry choice.
			eNet?.EnqueueFileUpload( uid, Path.GetFileName( pathToSourceFile ), targetFileName, runlevel, retryOnError, bytes, true );
		}


		/// <summary>
		/// Go to boot mode
		/// </summary>
		public void GoToBootloaderMode()
		{
			// Runlevel and reset requests are passed straight through to the interface.
			eNet?.SetRunlevel( ENetProtocol.ENetRunlevel.Bootloader );
		}

		/// <summary>
		/// Go to application mode
		/// </summary>
		public void GoToApplicationMode()
		{
			eNet?.SetRunlevel( ENetProtocol.ENetRunlevel.Application );
		}

		/// <summary>
		/// Reboot device
		/// </summary>
		public void Restart()
		{
			eNet?.ResetDevice();
		}
	}
}
