/*
 * Holds an unsigned 64-bit ballast property value together with its own minimum, maximum and
 * optional exceptional values. Value, DefaultValue, SetValue, SetRange and both constructors pass
 * each new number through HZ.O with the current range before it is stored in the base class. L
 * rebuilds the value from raw bytes, and P copies it from another property of this type.
 */
using A;
using Torverex.Dali;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Eine bedienbare UInt64-Property eines DALI-Ballast-Gerätes.
	/// </summary>
	internal class DaliBallastUInt64Property : HZ
	{
		private ulong minValue;

		private ulong maxValue;

		private List<ulong> exceptionalValues;

		public ulong MinValue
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

		public ulong MaxValue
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

		/// <summary>
		/// Exceptional values that are part of the normal UInt64 value range.
		/// </summary>
		public List<ulong> ExceptionalValues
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

		public ulong Value
		{
			get
			{
				return Convert.ToUInt64(base.get_V());
			}
			set
			{
				base.set_V(HZ.O<ulong>(value, this.MinValue, this.MaxValue, this.ExceptionalValues));
			}
		}

		public ulong DefaultValue
		{
			get
			{
				return Convert.ToUInt64(base.get_O());
			}
			set
			{
				base.set_O(HZ.O<ulong>(value, this.MinValue, this.MaxValue, this.ExceptionalValues));
			}
		}

		/// <summary>
		/// MinValue and MaxValue are still zero while the base constructor runs, so the initial
		/// value goes through HZ.O with the parameters themselves and no exceptional values.
		/// </summary>
		public DaliBallastUInt64Property(OW properties, string name, HZ.NW state, VN.JN readCommand, VN.JN writeCommand, ulong value, ulong minValue, ulong maxValue, HZ.SW valueType, uint identifier, bool isReadOnly, Dictionary<string, object> metadata = null) : base(properties, name, state, readCommand, writeCommand, HZ.O<ulong>(value, minValue, maxValue, null), valueType, identifier, isReadOnly, metadata)
		{
			this.MinValue = minValue;
			this.MaxValue = maxValue;
		}

		/// <summary>
		/// Erstellt eine Instanz der <see cref="T:Torverex.Dali.Model.DaliBallastUInt64Property" />-Klasse.
		/// </summary>
		public DaliBallastUInt64Property(string name, ulong value, HZ.SW valueType, uint identifier, bool isReadOnly, Dictionary<string, object> metadata = null) : base(null, name, HZ.NW.H, VN.JN.H, VN.JN.H, value, valueType, identifier, isReadOnly, metadata)
		{
			this.MinValue = 0UL;
			this.MaxValue = ulong.MaxValue;
			this.Value = HZ.O<ulong>(this.Value, this.MinValue, this.MaxValue, null);
		}

		public void SetRange(ulong min, ulong max)
		{
			// Accepts the bounds in either order and then re-applies the current value against
			// them; for example, SetRange(10, 5) gives MinValue 5 and MaxValue 10.
			this.MinValue = ((min < max) ? min : max);
			this.MaxValue = ((min < max) ? max : min);
			this.Value = HZ.O<ulong>(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		public override bool W(object e)
		{
			if (e == null)
			{
				return false;
			}
			Type type = base.GetType();
			Type type2 = e.GetType();
			// Two properties are equal only when their runtime types match exactly, so a
			// DaliBallastUInt64MemoryBankProperty never equals a plain DaliBallastUInt64Property
			// with the same value; the type check also keeps the cast from failing.
			return !(type != type2) && this.Value == ((DaliBallastUInt64Property)e).Value;
		}

		public void SetValue(ulong value, HZ.NW state, bool notify = false)
		{
			base.O(HZ.O<ulong>(value, this.MinValue, this.MaxValue, this.ExceptionalValues), state, notify);
		}

		public void SetValue(long value, bool notify = false)
		{
			HZ.NW state = base.get_O();
			// A negative input becomes 0 instead of wrapping around, so -5 stores 0 and 42 stores
			// 42.
			this.SetValue((value < 0L) ? 0UL : (ulong)value, state, notify);
		}

		public override void L(List<byte> e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("bytes");
			}
			HZ.O(e, 8, 0);
			byte[] array = e.ToArray();
			// BitConverter reads the first eight bytes from index 0 in the machine's byte order
			// and ignores any bytes after them; it throws if the array holds fewer than eight at
			// this point.
			this.Value = BitConverter.ToUInt64(array, 0);
		}

		public override void P(HZ e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("sourceProperty");
			}
			DaliBallastUInt64Property source = e as DaliBallastUInt64Property;
			if (source == null)
			{
				return;
			}
			this.Value = source.Value;
		}
	}
}
