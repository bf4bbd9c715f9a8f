/*
 * Fills a RuntimeContent with the factories for blend methods and keyframe animations, as one part
 * of CoreLifetimeManager. Each of the two methods takes the same RuntimeContent, calls Register
 * once per factory and then writes an info message to _log. The logger is the only other class
 * member either method touches.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.Animation;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods;
using log4net;

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {
        #region Configure Methods

        /// <summary>
        /// Covers three channel models: intensity, color and RGBW. Each group starts with the same
        /// thirteen base modes, from Normal through Exclusion, and the color and RGBW groups then
        /// add modes of their own. Each factory is passed as the static Factory member of its blend
        /// method type, so no instance is created here.
        /// </summary>
        private void RegisterBlendMethods(RuntimeContent runtimeContent)
        {
            //Intensity
            runtimeContent.Register(NormalIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(MultiplyIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(DivideIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(ScreenIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(OverlayIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(DarkenIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(LightenIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(IntensityDodgeIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(IntensityBurnIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(HardLightIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(SoftLightIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(DifferenceIntensityBlendMethodImpl.Factory);
            runtimeContent.Register(ExclusionIntensityBlendMethodImpl.Factory);

            //Color
            runtimeContent.Register(NormalColorBlendMethodImpl.Factory);
            runtimeContent.Register(MultiplyColorBlendMethodImpl.Factory);
            runtimeContent.Register(DivideColorBlendMethodImpl.Factory);
            runtimeContent.Register(ScreenColorBlendMethodImpl.Factory);
            runtimeContent.Register(OverlayColorBlendMethodImpl.Factory);
            runtimeContent.Register(DarkenColorBlendMethodImpl.Factory);
            runtimeContent.Register(LightenColorBlendMethodImpl.Factory);
            runtimeContent.Register(ColorDodgeColorBlendMethodImpl.Factory);
            runtimeContent.Register(ColorBurnColorBlendMethodImpl.Factory);
            runtimeContent.Register(HardLightColorBlendMethodImpl.Factory);
            runtimeContent.Register(SoftLightColorBlendMethodImpl.Factory);
            runtimeContent.Register(DifferenceColorBlendMethodImpl.Factory);
            runtimeContent.Register(ExclusionColorBlendMethodImpl.Factory);
            // Hue, saturation, color and luminosity appear only in the color group. The intensity
            // and RGBW groups register no counterparts for them.
            runtimeContent.Register(HueColorBlendMethodImpl.Factory);
            runtimeContent.Register(SaturationColorBlendMethodImpl.Factory);
            runtimeContent.Register(ColorColorBlendMethodImpl.Factory);
            runtimeContent.Register(LuminosityColorBlendMethodImpl.Factory);

            //RGBW
            runtimeContent.Register(NormalRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(MultiplyRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(DivideRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(ScreenRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(OverlayRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(DarkenRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(LightenRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(RgbwDodgeRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(RgbwBurnBlendMethodImpl.Factory);
            runtimeContent.Register(HardLightRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(SoftLightRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(DifferenceRgbwBlendMethodImpl.Factory);
            runtimeContent.Register(ExclusionRgbwBlendMethodImpl.Factory);
            // ColorOnly and WhiteOnly appear only in the RGBW group, giving it fifteen
            // registrations against thirteen for intensity and seventeen for color.
            runtimeContent.Register(ColorOnlyBlendMethodImpl.Factory);
            runtimeContent.Register(WhiteOnlyBlendMethodImpl.Factory);

            // Registration runs in sequence, so this message is written only if every Register
            // call above returned without throwing.
            _log.Info("Blending registered successfully.");
        }

        /// <summary>
        /// Registers one property animation factory, then the step factories, then the linear
        /// factories, using the same RuntimeContent as the blend registration.
        /// </summary>
        private void RegisterAnimation(RuntimeContent runtimeContent)
        {
            // A new PropertyAnimationFactory instance is created for this call, unlike the linear
            // factories below, which come from a shared Instance.
            runtimeContent.Register(new PropertyAnimationFactory());

            // Each step factory is a generic instance for one value type, and each is given its
            // own KeyFrameAnimationTypes value through the constructor.
            runtimeContent.Register(new GenericStepAnimationFactory<bool>(KeyFrameAnimationTypes.BoolStepAnimation));
            runtimeContent.Register(new GenericStepAnimationFactory<int>(KeyFrameAnimationTypes.IntStepAnimation));
            runtimeContent.Register(new GenericStepAnimationFactory<long>(KeyFrameAnimationTypes.LongStepAnimation));
            runtimeContent.Register(new GenericStepAnimationFactory<float>(KeyFrameAnimationTypes.FloatStepAnimation));
            runtimeContent.Register(new GenericStepAnimationFactory<double>(KeyFrameAnimationTypes.DoubleStepAnimation));
            // Angles reuse double as their value type, so this registration and the double one
            // above create the same generic type. Only the AngleStepAnimation key passed in
            // separates the two.
            runtimeContent.Register(new GenericStepAnimationFactory<double>(KeyFrameAnimationTypes.AngleStepAnimation));
            runtimeContent.Register(new VectorStepAnimationFactory(KeyFrameAnimationTypes.VectorStepAnimation));

            // The linear factories are taken from static Instance properties rather than
            // constructed. There is no linear bool factory, while angle and vector each have a
            // dedicated linear factory.
            runtimeContent.Register(LinearIntegerAnimationFactory.Instance);
            runtimeContent.Register(LinearLongAnimationFactory.Instance);
            runtimeContent.Register(LinearFloatAnimationFactory.Instance);
            runtimeContent.Register(LinearDoubleAnimationFactory.Instance);
            runtimeContent.Register(LinearAngleAnimationFactory.Instance);
            runtimeContent.Register(LinearVectorAnimationFactory.Instance);

            // As with blending, this message is reached only after every animation factory above
            // has been registered without an exception.
            _log.Info("Animations registered successfully.");
        }

        #endregion
    }
}
