/*
 * Renders a wipe over one-dimensional positions, in which a soft edge of width edgeWidth sweeps
 * across position values as time runs from 0 to length. Positions the edge has passed take the new
 * intensity, those ahead keep the old one, and those inside the edge blend linearly between the
 * two. Prepare replaces the constructor's defaults with the effect's property values, and
 * DoUpdateTargetPositions must supply the positions before rendering.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
    internal sealed class CompatibilityWipeEffect : RenderEffectImpl<double, HdrIntensity>
    {
        #region Fields

        private double edgeWidth;
        private double[] positions = null;
        private HdrIntensity oldIntensity = default(HdrIntensity);
        private HdrIntensity newIntensity;

        #endregion

        #region Construction

        public CompatibilityWipeEffect(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, WipeEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            this.edgeWidth = 0.10;
            this.newIntensity = new HdrIntensity(1.0f);
            this.oldIntensity = new HdrIntensity(0.0f);
        }

        #endregion

        #region Methods

        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            this.edgeWidth = base.GetPropertyValue<double, double>(WipeEffect.PropertyEdgeWidth);
            this.newIntensity = base.GetPropertyValue<HdrIntensity, HdrIntensity>(WipeEffect.PropertyNewIntensity);
            this.oldIntensity = base.GetPropertyValue<HdrIntensity, HdrIntensity>(WipeEffect.PropertyOldIntensity);
        }

        protected override void DoUpdateTargetPositions(double[] positions)
        {
            this.positions = positions;
        }

        protected override void DoUpdateSize(double bounds)
        {
        }

        unsafe protected override bool DoRender(long time, long length, int index, IValueBuffer<HdrIntensity> buffer)
        {
            var orgCol = this.oldIntensity;
            var newCol = this.newIntensity;
            var colorDiff = orgCol.I - newCol.I;
            var colorAlphaDiff = orgCol.A - newCol.A;
            var transitionLength = this.edgeWidth;

            var timeFraction = time / ((double)length);
            // Remaps progress so the edge starts fully below 0 and ends with its start at 1. With
            // edgeWidth 0.1, time 0 gives an edge from -0.1 to 0, halfway gives 0.45 to 0.55, and
            // the end gives 1 to 1.1.
            timeFraction = timeFraction * (1.0 + transitionLength) - transitionLength;
            var startPos = timeFraction;
            var endPos = timeFraction + transitionLength;
            fixed (double* ptAlpha = &this.positions[index])
            fixed (HdrIntensity* arr = buffer.Data)
            {
                for (int i = 0, l = buffer.Length; i < l; i++)
                {
                    double position = ptAlpha[i];
                    // With edgeWidth 0 the start and end coincide, so the blend branch is never
                    // taken and no division by zero happens.
                    if (position < startPos)
                    {
                        arr[i] = newCol;
                    }
                    else if (position < endPos)
                    {
                        //Interpolate with feather
                        float fr = (float)((position - startPos) / transitionLength);
                        // fr runs from 0 at the edge's start toward 1 at its end. For example,
                        // position 0.5 in a 0.45 to 0.55 edge gets the midpoint between the new
                        // and old values.
                        arr[i].I = newCol.I + fr * colorDiff;
                        arr[i].A = newCol.A + fr * colorAlphaDiff;
                    }
                    else
                    {
                        arr[i] = orgCol;
                    }
                }
            }
            return true;
        }
		#endregion
    }
}
