/*
 * Builds the outgoing RDM request objects for a device manager and holds small records for
 * requests still awaiting an answer. Every builder shares the source id computed once in the base
 * constructor, and on each Build call reads the manager's transaction number, port id and the
 * controller's response timeout. The Get and Set variants use the destination, parameter id and
 * data given by the caller. The device-info, parameter-description, supported-parameters and
 * discovery builders fix their own parameter id, and the discovery builders also fix the command
 * class and, for branch and unmute, the address.
 */
using System;
using System.Timers;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Exceptions;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.PamHandlers;

/// <summary>
/// Base for the packet builders; the source id is the manager's own unique id, taken once at
/// construction as 4 device bytes and 2 manufacturer bytes.
/// </summary>
internal abstract class RdmRequestBuilder
{
	/// <summary>
	/// Read on every Build call rather than cached, so each request carries the transaction number
	/// and port id the manager holds at that moment.
	/// </summary>
	protected readonly RdmDeviceManager manager;

	/// <summary>
	/// Captured once, so requests keep the value UniqueId had when the builder was constructed even
	/// if it is read again later.
	/// </summary>
	private readonly RdmRawUniqueId sourceId;

	protected RdmRawUniqueId SourceId => sourceId;

	protected RdmRequestBuilder(RdmDeviceManager deviceManager)
	{
		manager = deviceManager;
		// Sized to match the byte counts passed to ByteConversion.GetBytes below: 4 for the device
		// id and 2 for the manufacturer id.
		byte[] array = new byte[4];
		byte[] array2 = new byte[2];
		// Device id is written into 4 bytes and manufacturer id into 2, giving the 6-byte raw
		// unique id.
		ByteConversion.GetBytes(manager.UniqueId.DeviceId, array, 4);
		ByteConversion.GetBytes(manager.UniqueId.ManufacturerId, array2, 2);
		sourceId = new RdmRawUniqueId
		{
			DeviceID = array,
			ManufacturerID = array2
		};
	}

	/// <summary>
	/// Each builder checks only the arguments it uses and ignores the others.
	/// </summary>
	public abstract RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0);
}
/// <summary>
/// Builds a Get with no payload: destination and parameter id are required, data is ignored, and
/// the data length is always 0 with an empty array.
/// </summary>
internal sealed class GetRequestBuilder : RdmRequestBuilder
{
	public GetRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		// A missing destination is checked before the parameter id, so when both are absent the
		// exception names the destination.
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6211), ProtectedStrings.Get(6164));
		}
		if (!parameterId.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6133), ProtectedStrings.Get(6164));
		}
		// The port id is passed twice, and the request lists Timeout and GetResponse as its
		// expected command classes.
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Get, (RdmParameterId)parameterId.Value, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.GetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Like the plain Get builder but it also carries a caller payload; the data length field comes
/// from the array, so a 4-byte payload gives a length of 4.
/// </summary>
internal sealed class GetWithDataRequestBuilder : RdmRequestBuilder
{
	public GetWithDataRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6211), ProtectedStrings.Get(6164));
		}
		if (!parameterId.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6133), ProtectedStrings.Get(6164));
		}
		// Data must be 1 to 231 bytes long, so the length always fits the byte cast used for the
		// data length field.
		if (data == null || data.Length < 1 || data.Length > 231)
		{
			// Null, empty and oversized payloads all raise ArgumentNullException here, not only a
			// null array.
			throw new ArgumentNullException(ProtectedStrings.Get(6218), ProtectedStrings.Get(6164));
		}
		// Because the check above caps the length at 231, the byte cast cannot wrap; for example,
		// 231 stays 231, while 232 never reaches this line.
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Get, (RdmParameterId)parameterId.Value, (byte)data.Length, data, manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.GetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Same validation as the Get-with-data builder, but the command class is Set and the expected
/// reply class is SetResponse.
/// </summary>
internal sealed class SetRequestBuilder : RdmRequestBuilder
{
	public SetRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6211), ProtectedStrings.Get(6164));
		}
		if (!parameterId.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6133), ProtectedStrings.Get(6164));
		}
		if (data == null || data.Length < 1 || data.Length > 231)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6218), ProtectedStrings.Get(6164));
		}
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Set, (RdmParameterId)parameterId.Value, (byte)data.Length, data, manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.SetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Set that sends no payload: any data passed in is ignored, and the length is fixed at 0 with an
/// empty array.
/// </summary>
internal sealed class SetWithoutDataRequestBuilder : RdmRequestBuilder
{
	public SetWithoutDataRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6211), ProtectedStrings.Get(6164));
		}
		if (!parameterId.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6133), ProtectedStrings.Get(6164));
		}
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Set, (RdmParameterId)parameterId.Value, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.SetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Requests device info: the parameter id argument is ignored in favour of DeviceInfo, data is
/// ignored, and only the destination is required.
/// </summary>
internal sealed class DeviceInfoRequestBuilder : RdmRequestBuilder
{
	public DeviceInfoRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6233), ProtectedStrings.Get(6164));
		}
		// Unlike the discovery builders, the caller's subDevice value is passed through here.
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Get, RdmParameterId.DeviceInfo, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.GetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Asks a device to describe one parameter; the 2-byte payload is sent as given, without being
/// built from the parameterId argument.
/// </summary>
internal sealed class ParameterDescriptionRequestBuilder : RdmRequestBuilder
{
	public ParameterDescriptionRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		// The payload has to be exactly 2 bytes, which matches the fixed data length of 2 passed
		// below.
		if (!destination.HasValue || data == null || data.Length != 2)
		{
			// One exception covers both a missing destination and a payload that is null or not 2
			// bytes long.
			throw new ArgumentNullException(ProtectedStrings.Get(6233), ProtectedStrings.Get(6260));
		}
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Get, RdmParameterId.ParameterDescription, 2, data, manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.GetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Immutable record of an outstanding request, holding the parameter it asked for and the model
/// element the answer belongs to.
/// </summary>
internal sealed class ParameterPendingRequest : PendingRequest
{
	private readonly RdmParameterId parameterId;

