using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Implementiert die Design-Zeit-Eigenschaft für Datensätze des Typs ProPhotoGradient.
    /// </summary>
    internal sealed class ProPhotoGradientDesignTimeProperty : DesignTimeProperty<ProPhotoGradient>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der ProPhotoGradientDesignTimeProperty-Klasse, die zum angegebenen Inhaltsobjekt mit dem angegebenen Identifizierer gehört.
        /// </summary>
        /// <param name="owner">Das Inhaltsobjekt, zu dem diese Eigenschaft gehört.</param>
        /// <param name="description">Der Identifizierer der Eigenschaft.</param>
        internal ProPhotoGradientDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Torverex.Scripting.Compatibility.ProPhotoGradient, Torverex.Scripting.Compatibility.ProPhotoGradient> description)
            : base(owner, description, description.InitialValue)
        {
        }

        /// <summary>
        /// Schreibt den Eigenschaftswert in die angegebene Zielzeichenfolge.
        /// </summary>
        /// <param name="target">Die zu schreibende Zeichenfolge. Diese Zeichenfolge sollte persistent sein.</param>
        /// <returns>true, wenn die Operation erfolgreich war, andernfalls false.</returns>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            ProPhotoGradient gradient = Value;
            if (gradient != null)
            {
                ProPhotoColor[] colors;
                float[] positions;

                // Positions are written as keys and colours as values. Entry i of each list
                // belongs to the same gradient stop, so both lists must keep the same order.
                gradient.CopyTo(out colors, out positions);

                // Fresh lists replace any earlier content of the target, so no stops from an
                // earlier save remain.
                target.Keys = new List<String>();
                target.Values = new List<String>();

                for (int i = 0; i < positions.Length; i++)
                    target.Keys.Add(positions[i].ToString(CultureInfo.InvariantCulture));

                for (int i = 0; i < colors.Length; i++)
                    target.Values.Add(colors[i].ToString(CultureInfo.InvariantCulture));

                // The lists are still written when the counts differ, but false reports the
                // mismatch. LoadPersistentValue would read such a pair back as null.
                return positions.Length == colors.Length;
            }

            // A null gradient writes nothing and still counts as success. On load, missing lists
            // become null again.
            return true;
        }

        /// <summary>
        /// Lädt den Eigenschaftswert aus der angegebenen Zielzeichenfolge.
        /// </summary>
        /// <param name="source">Die Zeichenfolge, aus der der Eigenschaftswert geladen werden soll. Diese Zeichenfolge sollte persistent sein.</param>
        /// <param name="needsValueResolve">True, wenn der Wert der Eigenschaft Werte benötigt und ResolveValue aufgerufen werden muss, um die Eigenschaft zu laden, andernfalls false.</param>
        /// <returns>true, wenn die Eigenschaft erfolgreich geladen wurde, andernfalls false.</returns>
        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;

            // A missing list or unequal counts yields a null gradient rather than a failure. The
            // method still returns true, so the load carries on.
            if (source.Keys == null ||
                source.Values == null ||
                source.Keys.Count != source.Values.Count)
            {
                this.Value = null;
                return true;
            }

            List<float> positions = new List<float>();
            List<Torverex.Scripting.Compatibility.ProPhotoColor> colors = new List<ProPhotoColor>();

            for (int i = 0; i < source.Keys.Count; i++)
            {
                float position;

                // AllowThousands accepts a grouping comma, so "1,000.5" reads as 1000.5. The
                // invariant culture matches the format SavePersistentValue writes.
                if (!float.TryParse(source.Keys[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out position))
                {
                    // A single unreadable position discards the whole gradient. The method returns
                    // true with a null value, not a partial gradient.
                    this.Value = null;
                    return true;
                }
                else
                {
                    positions.Add(position);
                }
            }

            for (int i = 0; i < source.Values.Count; i++)
            {
                Torverex.Scripting.Compatibility.ProPhotoColor color;
                if (!Torverex.Scripting.Compatibility.ProPhotoColor.TryParse(source.Values[i], CultureInfo.InvariantCulture, out color))
                {
                    // A single unreadable colour likewise discards the whole gradient without
                    // reporting failure.
                    this.Value = null;
                    return true;
                }
                else
                {
                    colors.Add(color);
                }
            }

            // The two arrays have equal length here because the counts were checked above. Index i
            // pairs a colour with its position.
            this.Value = new ProPhotoGradient(colors.ToArray(), positions.ToArray());

            return true;
        }
    }
}
