/*
 * Base for effects that blend a child's render onto a buffer coming from earlier rendering, scaled
 * by an opacity percentage. Blend mode and opacity arrive as properties through
 * OnEffectPropertyChanged. P renders the prepared child, blends it into the target either directly
 * or through a temporary copy, and returns that same target with one added reference. Subclasses
 * define how the blended copy is mixed back into the target by the factor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using log4net;

namespace Torverex.OldRenderEngine
{
    internal abstract class PostRenderEffect<TPosition, TValue> : IdentityMappedEffect<TPosition>, SEE<TPosition, TValue>, IPositionDependentEffect<TPosition>, Torverex.OldRenderEngine.Effects.Engine.IEffect, IRuntimeContentObject
    {
        private readonly ValueBufferManager<TValue> bufferManager;
        private readonly ILog log;
        private VEE<TValue> blendMode;
        private float opacity;

        #region Class interface
        /// <summary>
        /// Opacity is a percentage. At 100 the factor is 1 and the child blends straight into
        /// target; at 50 the factor is 0.5 and the child blends into a copy, which ApplyOpacity
        /// mixes into target. With a factor of 0 or below, no child, or no blend mode, target is
        /// left unchanged.
        /// </summary>
        public ValueBuffer<TValue> P(Int64 position, Int64 length, Int32 startChannel, ValueBuffer<TValue> target)
        {
            Single factor;

            factor = opacity / 100f;

            IRenderEffect<TPosition, TValue> renderEffect = (IRenderEffect<TPosition, TValue>)PreparedEffect;
            VEE<TValue> blender = blendMode;

            if ((factor > 0) &&
                (renderEffect != null) &&
                (blender != null))
            {
                Int32 channelCount = target.Length;

                ValueBuffer<TValue> rendered = renderEffect.Render(position, length, startChannel, channelCount);

                if (rendered != null)
                {
                    // A mismatched reference count or length is only logged; a length mismatch
                    // also skips blending.
                    if (rendered.ReferenceCount != 1)
                    {
                        log.Debug(OYE.H(10758));
                    }

                    if (rendered.Length != channelCount)
                    {
                        log.Debug(OYE.H(10815));
                    }

                    if (rendered.Length == channelCount)
                    {
                        // Single.Epsilon is the smallest positive float, so this test holds only
                        // when factor is exactly 1.
                        if (Math.Abs(factor - 1f) < Single.Epsilon)
                        {
                            blender.Blend(rendered, target);
                        }
                        else
                        {
                            ValueBuffer<TValue> blended = bufferManager.AllocateBuffer(channelCount);

                            Array.Copy(target.Data, blended.Data, channelCount);
                            blender.Blend(rendered, blended);
                            ApplyOpacity(target, blended, factor);
                            blended.Release();
                        }
                    }

                    rendered.Release();
                }
            }

            // Because target is returned as the result, this reference offsets the release
            // EffectLayerInstance.RenderLayer makes on its input buffer, leaving the count
            // unchanged overall.
            target.AddReference();

            return target;
        }
        #endregion

        #region Methods
        protected abstract void ApplyOpacity(ValueBuffer<TValue> target, ValueBuffer<TValue> blended, Single factor);

        protected override void OnEffectPropertyChanged(RuntimeProperty property)
        {
            base.OnEffectPropertyChanged(property);

            var isBlendMode = property.Description.Identifier == BlendedEffect.PropertyNameBlendmode;

            if (isBlendMode)
            {
                // The blend mode is read from the property value, which holds it; this class keeps
                // the reference without holding a count on it. Reading adds a reference only when
                // ManageReferenceCounterOnValueAccess is set, and only that one is released.
                blendMode = (VEE<TValue>)((RuntimeProperty<RuntimeContentObject>)property).Value;
                if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
                {
                    RuntimeContentObject.SafeRelease((IRuntimeContentObject)blendMode);
                }
            }
            else if (property.Description == BlendedEffect.PropertyOpacity)
            {
                // The value is unboxed directly, so the opacity property must hold a Single.
                opacity = (Single)property.Value;
            }
        }

        protected PostRenderEffect(RuntimeContent content, ContentObjectType type, Guid id, ValueBufferManager<TValue> manager, ILog logger, String effectPropertyName, Object tag) :
            base(content, type, id, effectPropertyName, tag)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(OYE.H(10929));
            }

            // Both the logger and the buffer manager are required.
            log = logger ?? throw new ArgumentNullException(nameof(logger));
            bufferManager = manager;
        }
        #endregion

        ContentObjectType Torverex.OldRenderEngine.Effects.Engine.IEffect.Type
        {
            get { return base.Type; }
        }
    }
}
