using System;
using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Datentyp, der Double-Werte verwaltet.
	/// </summary>
	internal sealed class Double : DataType
	{
		/// <summary>
		/// The bounds start at zero and are set only by the constructors and UpdateMinMax; every
		/// setter clamps against whatever they hold at that moment.
		/// </summary>
		private double valueMin, valueMax;

		/// <summary>
		/// Gibt den Minimumwert des Datenpunktes an.
		/// </summary>
		public double MinValue
		{
			get => this.valueMin;
			private set => this.valueMin = value;
		}

		/// <summary>
		/// Gibt den Maximalwert des Datenpunktes an.
		/// </summary>
		public double MaxValue
		{
			get => this.valueMax;
			private set => this.valueMax = value;
		}

		/// <summary>
		/// Stays null unless a caller assigns it, so the first constructor clamps its initial value
		/// without any exceptional values.
		/// </summary>
		private List<double> exceptionalValues;

		/// <summary>
		/// Gibt oder setzt alle Werte die im Double als Ausnahmewerte behandelt werden sollen.
		/// </summary>
		public List<double> ExceptionalValues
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
		/// Genauigkeit bei Double Vergleichen, bei der Werte noch gleich sind.
		/// </summary>
		public double Epsilon = 0.00001;

		/// <summary>
		/// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Double"/>.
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
		/// <param name="epsilon">Genauigkeit bei Double Vergleichen, bei der Werte noch gleich sind.</param>
		/// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
		/// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
		public Double(ServiceTarget target, string name, DataType.DataDirection dataDirection, Projection.Abstract.Measure cumulation, Projection.Abstract.Measure unit, double initialValue, double minValue, double maxValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null, double epsilon = 0.00001) :
			base(target, name, dataDirection, cumulation, unit, Range<double>(initialValue, minValue, maxValue, null), qosRequirement, qos, isRetentive, stateImpact, attributes)
		{
			// The base constructor has already stored a value clamped against minValue and
			// maxValue, so setting the bounds afterwards leaves the stored value consistent.
			this.Epsilon = epsilon;
			this.MinValue = minValue;
			this.MaxValue = maxValue;
		}

		/// <summary>
		/// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Double"/>.
		/// </summary>
		/// <param name="name">Aussagekräftiger Bezeichner des Datenpunktes.</param>
		/// <param name="initialValue">Initialisierungswert des Datenpunktes.</param>
		/// <param name="qosRequirement">Qualitative Eigenschaften, die für die zykl. Übertragung, notwendig sind.</param>
		/// <param name="qos">Zeitvorgabe für die QoS-Eigenschaften.</param>
		/// <param name="isRetentive">Daten die von diesem Typ editiert werden, werden bei einem Portalreset nicht überschrieben.</param>
		/// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
		/// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
		/// <param name="epsilon">Genauigkeit bei Double Vergleichen, bei der Werte noch gleich sind.</param>
		public Double(string name, double initialValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null, double epsilon = 0.00001) :
			base(null, name, DataType.DataDirection.Read, Projection.Abstract.Measure.None, Projection.Abstract.Measure.None, initialValue, qosRequirement, qos, isRetentive, stateImpact, attributes)
		{
			// The bounds must be set before Value is assigned, because the setter clamps against
			// them and both still hold zero here.
			this.MinValue = double.MinValue;
			this.MaxValue = double.MaxValue;
			// ExceptionalValues is still null at this point, and the setter clamps the result a
			// second time against the same bounds.
			this.Value = Range<double>(initialValue, this.MinValue, this.MaxValue, this.ExceptionalValues);
			this.Epsilon = epsilon;
		}

		/// <summary>
		/// Gibt den Double-Wert des Datenpunktes zurück oder setzt diesen.
		/// </summary>
		public double Value
		{
			get => Convert.ToDouble(this.PrimitiveValue);
			set => this.PrimitiveValue = Range<double>(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		/// <summary>
		/// Gibt den Double-Wert des Datenpunktes zurück oder setzt diesen.
		/// </summary>
		public double Primitive
		{
			// Primitive is only an alias for Value; both paths clamp against the same bounds and
			// exceptional values.
			get => Convert.ToDouble(this.Value);
			set => this.Value = Range<double>(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		/// <summary>
		/// Aktualisiert den Mindest- und Maximalwert.
		/// </summary>
		/// <param name="value0">Mögliches Minimum.</param>
		/// <param name="value1">Mögliches Maximum.</param>
		public void UpdateMinMax(double value0, double value1)
		{
			// The two arguments may come in either order; for example (10, 2) yields MinValue 2
			// and MaxValue 10. Equal arguments give a range of one value.
			this.MinValue = value0 < value1 ? value0 : value1;
			this.MaxValue = value0 < value1 ? value1 : value0;
			// The current value is clamped again so that it never stays outside newly narrowed
			// bounds.
			this.Value = Range<double>(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
		}

		/// <summary>
		/// Prüft zwei Double-Werte auf ihre Gleichheit.
		/// </summary>
		/// <param name="other">Vergleichsobjekt.</param>
		/// <returns>Gibt eine Aussage über die Gleichheit der Double-Werts abhängig vom Epsilon zurück.</returns>
		public override bool AreEqual(object other)
		{
			if (other == null || GetType() != other.GetType())
			{
				return false;
			}

			Double text = (Double)other;
			// The comparison is strict and uses this instance's Epsilon, not the other's; with
			// Epsilon 0.00001, values 1.0 and 1.000005 count as equal, and 1.0 and 1.00001 do not.
			return Math.Abs(Value - text.Value) < Epsilon;
		}

		/// <summary>
		/// Setzt den Wert dieses Datenpunktes zurück auf <paramref name="value"/>.
		/// </summary>
		public void Reset(double value, DataType.DataDirection cumulation, bool assumedUpdate = false, System.Guid identifier = default)
		{
			// The reset value is clamped like any other assignment before the base type stores it.
			base.Reset(Range<double>(value, this.MinValue, this.MaxValue, this.ExceptionalValues), cumulation, assumedUpdate, identifier);
		}

		public void Reset(double value, bool assumedUpdate = false)
		{
			// The current Cumulation is passed on as the direction, so this overload keeps the
			// existing setting.
			DataType.DataDirection current = Cumulation;
			Reset(value, current, assumedUpdate, default(System.Guid));
		}

        /// <summary>
        /// Datenpakete werden für diesen Datentyp nicht ausgewertet.
        /// </summary>
        /// <param name="payload">Ladungsinhalt aus einem Datenpaket.</param>
        public override void FromPayload(List<byte> payload)
        {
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
			Double num = other as Double;
			if (num != null)
			{
				Value = num.Value;
			}
		}
	}
}
