/*
 * Represents one bus interface of a live device; its connection to a bus role is kept in step with
 * that role's member set through LiveBusRole.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;


namespace Torverex.Devices.DeviceManagement
{
	public sealed class LiveBusInterface : ILiveBusInterface
	{
		readonly ILiveDevice          mDevice;
		readonly IBusInterfaceType    mType;

		/// <summary>
		/// Written by LiveBusRole.Connect and Disconnect; the setter below never assigns it
		/// directly.
		/// </summary>
		internal ILiveBusRole mBusConnection;

		public ILiveDevice Device
		{
			get
			{
				return mDevice;
			}
		}

		public IBusInterfaceType Type
		{
			get
			{
				return mType;
			}
		}

		public ILiveBusRole BusConnection
		{
			get
			{
				return mBusConnection;
			}
			set
			{
				// Leaves the old role first, then joins the new one. Assigning null only
				// disconnects.
				if( mBusConnection != value )
				{
					mBusConnection?.Disconnect( this );

					if( value != null )
						value.Connect( this );
				}
			}
		}

		internal LiveBusInterface( ILiveDevice liveDevice, IBusInterfaceType ifaceType )
		{
			mDevice = liveDevice;
			mType   = ifaceType;
		}
	}
}
