/*
 * More sealed NBP subclasses built the same way: the base gets device, priority and null, then one
 * to three new objects are passed to W. BAP splits bits 0–23 of a value as KKP does, but into NI,
 * GI and HI; the others forward one value or group address, or pass a parameterless object.
 */
using System;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Dali;
using Torverex.Dali.Engine;

namespace A
{
	internal sealed class BAP : NBP
	{
		/// <summary>
		/// Only changed bytes are passed, so value 0x00010203 against 0x00010200 passes just
		/// NI(0x03).
		/// </summary>
		internal BAP(DH device, Int32 priority, UInt32 value, UInt32 previousValue) : base(device, priority, null)
		{
			byte current = (byte)((value & 0x000000FF));
			byte previous = (byte)((previousValue & 0x000000FF));
			if(current != previous)
			{
				W(new NI(current));
			}
			current = (byte)(((value & 0x0000FF00) >> 0x08));
			previous = (byte)(((previousValue & 0x0000FF00) >> 0x08));
			if(current != previous)
			{
				W(new GI(current));
			}
			current = (byte)(((value & 0x00FF0000) >> 0x10));
			previous = (byte)(((previousValue & 0x00FF0000) >> 0x10));
			if(current != previous)
			{
				W(new HI(current));
			}
			// When W reads zero here, HI of byte 2 of value is passed; with both values 0x00050000
			// that gives HI(0x05).
			if(W == 0)
			{
				current = (byte)(((value & 0x00FF0000) >> 0x10));
				W(new HI(current));
			}
		}
		/// <summary>
		/// Passes all three bytes low to high without comparison; bits 24–31 are ignored.
		/// </summary>
		internal BAP(DH device, Int32 priority, UInt32 value) : base(device, priority, null)
		{
			byte current = (byte)((value & 0x000000FF));
			W(new NI(current));
			current = (byte)(((value & 0x0000FF00) >> 0x08));
			W(new GI(current));
			current = (byte)(((value & 0x00FF0000) >> 0x10));
			W(new HI(current));
		}
	}
	internal sealed class PAP : NBP
	{
		internal PAP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new MI());
		}
	}
	internal sealed class KAP : NBP
	{
		internal KAP(DH device, Int32 priority, Byte value) : base(device, priority, null)
		{
			W(new EI(value));
		}
	}
	internal sealed class AAP : NBP
	{
		internal AAP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new TI());
		}
	}
	internal sealed class WAP : NBP
	{
		internal WAP(DH device, Int32 priority, Byte value) : base(device, priority, null)
		{
			W(new LI(value));
		}
	}
	internal sealed class CAP : NBP
	{
		internal CAP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new QI());
		}
	}
	internal sealed class RAP : NBP
	{
		/// <summary>
		/// secondValue is listed before firstValue, but firstValue is passed first in an OI, then
		/// secondValue in a DI, then the group-addressed JI.
		/// </summary>
		internal RAP(DH device, Int32 priority, Byte groupAddress, Byte secondValue, Byte firstValue) : base(device, priority, null)
		{
			W(new OI(firstValue));
			W(new DI(secondValue));
			W(new JI(DaliAddressType.Group, groupAddress));
		}
	}
	internal sealed class SAP : NBP
	{
		internal SAP(DH device, Int32 priority, Byte groupAddress) : base(device, priority, null)
		{
			W(new JI(DaliAddressType.Group, groupAddress));
		}
	}
	internal sealed class VAP : NBP
	{
		internal VAP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new SD(addressType, address));
		}
	}
	internal sealed class ZAP : NBP
	{
		internal ZAP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new CD(addressType, address));
		}
	}
}
