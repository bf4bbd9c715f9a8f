using System;
using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Datentyp, der Guidwerte verwaltet.
    /// </summary>
    internal sealed class Guid : DataType
    {
        /// <summary>
        /// The exceptional values are uint and are never read within this type.
        /// </summary>
        private List<uint> exceptionalValues;

        /// <summary>
        /// Gibt oder setzt alle Werte die im Guid als Ausnahmewerte behandelt werden sollen.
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
        /// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Guid"/>.
        /// </summary>
        /// <param name="target">Zielservicereferenz, von wo aus Datenpunkte verändert oder ausgelesen werden.</param>
        /// <param name="name">Bezeichnung des Datenpunktes.</param>
        /// <param name="dataDirection">Bugdet-Datenrichtung der Standardbudgets</param>
        /// <param name="cumulation">Kumulation des Messwertes.</param>
        /// <param name="unit">Einheit des Wertes.</param>
        /// <param name="initialValue">Initialisierungswert des Datenpunktes.</param>
        /// <param name="qosRequirement">Qualitative Eigenschaften, die für die zykl. Übertragung, notwendig sind.</param>
        /// <param name="qos">Zeitvorgabe für die QoS-Eigenschaften.</param>
        /// <param name="isRetentive">Daten die von diesem Typ editiert werden, werden bei einem Portalreset nicht überschrieben.</param>
        /// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
        /// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
        public Guid(ServiceTarget target, string name, DataType.DataDirection dataDirection, Projection.Abstract.Measure cumulation, Projection.Abstract.Measure unit, System.Guid initialValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null) :
            base(target, name, dataDirection, cumulation, unit, initialValue, qosRequirement, qos, isRetentive, stateImpact, attributes)
        {
        }

        /// <summary>
        /// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.Guid"/>.
        /// </summary>
        /// <param name="name">Aussagekräftiger Bezeichner des Datenpunktes.</param>
        /// <param name="initialValue">Initialisierungswert des Datenpunktes.</param>
        /// <param name="qosRequirement">Qualitative Eigenschaften, die für die zykl. Übertragung, notwendig sind.</param>
        /// <param name="qos">Zeitvorgabe für die QoS-Eigenschaften.</param>
        /// <param name="isRetentive">Daten die von diesem Typ editiert werden, werden bei einem Portalreset nicht überschrieben.</param>
        /// <param name="stateImpact">Betroffenheit des Gerätes: 0: No impact, 100: total loss</param>
        /// <param name="attributes">Optionale Attribute für Exportzwecke.</param>
        public Guid(string name, System.Guid initialValue, DataType.QosRequirement qosRequirement, uint qos, bool isRetentive, byte stateImpact = 255, Dictionary<string, object> attributes = null) :
            base(null, name, DataType.DataDirection.Read, Projection.Abstract.Measure.None, Projection.Abstract.Measure.None, initialValue, qosRequirement, qos, isRetentive, stateImpact, attributes)
        {
            // The base constructor has already received initialValue; assigning it again sends it
            // through the Value setter.
            this.Value = initialValue;
        }

        /// <summary>
        /// Gibt den Guid-Wert des Datenpunktes zurück oder setzt diesen.
        /// </summary>
        public System.Guid Value
        {
            // The cast assumes the base type holds a boxed System.Guid; any other stored type
            // throws InvalidCastException.
            get => (System.Guid)this.PrimitiveValue;
            set => this.PrimitiveValue = value;
        }

        /// <summary>
        /// Gibt den Guid-Wert des Datenpunktes zurück oder setzt diesen.
        /// </summary>
        public System.Guid Primitive
        {
            get => (System.Guid)this.Value;
            set => this.Value = value;
        }

        /// <summary>
        /// Prüft zwei Guid-Werte auf ihre Gleichheit.
        /// </summary>
        /// <param name="other">Vergleichsobjekt.</param>
        /// <returns>Gibt eine Aussage über die Gleichheit der Guid-Werts zurück.</returns>
        public override bool AreEqual(object other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            Guid text = (Guid)other;
            // Guids are compared exactly; there is no tolerance as in the floating-point type.
            return Value == text.Value;
        }

        /// <summary>
        /// Setzt den Wert dieses Datenpunktes zurück auf <paramref name="value"/>.
        /// </summary>
        public void Reset(uint value, DataType.DataDirection cumulation, bool assumedUpdate = false, System.Guid identifier = default)
        {
            // A uint is handed to the base reset while Value casts the stored object to
            // System.Guid, so Value cannot read back a value stored this way.
            base.Reset(value, cumulation, assumedUpdate, identifier);
        }

        public void Reset(uint value, bool assumedUpdate = false)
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

            // The Guid constructor requires exactly 16 bytes; the call on Fill with 16 and 0 comes
            // first so the array matches that length.
            Fill(payload, 16, 0);
            // The array is copied after Fill, so any bytes Fill added are included.
            var buffer = payload.ToArray();
            // The System.Guid byte-array constructor reads the first three fields little-endian,
            // so the byte order in the payload differs from the Guid's text form.
            Value = new System.Guid(buffer);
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
            Guid guid = other as Guid;
            if (guid != null)
            {
                Value = guid.Value;
            }
        }
    }
}
