/*
 * Defines sealed command classes whose constructors set fields of DaliCommandBase and have no
 * other members, one class per fixed command code. The first group builds 24-bit ExtendedFrame
 * commands: each resolves the target through GetDaliAddress with false, passes the caller's value
 * through K with DaliInpInstanceAddressType.Device into N, and sets a fixed V code. The second
 * group builds 16-bit Extended commands by setting Destination and Opcode in one of three ways: a
 * resolved address followed by a fixed code, a fixed Destination byte followed by the caller's
 * value, or a caller's value folded into a code. Some constructors clear IsValid on out-of-range
 * input but still finish building the command, so a consumer has to read IsValid to learn of the
 * range error. Each instance sets its base fields once in its constructor and keeps no other
 * state.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
	/// <summary>
	/// FMY and the other 24-bit classes with ExplicitModeType.Destination use V codes 10, 11, 13 to
	/// 15, 29 to 31, 44 to 47 and 60 to 63. Within one shape only V differs between classes, so a
	/// new command of the same kind is a copy of one of them with another V.
	/// </summary>
	internal sealed class FMY : DaliCommandBase
	{
		/// <summary>
		/// Every 24-bit constructor passes CommandPriority.Priority4, 0 and 24 to the base; only
		/// the explicit mode and the third flag vary from class to class.
		/// </summary>
		public FMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			// In 24-bit frames the third argument of GetDaliAddress is always false, and the value is put into
			// N with no instance addressing.
			F = GetDaliAddress(addressType, address, false);
			// No 24-bit class range-checks value, so all 256 byte values reach K and none of these
			// constructors touches IsValid.
			N = K(DaliInpInstanceAddressType.Device, value);
			// No two of the 31 classes in this file that build 24-bit frames share a V constant,
			// so V separates them within this protocol type.
			V = 13;
		}
	}
	internal sealed class NMY : DaliCommandBase
	{
		public NMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 14;
		}
	}
	internal sealed class VMY : DaliCommandBase
	{
		public VMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 10;
		}
	}
	internal sealed class BMY : DaliCommandBase
	{
		public BMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 11;
		}
	}
	internal sealed class EMY : DaliCommandBase
	{
		public EMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 15;
		}
	}
	internal sealed class CMY : DaliCommandBase
	{
		/// <summary>
		/// The 24-bit commands that pass ExplicitModeType.None also pass true as the third base argument, except XMY
		/// and QMY, which pass false.
		/// </summary>
		public CMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			// CMY, UMY, TMY and HMY take V codes 0 to 3 and share the None mode with the third
			// base argument set to true.
			V = 1;
		}
	}
	internal sealed class UMY : DaliCommandBase
	{
		public UMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 2;
		}
	}
	internal sealed class TMY : DaliCommandBase
	{
		public TMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 0;
		}
	}
	internal sealed class HMY : DaliCommandBase
	{
		public HMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 3;
		}
	}
	internal sealed class XMY : DaliCommandBase
	{
		/// <summary>
		/// XMY (V 36) and QMY (V 32) sit beside WMY, GMY and KSY (V 33 to 35) in V numbering, yet
		/// they differ from those three in the third base argument.
		/// </summary>
		public XMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 36;
		}
	}
	internal sealed class QMY : DaliCommandBase
	{
		public QMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 32;
		}
	}
	internal sealed class LMY : DaliCommandBase
	{
		public LMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 47;
		}
	}
	internal sealed class PMY : DaliCommandBase
	{
		public PMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 44;
		}
	}
	internal sealed class AMY : DaliCommandBase
	{
		public AMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 45;
		}
	}
	internal sealed class IMY : DaliCommandBase
	{
		public IMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 46;
		}
	}
	internal sealed class WMY : DaliCommandBase
	{
		/// <summary>
		/// WMY, GMY and KSY fill V 33 to 35 with the same None and true arguments as CMY.
		/// </summary>
		public WMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 35;
		}
	}
	internal sealed class GMY : DaliCommandBase
	{
		public GMY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 33;
		}
	}
	internal sealed class KSY : DaliCommandBase
	{
		public KSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 34;
		}
	}
	internal sealed class YSY : DaliCommandBase
	{
		public YSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 61;
		}
	}
	internal sealed class DSY : DaliCommandBase
	{
		public DSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 63;
		}
	}
	internal sealed class MSY : DaliCommandBase
	{
		public MSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 60;
		}
	}
	internal sealed class SSY : DaliCommandBase
	{
		public SSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 62;
		}
	}
	internal sealed class OSY : DaliCommandBase
	{
		/// <summary>
		/// OSY, ZSY, JSY and RSY cover V 48 to 51 with the None and true arguments; BSY and ESY
		/// later take 16 and 17 the same way.
		/// </summary>
		public OSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 50;
		}
	}
	internal sealed class ZSY : DaliCommandBase
	{
		public ZSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 49;
		}
	}
	internal sealed class JSY : DaliCommandBase
	{
		public JSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 51;
		}
	}
	internal sealed class RSY : DaliCommandBase
	{
		public RSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 48;
		}
	}
	internal sealed class FSY : DaliCommandBase
	{
		public FSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			// FSY, NSY and VSY use V 29 to 31 with the Destination mode and the third base
			// argument false, like the first group of classes.
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 29;
		}
	}
	internal sealed class NSY : DaliCommandBase
	{
		public NSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 30;
		}
	}
	internal sealed class VSY : DaliCommandBase
	{
		public VSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.Destination, false, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 31;
		}
	}
	internal sealed class BSY : DaliCommandBase
	{
		public BSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 17;
		}
	}
	internal sealed class ESY : DaliCommandBase
	{
		public ESY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.ExtendedFrame, ExplicitModeType.None, true, CommandPriority.Priority4, 0, 24)
		{
			F = GetDaliAddress(addressType, address, false);
			N = K(DaliInpInstanceAddressType.Device, value);
			V = 16;
		}
	}
	internal sealed class CSY : DaliCommandBase
	{
		/// <summary>
		/// CSY begins the 16-bit Extended classes, which set Destination and Opcode instead of F, N
		/// and V; among them only CSY, ISY and GSY pass true as the third base argument, and
		/// exactly those three run at Priority3.
		/// </summary>
		public CSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, true, CommandPriority.Priority3, 0, 16)
		{
			if (value >= 16)
			{
				IsValid = false;
			}
			// The range check runs before the mask, so an input of 18 leaves IsValid false yet
			// still gives value 18 & 15 = 2 and Opcode 98; valid inputs 0 to 15 map onto Opcode 96
			// to 111.
			value &= 15;
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(96 + value);
		}
	}
	internal sealed class USY : DaliCommandBase
	{
		/// <summary>
		/// USY is the only 16-bit command here with ExplicitModeType.Destination outside the Silent group, and it runs at
		/// Low priority.
		/// </summary>
		public USY() : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			// USY takes no arguments, so it ignores addressing and always builds the same fixed
			// pair, 169 then 0.
			Destination = 169;
			Opcode = (byte)(0);
		}
	}
	internal sealed class TSY : DaliCommandBase
	{
		public TSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority4, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, false);
			// The caller's byte goes out unchanged as Opcode with no range check, so TSY never
			// marks itself invalid.
			Opcode = value;
		}
	}
	internal sealed class HSY : DaliCommandBase
	{
		public HSY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			// In 16-bit commands the third argument of GetDaliAddress is true whenever the second byte is a
			// fixed command code; TSY passes false and sends the caller's value as the second byte
			// instead.
			Destination = GetDaliAddress(addressType, address, true);
			// HSY, KOY and YOY share this layout at Priority5 and differ only in their fixed
			// Opcode of 2, 0 and 8.
			Opcode = (byte)(2);
		}
	}
	internal sealed class XSY : DaliCommandBase
	{
		/// <summary>
		/// XSY, QSY and LSY put a fixed byte in Destination and the caller's value in Opcode and
		/// set IsUsingDtr; they differ only in that fixed byte, 163, 195 or 197, and accept every
		/// value from 0 to 255.
		/// </summary>
		public XSY(byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = 163;
			Opcode = value;
			IsUsingDtr = true;
		}
	}
	internal sealed class QSY : DaliCommandBase
	{
		public QSY(byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = 195;
			Opcode = value;
			IsUsingDtr = true;
		}
	}
	internal sealed class LSY : DaliCommandBase
	{
		public LSY(byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = 197;
			Opcode = value;
			IsUsingDtr = true;
		}
	}
	internal sealed class PSY : DaliCommandBase
	{
		/// <summary>
		/// PSY uses the same resolved-address layout as HSY, KOY and YOY but runs at Priority4
		/// instead of Priority5.
		/// </summary>
		public PSY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority4, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(9);
		}
	}
	internal sealed class ASY : DaliCommandBase
	{
		/// <summary>
		/// Unlike XSY, QSY and LSY, ASY does not set IsUsingDtr, and it narrows the valid values to
		/// 0 to 253.
		/// </summary>
		public ASY(byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = 193;
			Opcode = value;
			// Only 254 and 255 mark the command invalid; Opcode is still set to the value before the
			// check, so an invalid command carries the value unchanged.
			if (value >= 254)
			{
				IsValid = false;
			}
		}
	}
	internal sealed class ISY : DaliCommandBase
	{
		/// <summary>
		/// ISY sends the fixed code 129 after the resolved address and is one of the three
		/// Priority3 classes among the 16-bit commands.
		/// </summary>
		public ISY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, true, CommandPriority.Priority3, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(129);
		}
	}
	internal sealed class WSY : DaliCommandBase
	{
		public WSY(DaliAddressType addressType, byte address, byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority4, 0, 16)
		{
			if (value >= 16)
			{
				IsValid = false;
			}
			value &= 15;
			Destination = GetDaliAddress(addressType, address, true);
			// As in CSY the check comes before the mask: 40 leaves IsValid false and gives 40 & 15
			// = 8, so Opcode 24, while valid 0 to 15 map onto Opcode 16 to 31.
			Opcode = (byte)(16 + value);
		}
	}
	internal sealed class GSY : DaliCommandBase
	{
		public GSY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, true, CommandPriority.Priority3, 0, 16)
		{
			Destination = 165;
			// GSY reverses the usual order: the fixed byte 165 goes first, and the address, formed
			// by DaliAddr instead of GetDaliAddress, goes into Opcode.
			Opcode = DaliAddr(addressType, address);
		}
	}
	internal sealed class KOY : DaliCommandBase
	{
		public KOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(0);
		}
	}
	internal sealed class YOY : DaliCommandBase
	{
		public YOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(8);
		}
	}
	internal sealed class DOY : DaliCommandBase
	{
		public DOY(byte value) : base(DaliProtocolType.Extended, ExplicitModeType.None, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = 183;
			// Apart from 255, every Opcode built here is odd because the low bit is forced to 1; 5
			// becomes (5 << 1) | 1 = 11 and 63, the largest valid value, becomes 127.
			Opcode = (byte)((value == 255) ? 255 : ((((value) & 63) << 1) | 1));
			// Any value from 64 to 254 marks the command invalid, but Opcode has already been built
			// from the low six bits, so 70 still yields (6 << 1) | 1 = 13.
			if (value >= 64 && value != 255)
			{
				IsValid = false;
			}
		}
	}
	internal sealed class MOY : DaliCommandBase
	{
		/// <summary>
		/// The commands with ExplicitModeType.Destination and Silent priority share one layout: the address in the first
		/// byte and a fixed code in the second.
		/// </summary>
		public MOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = 160;
			// Every Destination-mode 16-bit class from MOY to TOY assigns K = 1 except JOY, which
			// does not assign K at all.
			K = 1;
		}
	}
	internal sealed class SOY : DaliCommandBase
	{
		public SOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = 152;
			K = 1;
			// SOY, OOY and ZOY are the Destination-mode classes that also set IsUsingDtr next to K
			// = 1, with the codes 152, 156 and 157.
			IsUsingDtr = true;
		}
	}
	internal sealed class OOY : DaliCommandBase
	{
		public OOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = 156;
			K = 1;
			IsUsingDtr = true;
		}
	}
	internal sealed class ZOY : DaliCommandBase
	{
		public ZOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = 157;
			K = 1;
			IsUsingDtr = true;
		}
	}
	internal sealed class JOY : DaliCommandBase
	{
		public JOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			// JOY sends code 145 with the Destination mode but, unlike its neighbours, leaves K
			// unassigned.
			Opcode = (byte)(145);
		}
	}
	internal sealed class ROY : DaliCommandBase
	{
		public ROY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(153);
			K = 1;
		}
	}
	internal sealed class FOY : DaliCommandBase
	{
		public FOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			// Here 255 is a fixed code that follows the resolved address, whereas in DOY it comes
			// from the caller's value.
			Opcode = (byte)(255);
			K = 1;
		}
	}
	internal sealed class NOY : DaliCommandBase
	{
		public NOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(165);
			K = 1;
		}
	}
	internal sealed class VOY : DaliCommandBase
	{
		public VOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			// VOY and BOY send the consecutive codes 192 and 193, as EOY, COY and UOY send 146 to
			// 148; each class differs from its neighbours only in Opcode.
			Opcode = (byte)(192);
			K = 1;
		}
	}
	internal sealed class BOY : DaliCommandBase
	{
		public BOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(193);
			K = 1;
		}
	}
	internal sealed class EOY : DaliCommandBase
	{
		public EOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(146);
			K = 1;
		}
	}
	internal sealed class COY : DaliCommandBase
	{
		public COY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(147);
			K = 1;
		}
	}
	internal sealed class UOY : DaliCommandBase
	{
		public UOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(148);
			K = 1;
		}
	}
	internal sealed class TOY : DaliCommandBase
	{
		public TOY(DaliAddressType addressType, byte address) : base(DaliProtocolType.Extended, ExplicitModeType.Destination, false, CommandPriority.Priority5, 0, 16)
		{
			Destination = GetDaliAddress(addressType, address, true);
			Opcode = (byte)(161);
			// TOY closes the Destination-mode group with code 161; like the rest of the group it
			// takes no value, so it never clears IsValid.
			K = 1;
		}
	}
}
