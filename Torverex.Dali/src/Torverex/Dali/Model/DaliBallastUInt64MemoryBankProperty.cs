/*
 * Extends the 64-bit ballast property with a memory bank location: a bank index, a first cell
 * index and a cell count, each held in a byte field behind a plain get/set property. The full
 * constructor forwards everything else to the base class with no metadata and then stores the
 * location. The short constructor passes only name, value, value type, identifier and read-only
 * flag, so all three location values stay at zero.
 */
using A;
using Torverex.Dali;
using System;
using System.Runtime.CompilerServices;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Eine bedienbare UInt64-Property eines DALI-Ballast-Gerätes.
	/// </summary>
	internal sealed class DaliBallastUInt64MemoryBankProperty : DaliBallastUInt64Property, IDaliBallastMemoryBankProperty
	{
		public byte BankIndex
		{
			get
			{
				return this.bankIndex;
			}
			set
			{
				this.bankIndex = value;
			}
		}

		public byte CellIndex
		{
			get
			{
				return this.cellIndex;
			}
			set
			{
				this.cellIndex = value;
			}
		}

		public byte CellCount
		{
			get
			{
				return this.cellCount;
			}
			set
			{
				this.cellCount = value;
			}
		}

		/// <summary>
		/// Erstellt eine Instanz der <see cref="T:Torverex.Dali.Model.DaliBallastUInt64MemoryBankProperty" />-Klasse.
		/// </summary>
		public DaliBallastUInt64MemoryBankProperty(OW properties, string name, HZ.NW state, VN.JN readCommand, VN.JN writeCommand, ulong value, ulong minValue, ulong maxValue, HZ.SW valueType, uint identifier, byte bankIndex, byte cellIndex, byte cellCount, bool isReadOnly) : base(properties, name, state, readCommand, writeCommand, value, minValue, maxValue, valueType, identifier, isReadOnly, null)
		{
			// These are assigned only after the base constructor has returned, so the base never
			// sees them; being bytes, each lies between 0 and 255.
			this.BankIndex = bankIndex;
			this.CellIndex = cellIndex;
			this.CellCount = cellCount;
		}

		/// <summary>
		/// Erstellt eine Instanz der <see cref="T:Torverex.Dali.Model.DaliBallastUInt64MemoryBankProperty" />-Klasse.
		/// </summary>
		public DaliBallastUInt64MemoryBankProperty(string name, ulong value, HZ.SW valueType, uint identifier, bool isReadOnly) : base(name, value, valueType, identifier, isReadOnly, null)
		{
		}

		private byte bankIndex;

		private byte cellIndex;

		private byte cellCount;
	}
}