	private readonly RdmModelElementId elementId;

	public RdmParameterId RdmParameterId => parameterId;

	public RdmModelElementId RdmModelElementId => elementId;

	public ParameterPendingRequest(RdmParameterId parameterId, RdmModelElementId elementId)
	{
		this.parameterId = parameterId;
		this.elementId = elementId;
	}
}
/// <summary>
/// Like ParameterPendingRequest, but it also keeps the sensor index so an answer can be matched to
/// one sensor of the element.
/// </summary>
internal sealed class SensorPendingRequest : PendingRequest
{
	private readonly RdmParameterId parameterId;

	private readonly RdmModelElementId elementId;

	private readonly byte sensorIndex;

	public RdmParameterId RdmParameterId => parameterId;

	public RdmModelElementId RdmModelElementId => elementId;

	public byte SensorIndex => sensorIndex;

	public SensorPendingRequest(RdmParameterId parameterId, RdmModelElementId elementId, byte sensorIndex)
	{
		this.parameterId = parameterId;
		this.elementId = elementId;
		this.sensorIndex = sensorIndex;
	}
}
/// <summary>
/// Mutes one addressed fixture; only the destination is checked, and data, parameter id and
/// subDevice are not used.
/// </summary>
internal sealed class DiscoveryMuteRequestBuilder : RdmRequestBuilder
{
	public DiscoveryMuteRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6233), ProtectedStrings.Get(6164));
		}
		// Mute is always sent to sub-device 0, whatever is passed in, with a single default
		// expected command class.
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryMute, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[1], manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Asks a device for its supported parameters; only the destination is required and the caller's
/// subDevice is kept.
/// </summary>
internal sealed class SupportedParametersRequestBuilder : RdmRequestBuilder
{
	public SupportedParametersRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		if (!destination.HasValue)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6233), ProtectedStrings.Get(6164));
		}
		return new RdmRequest(1, new RdmRawUniqueId(destination.Value), SourceId, manager.TransactionNumber, 0, subDevice, RdmCommandClass.Get, RdmParameterId.SupportedParameters, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[2]
		{
			RdmCommandClass.Timeout,
			RdmCommandClass.GetResponse
		}, manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Only the 12-byte data is checked; destination, parameter id and subDevice are ignored.
/// </summary>
internal sealed class DiscoveryUniqueBranchRequestBuilder : RdmRequestBuilder
{
	public DiscoveryUniqueBranchRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		// The payload has to be exactly 12 bytes, matching the fixed data length of 12 below.
		if (data == null || data.Length != 12)
		{
			throw new ArgumentNullException(ProtectedStrings.Get(6400), ProtectedStrings.Get(6425));
		}
		// Sent to the all-0xFF address rather than one fixture, so every unmuted fixture within
		// the range can answer; the destination argument is not used.
		RdmRawUniqueId lowerUniqueId = new RdmRawUniqueId
		{
			DeviceID = new byte[4] { 255, 255, 255, 255 },
			ManufacturerID = new byte[2] { 255, 255 }
		};
		// Sub-device is fixed at 0 and the command class at Discovery, with a single expected
		// command class holding the enum's default value.
		return new RdmRequest(1, lowerUniqueId, SourceId, manager.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryUniqueBranch, 12, data, manager.PortId, manager.PortId, new RdmCommandClass[1], manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Performs no argument checks, so calling Build with no arguments at all still returns a request.
/// </summary>
internal sealed class DiscoveryUnmuteRequestBuilder : RdmRequestBuilder
{
	public DiscoveryUnmuteRequestBuilder(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
	}

	public override RdmRequest Build(RdmUniqueId? destination = null, byte[] data = null, ushort? parameterId = null, ushort subDevice = 0)
	{
		// Unmute also goes to the all-0xFF address and ignores destination and data, so every
		// fixture on the port is addressed.
		RdmRawUniqueId lowerUniqueId = new RdmRawUniqueId
		{
			DeviceID = new byte[4] { 255, 255, 255, 255 },
			ManufacturerID = new byte[2] { 255, 255 }
		};
		// Carries no payload, with a data length of 0, and uses the same single default expected
		// command class as the other discovery builders.
		return new RdmRequest(1, lowerUniqueId, SourceId, manager.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryUnmute, 0, new byte[0], manager.PortId, manager.PortId, new RdmCommandClass[1], manager.RdmControllerDevice.ResponseTimeout);
	}
}
/// <summary>
/// Typed accessor for RdmIdentifier attributes that only forwards the element and descriptor to the
/// base constructor and adds no behaviour of its own.
/// </summary>
internal sealed class RdmIdentifierAttributeAccessor : Torverex.Devices.Configuration.Accessors.AttributeAccessor<RdmIdentifier>
{
	public RdmIdentifierAttributeAccessor(Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement element, Torverex.Devices.Rdm.Model.RdmFixtureIdentifierAttributeDescriptor descriptor)
		: base(element, descriptor)
	{
	}
}
