namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
    using Torverex.Scripting.Compatibility;
	using Torverex.Content.Model.IntensityEffects.Effects;
    using Torverex.Contracts.Internal.Utils;
	using A;

	/// <summary>
	/// Represents a blend effect.
	/// </summary>
	internal sealed class BlendedIntensityEffect<TPositionType> : NHD<TPositionType, HdrIntensity>
	{
		public BlendedIntensityEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{ }

        #region Controller<ValueType, HdrIntensity>

        /// <summary>
        /// Walks target.Length entries, so source must hold at least that many. A factor of 0
        /// leaves target unchanged and 1 copies source. Example: factor 0.25, source I 1.0 and
        /// target I 0.2 give 0.25 + 0.15 = 0.4.
        /// </summary>
        protected override unsafe void Q(IValueBuffer<HdrIntensity> target, IValueBuffer<HdrIntensity> source, float factor)
        {
            float num = 1f - factor;
            int num2 = target.Length;
            fixed (HdrIntensity* ptr = source.Data)
            {
                fixed (HdrIntensity* ptr2 = target.Data)
                {
                    for (int i = 0; i < num2; i++)
                    {
                        ptr2[i].I = ptr[i].I * factor + ptr2[i].I * num;
                        ptr2[i].A = ptr[i].A * factor + ptr2[i].A * num;
                    }
                }
            }
        }
        #endregion
    }
}
