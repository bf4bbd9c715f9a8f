/*
 * Holds one decoded bus frame as a plain record: protocol, address and sub-address with their
 * types, command set and command, the raw frame bytes, two timestamps and repeat flags. The
 * constructor gives each instance its own three-byte Data buffer, records the timestamp and
 * reflection state, and leaves the command invalid. Only SetCommand turns IsValid on, so a command
 * filled in some other way stays invalid. SetAddress and SetSubAddress just fill their pairs and
 * may be called in any order.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A;

internal sealed class DaliBusCommand
{
	internal enum DaliCommandSet
	{
		Set0,
		Set1,
		Set2,
		Set3,
		Set4,
		Set5,
		Set6,
		Set7,
		Set8,
		Set9,
		Set10,
		Set11,
		Set12,
		Set13
	}

	private int bitCount;

	internal BusReflectionState ReflectionState;

	private DaliProtocolType protocolType;

	private DaliAddressType addressType;

	private byte address;

	private DaliSubAddressType subAddressType;

	private byte subAddress;

	private DaliCommandSet commandSetType;

	private uint command;

	private long timestampInMicros;

	private uint controllerTimestampInMs;

	private bool isValid;

	private byte[] data;

	private bool isSentTwice;

	private bool mustSendTwice;

	internal DaliProtocolType ProtocolType
	{
		get
		{
			return protocolType;
		}
		set
		{
			protocolType = value;
		}
	}

	internal DaliAddressType AddressType
	{
		get
		{
			return addressType;
		}
		set
		{
			addressType = value;
		}
	}

	internal byte Address
	{
		get
		{
			return address;
		}
		set
		{
			address = value;
		}
	}

	internal DaliSubAddressType SubAddressType
	{
		get
		{
			return subAddressType;
		}
		set
		{
			subAddressType = value;
		}
	}

	internal byte SubAddress
	{
		get
		{
			return subAddress;
		}
		set
		{
			subAddress = value;
		}
	}

	internal DaliCommandSet CommandSetType
	{
		get
		{
			return commandSetType;
		}
		set
		{
			commandSetType = value;
		}
	}

	internal uint Command
	{
		get
		{
			return command;
		}
		set
		{
			command = value;
		}
	}

	internal long TimestampInMicros
	{
		get
		{
			return timestampInMicros;
		}
		set
		{
			timestampInMicros = value;
		}
	}

	internal uint ControllerTimestampInMs
	{
		get
		{
			return controllerTimestampInMs;
		}
		set
		{
			controllerTimestampInMs = value;
		}
	}

	internal bool IsValid
	{
		get
		{
			return isValid;
		}
		set
		{
			isValid = value;
		}
	}

	internal byte[] Data
	{
		get
		{
			return data;
		}
		set
		{
			data = value;
		}
	}

	/// <summary>
	/// Clamped into 0 to 24, which matches the three bytes of Data; for example 30 is stored as 24
	/// and -5 as 0.
	/// </summary>
	internal int BitCount
	{
		get
		{
			return bitCount;
		}
		set
		{
			bitCount = ((value > 24) ? 24 : ((value >= 0) ? value : 0));
		}
	}

	internal bool IsSentTwice
	{
		get
		{
			return isSentTwice;
		}
		set
		{
			isSentTwice = value;
		}
	}

	internal bool MustSendTwice
	{
		get
		{
			return mustSendTwice;
		}
		set
		{
			mustSendTwice = value;
		}
	}

	/// <summary>
	/// MustSendTwice is not set here and stays false until it is assigned.
	/// </summary>
	internal DaliBusCommand(long timestampInMicros, BusReflectionState reflectionState)
	{
		Data = new byte[3];
		TimestampInMicros = timestampInMicros;
		ControllerTimestampInMs = 0u;
		IsValid = false;
		IsSentTwice = false;
		ReflectionState = reflectionState;
	}

	internal void SetAddress(DaliAddressType type, byte value)
	{
		AddressType = type;
		Address = value;
	}

	internal void SetSubAddress(DaliSubAddressType type, byte value)
	{
		SubAddressType = type;
		SubAddress = value;
	}

	internal void SetCommand(DaliProtocolType protocol, DaliCommandSet commandSet, uint value)
	{
		ProtocolType = protocol;
		CommandSetType = commandSet;
		Command = value;
		IsValid = true;
	}
}
