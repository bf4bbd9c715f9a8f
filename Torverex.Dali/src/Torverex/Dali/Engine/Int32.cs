using System;
using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Datentyp, der Int32-Werte verwaltet.
	/// </summary>
	internal sealed class Int32 : DataType
	{
		/// <summary>
		/// The bounds start at zero and are set only by the constructors and UpdateMinMax; every
		/// setter clamps against whatever they hold at that moment.
		/// </summary>
		private int valueMin, valueMax;

        /// <summary>
        /// Gibt den Minimumwert des Datenpunktes an.
        /// </summary>
        public int MinValue
		{
			get => this.valueMin;
			private set => this.valueMin = value;
		}

        /// <summary>
        /// Gibt den Maximalwert des Datenpunktes an.
        /// </summary>
        public int MaxValue
		{
			get => this.valueMax;
			private set => this.valueMax = value;
		}

		private List<int> exceptionalValues;

		/// <summary>
		/// Gibt oder setzt alle Werte die im Int32 als Ausnahmewerte behandelt werden sollen.
		/// </summary>
		public List<int> ExceptionalValues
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
		/// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Int32"/>.
		/// </summary>
		/// <param name="target">Zielservicereferenz, von wo aus Datenpunkte verändert oder ausgelesen werden.</param>
		/// <param name="name">Bezeichnung des Datenpunktes.</param>
		/// <param name="dataDirection">Bugdet-Datenrichtung der Standardbudgets</param>
		/// <param name="cumulation">Kumulation des Messwertes.</param>
		/// <param name="unit">Einheit des Wertes.</param>
		/// <param name="initialValue">Initialisierungswert des Datenpunktes.</param>
		/// <param name="minValue">Minimalwert des Datenpunktes.</param>
		/// <param name="maxValue">Maximalwert des Datenpunktes.</param>
		/// <param name="qosRequirement">Qualitative Eigenschaften, die für die zykl. Übertragung, notwendig sind.</param>
		/// <param name="qos">Zeitvorgabe für die QoS-Eigenschaften.</param>
		/// <param name="isRetentive">Daten die von diesem Typ editiert werden, werden bei einem Portalreset nicht überschrieben.</param>
		/// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
		/// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
		public Int32(ServiceTarget target, string name, DataType.DataDirection dataDirection, Projection.Abstract.Measure cumulation, Projection.Abstract.Measure unit, int initialValue, int minValue, int maxValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null) :
			base(target, name, dataDirection, cumulation, unit, Range<int>(initialValue, minValue, maxValue, null), qosRequirement, qos, isRetentive, stateImpact, attributes)
		{
			// The base constructor has already stored a value clamped against minValue and
			// maxValue, so setting the bounds afterwards leaves the stored value consistent.
			MinValue = minValue;
			MaxValue = maxValue;
		}

		/// <summary>
		/// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Int32"/>.
		/// </summary>
		/// <param name="name">Aussagekräftiger Bezeichner des Datenpunktes.</param>
		/// <param name="initialValue">Initialisierungswert des Datenpunktes.</param>
		/// <param name="qosRequirement">Qualitative Eigenschaften, die für die zykl. Übertragung, notwendig sind.</param>
		/// <param name="qos">Zeitvorgabe für die QoS-Eigenschaften.</param>
		/// <param name="isRetentive">Daten die von diesem Typ editiert werden, werden bei einem Portalreset nicht überschrieben.</param>
		/// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
		/// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
		public Int32(string name, int initialValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null) :
			base(null, name, DataType.DataDirection.Read, Projection.Abstract.Measure.None, Projection.Abstract.Measure.None, initialValue, qosRequirement, qos, isRetentive, stateImpact, attributes)
		{
			// The bounds must be set before Value is assigned, because the setter clamps against
			// them and both still hold zero here.
			this.MinValue = int.MinValue;
			this.MaxValue = int.MaxValue;
			this.Value = Range<int>(initialValue, this.MinValue, this.MaxValue, null);
		}

		/// <summary>
		/// Gibt den Int32-Wert des Datenpunktes zurück oder setzt diesen.
		/// </summary>
		public int Value
		{
			// Convert.ToInt32 accepts any convertible primitive and throws OverflowException if a
			// stored value lies outside the int range.
			get => Convert.ToInt32(PrimitiveValue);
			set => PrimitiveValue = Range<int>(value, MinValue, MaxValue, ExceptionalValues);
		}

		/// <summary>
		/// Gibt den Int32-Wert des Datenpunktes zurück oder setzt diesen.
		/// </summary>
		public int Primitive
		{
			get => Convert.ToInt32(Value);
			set => Value = Range<int>(value, MinValue, MaxValue, ExceptionalValues);
		}

		/// <summary>
		/// Aktualisiert den Mindest- und Maximalwert.
		/// </summary>
		/// <param name="value0">Mögliches Minimum.</param>
		/// <param name="value1">Mögliches Maximum.</param>
		public void UpdateMinMax(int value0, int value1)
		{
			// The two arguments may come in either order; for example (10, 2) yields MinValue 2
			// and MaxValue 10.
			this.MinValue = value0 < value1 ? value0 : value1;
			this.MaxValue = value0 < value1 ? value1 : value0;
			// The current value is clamped again so that it never stays outside newly narrowed
			// bounds.
			this.Value = Range<int>(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		/// <summary>
		/// Prüft zwei Int32-Werte auf ihre Gleichheit.
		/// </summary>
		/// <param name="other">Vergleichsobjekt.</param>
		/// <returns>Gibt eine Aussage über die Gleichheit der Int32-Werts zurück.</returns>
		public override bool AreEqual(object other)
		{
			if (other == null || GetType() != other.GetType())
			{
				return false;
			}

			Int32 text = (Int32)other;
			return Value == text.Value;
		}

		/// <summary>
		/// Setzt den Wert dieses Datenpunktes zurück auf <paramref name="value"/>.
		/// </summary>
		public void Reset(int value, DataType.DataDirection cumulation, bool assumedUpdate = false, System.Guid identifier = default)
		{
			// The backing fields are read directly here; they hold the same values as MinValue and
			// MaxValue.
			base.Reset(Range<int>(value, this.valueMin, this.valueMax, this.ExceptionalValues), cumulation, assumedUpdate, identifier);
		}

		public void Reset(int value, bool assumedUpdate = false)
		{
			DataType.DataDirection current = Cumulation;
			Reset(value, current, assumedUpdate, default(System.Guid));
		}

        /// <summary>
        /// Setzt den Wert aus einem Datenpaket auf diesen Datenpunkt.
        /// </summary>
        /// <param name="payload">Ladungsinhalt aus einem Datenpaket.</param>
        public override void FromPayload(List<byte> payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(QBY.K(7779));
            }

            // A payload shorter than four bytes is ignored and the value stays as it was; any
            // bytes beyond the first four are not read.
            if (payload.Count < 4)
            {
                return;
            }

            var buffer = payload.ToArray();
			// BitConverter uses the machine's byte order, which is little-endian on .NET Framework
			// on x86 and x64. For example, bytes 01 00 00 00 give 1, before clamping.
			Value = BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Nimmt die update-fähigen Werte von einem weiteren Datenpunkt desselben Typs.
        /// </summary>
        /// <param name="other">Der zu aktualisierende Datenpunkt.</param>
        public override void ApplyTarget(DataType other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(QBY.K(7804));
			}

			// A data point of another type is ignored without an error; only null is rejected.
			var source = other as Int32;
			if (source == null)
			{
				return;
			}

			Value = source.Value;
		}
	}
}
