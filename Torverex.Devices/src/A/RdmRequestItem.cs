/*
 * Bundles one queued request with its port device, parameter id, retry settings and expiring time,
 * which defaults to 150. Send and HandleResponse simply forward to the port device.
 */
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace A
{
	internal sealed class RdmRequestItem
	{
		// Creating private reference attributes
		private readonly OXA request;
		private readonly PortDevice portDevice;
		private readonly RdmParameterId parameterId;
		private readonly int expiringTime;
		private readonly bool retryEnabled;
		private readonly int retryMax;
		private int retryCounter;

		// Creating constructors
		public RdmRequestItem(OXA request, PortDevice portDevice, RdmParameterId parameterId, int retries, int expiringTime = 150)
		{
			this.request = request;
			this.portDevice = portDevice;
			this.parameterId = parameterId;
			// RetryCounter starts equal to the retry count and can be changed inside the assembly,
			// while RetryMax keeps the starting value.
			RetryCounter = retries;
			retryMax = retries;
			// Zero or negative retries disable retrying, e.g. the unmute-all item built with 1 is
			// enabled.
			retryEnabled = retries > 0;
			this.expiringTime = expiringTime;
		}

		// Implementing properties
		public bool IsBroadcast => Request.RequestStruct.dc.IsBroadcast();
		public int ExpiringTime => expiringTime;

		public int RetryCounter
		{
			get { return retryCounter; }
			internal set { retryCounter = value; }
		}
		public int RetryMax => retryMax;

		public bool RetryEnabled => retryEnabled;

		public OXA Request => request;

		public PortDevice PortDevice => portDevice;

		public RdmParameterId ParameterId => parameterId;

		// Implementing public methods
		public void HandleResponse(VXA response)
		{
			PortDevice.HandleResponse(Request, response);
		}

		public void Send()
		{
			PortDevice.Send(Request);
		}
	}
}
