/*
 * Sealed NBP subclasses that each call the NBP base with device, priority and null, then pass one
 * or more newly built objects to W in a fixed order taken from their arguments. The 32-bit forms
 * split bits 0–23 into three bytes, and the change-aware form passes only bytes that differ from
 * the previous value. The scene forms first ask TBP.P for a scene number keyed by the device Id
 * and pass nothing when it returns false. JKP and UKP override K to pass one nibble of W to
 * Property.D.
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
	/// <summary>
	/// Both constructors read only bits 0–23 of the value, sending byte 0 in a ZL, byte 1 in a VL
	/// and byte 2 in an SL, in that order.
	/// </summary>
	internal sealed class KKP : NBP
	{
		/// <summary>
		/// Change-aware form: a byte is passed only if it differs from the same byte of
		/// previousValue, so value 0x00123456 against 0x00123400 passes just ZL(0x56).
		/// </summary>
		internal KKP(DH device, Int32 priority, UInt32 value, UInt32 previousValue) : base(device, priority, null)
		{
			byte current = (byte)((value & 0x000000FF));
			byte previous = (byte)((previousValue & 0x000000FF));
			if(current != previous)
			{
				W(new ZL(current));
			}
			current = (byte)(((value & 0x0000FF00) >> 0x08));
			previous = (byte)(((previousValue & 0x0000FF00) >> 0x08));
			if(current != previous)
			{
				W(new VL(current));
			}
			current = (byte)(((value & 0x00FF0000) >> 0x10));
			previous = (byte)(((previousValue & 0x00FF0000) >> 0x10));
			if(current != previous)
			{
				W(new SL(current));
			}
			// When W reads zero after the three checks, an HI of byte 2 of value is passed; with
			// value and previousValue both 0x00AB0000 that gives HI(0xAB).
			if(W == 0)
			{
				current = (byte)(((value & 0x00FF0000) >> 0x10));
				W(new HI(current));
			}
		}
		/// <summary>
		/// Unconditional form: all three bytes are passed without comparison.
		/// </summary>
		internal KKP(DH device, Int32 priority, UInt32 value) : base(device, priority, null)
		{
			byte current = (byte)((value & 0x000000FF));
			W(new ZL(current));
			current = (byte)(((value & 0x0000FF00) >> 0x08));
			W(new VL(current));
			current = (byte)(((value & 0x00FF0000) >> 0x10));
			W(new SL(current));
		}
	}
	internal sealed class AKP : NBP
	{
		internal AKP(DH device, Int32 priority, Byte value) : base(device, priority, null)
		{
			W(new KL(value));
		}
	}
	internal sealed class WKP : NBP
	{
		internal WKP(DH device, Int32 priority, Byte value) : base(device, priority, null)
		{
			W(new FL(value));
		}
	}
	internal sealed class CKP : NBP
	{
		internal CKP(DH device, Int32 priority, Byte value) : base(device, priority, null)
		{
			W(new ML(value));
		}
	}
	internal sealed class RKP : NBP
	{
		/// <summary>
		/// firstValue, though listed last, goes first in a KL, then secondValue in an FL, and the
		/// group-addressed IE comes after both.
		/// </summary>
		internal RKP(DH device, Int32 priority, Byte groupAddress, Byte secondValue, Byte firstValue) : base(device, priority, null)
		{
			W(new KL(firstValue));
			W(new FL(secondValue));
			W(new IE(DaliAddressType.Group, groupAddress));
		}
	}
	internal sealed class SKP : NBP
	{
		internal SKP(DH device, Int32 priority, Byte groupAddress) : base(device, priority, null)
		{
			W(new IE(DaliAddressType.Group, groupAddress));
		}
	}
	internal sealed class ZKP : NBP
	{
		/// <summary>
		/// Compares the two 16-bit masks from bit 0 to 15, passing an LN for each newly set bit and
		/// a TN for each newly cleared bit, with the bit index as last argument. For newGroups
		/// 0x0005 and oldGroups 0x0003, bit 1 yields TN(index 1), then bit 2 yields LN(index 2).
		/// </summary>
		internal ZKP(DH device, Int32 priority, Byte groupAddress, UInt16 newGroups, UInt16 oldGroups) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			for(Int32 i = 0; i < 16; i++)
			{
				UInt32 bit = ((UInt16)((1 << i)));
				Boolean isSet = ((newGroups & bit) != 0);
				Boolean wasSet = ((oldGroups & bit) != 0);
				GroupChange change = GroupChange.Unchanged;
				if(isSet != wasSet)
				{
					change = isSet ? GroupChange.Added : GroupChange.Removed;
				}
				switch(change)
				{
				case GroupChange.Added:
					W(new LN(DaliAddressType.Group, groupAddress, ((Byte)(i))));
					break;
				case GroupChange.Removed:
					W(new TN(DaliAddressType.Group, groupAddress, ((Byte)(i))));
					break;
				default:
					break;
				}
			}
		}
		private enum GroupChange
		{
			Unchanged,
			Added,
			Removed
		}
	}
	internal sealed class JKP : NBP
	{
		internal JKP(DH device, Int32 priority, Byte address) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			W(new GE(DaliAddressType.Group, address));
		}
		/// <summary>
		/// Passes the high nibble of W, so W 0xA3 gives 0x0A.
		/// </summary>
		protected override void K()
		{
			Property.D((Byte)(((W & 0xF0) >> 0x04)));
		}
	}
	internal sealed class UKP : NBP
	{
		internal UKP(DH device, Int32 priority, Byte address) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			W(new GE(DaliAddressType.Group, address));
		}
		/// <summary>
		/// Passes the low nibble of W, so W 0xA3 gives 0x03.
		/// </summary>
		protected override void K()
		{
			Property.D((Byte)((W & 0x0F)));
		}
	}
	internal sealed class OKP : NBP
	{
		/// <summary>
		/// Scene number, left at 255 when TBP.P does not accept a scene.
		/// </summary>
		private readonly Byte P;
		internal OKP(DH device, Int32 priority, Byte address) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			P = 255;
			Int32 scene = SceneNo;
			// scene enters TBP.P as 255 by ref; on true, the value it leaves is cast to Byte and
			// stored before NN is built, so NN gets the new number, after a KL of device.T. On
			// false nothing is passed to W.
			if(TBP.P(device.Id, ref scene))
			{
				P = (Byte)(scene);
				W(new KL(((Byte)(device.T))));
				W(new NN(DaliAddressType.Group, address, SceneNo));
			}
		}
		public Byte SceneNo
		{
			get
			{
				return P;
			}
		}
	}
	internal sealed class XKP : NBP
	{
		private readonly Byte P;
		internal XKP(DH device, Int32 priority, Byte address) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			P = 255;
			Int32 scene = SceneNo;
			// Same lookup as OKP, but only an NE carrying the scene is passed.
			if(TBP.P(device.Id, ref scene))
			{
				P = (Byte)(scene);
				W(new NE(DaliAddressType.Group, address, SceneNo));
			}
		}
		public Byte SceneNo
		{
			get
			{
				return P;
			}
		}
	}
	internal sealed class FKP : NBP
	{
		internal FKP(DH device, Int32 priority, Byte address, GG.UG mode) : base(device, priority, null)
		{
			if(device == null)
			{
				throw new ArgumentNullException(CRP.P(7337));
			}
			// The mode as a Byte goes in a KL, then XL(8), then the group-addressed XY.
			W(new KL(((Byte)(mode))));
			W(new XL(8));
			W(new XY(DaliAddressType.Group, address));
		}
	}
	internal sealed class MKP : NBP
	{
		internal MKP(DH device, Int32 priority, DaliAddressType targetType, Byte targetAddress, DaliAddressType sourceType, Byte sourceAddress) : base(device, priority, null)
		{
			Byte encoded;
			// GG.P returns the source through its out parameter; only on true are OI of that byte
			// and then XD of the target passed, otherwise the command holds nothing.
			if(GG.P(sourceType, sourceAddress, true, DaliProtocolType.DaliInput, out encoded))
			{
				W(new OI(encoded));
				W(new XD(targetType, targetAddress));
			}
		}
	}
	internal sealed class QKP : NBP
	{
		internal QKP(DH device, Int32 priority, DaliAddressType addressType, Byte address, Byte index, Byte firstValue, Byte secondValue) : base(device, priority, null)
		{
			// An index above 127 returns before anything is passed; 0–127 pass DI(firstValue),
			// OI(secondValue), then CBP.
			if(index > 127)
			{
				return;
			}
			W(new DI(firstValue));
			W(new OI(secondValue));
			W(new CBP(addressType, address, index));
		}
	}
	internal sealed class HKP : NBP
	{
		internal HKP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new LD(addressType, address));
		}
	}
	internal sealed class GKP : NBP
	{
		internal GKP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new ED(addressType, address));
		}
	}
	internal sealed class NKP : NBP
	{
		internal NKP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new YD(addressType, address));
		}
	}
	internal sealed class EKP : NBP
	{
		internal EKP(DH device, Int32 priority, Byte groupAddress) : base(device, priority, null)
		{
			W(new ZI(DaliAddressType.Group, groupAddress));
			W(new VI(DaliAddressType.Group, groupAddress));
			W(new SI(DaliAddressType.Group, groupAddress));
		}
	}
	internal sealed class LKP : NBP
	{
		internal LKP(DH device, Int32 priority) : base(device, priority, null)
		{
			// All three objects use broadcast address 255; HBP also takes 0 as its third argument.
			W(new UD(DaliAddressType.Broadcast, 255));
			W(new HBP(DaliAddressType.Broadcast, 255, 0));
			W(new JD(DaliAddressType.Broadcast, 255));
		}
	}
	internal sealed class TKP : NBP
	{
		internal TKP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new OD(DaliAddressType.Broadcast, 255));
			W(new QBP(DaliAddressType.Broadcast, 255, 0));
			W(new ZD(DaliAddressType.Broadcast, 255));
		}
	}
	internal sealed class YKP : NBP
	{
		internal YKP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new UI());
		}
	}
	internal sealed class DKP : NBP
	{
		internal DKP(DH device, Int32 priority, DaliAddressType addressType, Byte address) : base(device, priority, null)
		{
			W(new XI(addressType, address));
		}
	}
	internal sealed class IKP : NBP
	{
		internal IKP(DH device, Int32 priority) : base(device, priority, null)
		{
			W(new FI());
		}
	}
}
