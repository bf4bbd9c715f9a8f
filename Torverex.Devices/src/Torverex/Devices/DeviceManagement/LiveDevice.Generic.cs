/*
 * Adds a typed identifier to LiveDevice. Subclasses set it, and its string form is what
 * GetIdentifierString reports.
 */
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
	public abstract class LiveDevice<T> : LiveDevice, ILiveDevice<T>
	{
		private T mIdentifier;


		//--------------------------------------------------------------
		//--------------------------------------------------------------
		//--------------------------------------------------------------
		// Properties.
		public T Identifier
		{
			get
			{
				return mIdentifier;
			}
            protected set
			{
				mIdentifier = value;
			}
		}

		/// <summary>
		/// Sealed, so every subclass reports the identifier's ToString. Returns null while a
		/// reference or nullable identifier is null.
		/// </summary>
		public sealed override string GetIdentifierString()
		{
			return Identifier?.ToString();
		}

		protected LiveDevice( IDevicesManager devicesManager, LiveDeviceType type ) : base( devicesManager, type )
		{
		}
	}
}
