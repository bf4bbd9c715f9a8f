/*
 * Follows the same pattern as the 64-bit ballast property, but for an unsigned 32-bit value. A
 * minimum, a maximum and optional exceptional values accompany every write, and each write goes
 * through HZ.O before it reaches the base class. Static helpers split a uint into four color bytes
 * and join them back, each delegating to DaliGeneric.
 */
using A;
using Torverex.Dali;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Eine bedienbare Uint32-Property eines DALI-Ballast-Gerätes.
	/// </summary>
	internal sealed class DaliBallastUint32Property : HZ
	{
		public uint MinValue
		{
			get
			{
				return this.minValue;
			}
			private set
			{
				this.minValue = value;
			}
		}

		public uint MaxValue
		{
			get
			{
				return this.maxValue;
			}
			private set
			{
				this.maxValue = value;
			}
		}

		public uint Value
		{
			get
			{
				return Convert.ToUInt32(base.get_V());
			}
			set
			{
				base.set_V(HZ.O<uint>(value, this.MinValue, this.MaxValue, this.ExceptionalValues));
			}
		}

		public uint DefaultValue
		{
			get
			{
				return Convert.ToUInt32(base.get_O());
			}
			set
			{
				base.set_O(HZ.O<uint>(value, this.MinValue, this.MaxValue, this.ExceptionalValues));
			}
		}

		/// <summary>
		/// Exceptional values that are part of the normal UInt32 value range.
		/// </summary>
		public List<uint> ExceptionalValues
		{
			get
			{
				return this.exceptionalValues;
			}
			set
			{
				this.exceptionalValues = value;
			}
		}

		/// <summary>
		/// The base receives the value checked against the parameter bounds with no exceptional
		/// values, because MinValue and MaxValue are assigned only after the base constructor
		/// returns.
		/// </summary>
		public DaliBallastUint32Property(OW properties, string name, HZ.NW state, VN.JN readCommand, VN.JN writeCommand, uint value, uint minValue, uint maxValue, HZ.SW valueType, uint identifier, bool isReadOnly, Dictionary<string, object> metadata = null) : base(properties, name, state, readCommand, writeCommand, HZ.O<uint>(value, minValue, maxValue, null), valueType, identifier, isReadOnly, metadata)
		{
			this.MinValue = minValue;
			this.MaxValue = maxValue;
		}

		/// <summary>
		/// Erstellt eine Instanz der <see cref="T:Torverex.Dali.Model.DaliBallastUint32Property" />-Klasse.
		/// </summary>
		public DaliBallastUint32Property(string name, uint value, HZ.SW valueType, uint identifier, bool isReadOnly, Dictionary<string, object> metadata = null) : base(null, name, HZ.NW.H, VN.JN.H, VN.JN.H, value, valueType, identifier, isReadOnly, metadata)
		{
			this.MinValue = 0U;
			this.MaxValue = uint.MaxValue;
			// Re-applies the original argument against the full range from 0 to uint.MaxValue;
			// ExceptionalValues has not been assigned at this point.
			this.Value = HZ.O<uint>(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		public void SetRange(uint min, uint max)
		{
			// Accepts the bounds in either order: SetRange(200, 50) gives MinValue 50 and MaxValue
			// 200, and the current value is then re-applied against the new range.
			this.MinValue = ((min < max) ? min : max);
			this.MaxValue = ((min < max) ? max : min);
			this.Value = HZ.O<uint>(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		public override bool W(object e)
		{
			if (e == null)
			{
				return false;
			}
			Type type = base.GetType();
			Type type2 = e.GetType();
			// A null argument returns false; otherwise the runtime types must match exactly before
			// the values are compared, which also guarantees that the cast succeeds.
			return !(type != type2) && this.Value == ((DaliBallastUint32Property)e).Value;
		}

		public void SetValue(uint value, HZ.NW state, bool notify = false)
		{
			base.O(HZ.O<uint>(value, this.MinValue, this.MaxValue, this.ExceptionalValues), state, notify);
		}

		public void SetValue(uint value, bool notify = false)
		{
			// Reuses the state returned by base.get_O and forwards to the three-argument overload;
			// this overload takes a uint, so no sign handling is needed.
			HZ.NW state = base.get_O();
			this.SetValue(value, state, notify);
		}

		public override void L(List<byte> e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("bytes");
			}
			HZ.O(e, 4, 0);
			byte[] array = e.ToArray();
			// BitConverter.ToUInt32 takes the first four bytes from index 0 in the machine's byte
			// order; extra bytes are ignored, and fewer than four at this point make it throw.
			this.Value = BitConverter.ToUInt32(array, 0);
		}

		public override void P(HZ e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("sourceProperty");
			}
			DaliBallastUint32Property source = e as DaliBallastUint32Property;
			if (source == null)
			{
				// A source of a different property type leaves the value unchanged and raises no
				// error.
				return;
			}
			this.Value = source.Value;
		}

		public static void UIntToRgbw(uint color, out byte r, out byte g, out byte b, out byte w)
		{
			// The four color helpers only forward to DaliGeneric, so the byte order of each packed
			// uint is decided there.
			DaliGeneric.UIntToRgbw(color, out r, out g, out b, out w);
		}

		/// <summary>
		/// Gets the A, R, G and B value of an 32bit color value in numeric (UInt32) format.
		/// </summary>
		/// <param name="color">Color value</param>
		/// <param name="a"></param>
		/// <param name="r"></param>
		/// <param name="g"></param>
		/// <param name="b">The blue value.</param>
		public static void UIntToArgb(uint color, out byte a, out byte r, out byte g, out byte b)
		{
			DaliGeneric.UIntToArgb(color, out a, out r, out g, out b);
		}

		/// <summary>
		/// Gets the UInt32 value of an ARGB color value.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="r"></param>
		/// <param name="g"></param>
		/// <param name="b"></param>
		/// <returns>UInt32 value</returns>
		public static uint ArgbToUInt(byte a, byte r, byte g, byte b)
		{
			return DaliGeneric.ArgbToUInt(a, r, g, b);
		}

		public static uint RgbwToUInt(byte r, byte g, byte b, byte w)
		{
			return DaliGeneric.RgbwToUInt(r, g, b, w);
		}

		private uint minValue;

		private uint maxValue;

		private List<uint> exceptionalValues;
	}
}
