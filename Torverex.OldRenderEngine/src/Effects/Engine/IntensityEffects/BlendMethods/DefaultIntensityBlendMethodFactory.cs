/*
 * Factories that create runtime intensity blend method objects. Each class passes one blend
 * method's content type to the ContentObjectFactory base. In CreateInstance it returns a new
 * matching Impl object, passing the owner, id and design-time identificator through unchanged. The
 * constructors are internal, so instances are made only within this assembly.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Scripting.Compatibility;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
    /// <summary>
    /// Binds HardLightIntensityBlendMethod.Type. Each CreateInstance call returns a new
    /// HardLightIntensityBlendMethodImpl rather than a shared one.
    /// </summary>
    internal sealed class HardLightIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal HardLightIntensityBlendMethodFactory()
            : base(HardLightIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new HardLightIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds IntensityBurnIntensityBlendMethod.Type to a new IntensityBurnIntensityBlendMethodImpl
    /// per CreateInstance call.
    /// </summary>
    internal sealed class IntensityBurnIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal IntensityBurnIntensityBlendMethodFactory()
            : base(IntensityBurnIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new IntensityBurnIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds IntensityDodgeIntensityBlendMethod.Type to a new
    /// IntensityDodgeIntensityBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class IntensityDodgeIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal IntensityDodgeIntensityBlendMethodFactory()
            : base(IntensityDodgeIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new IntensityDodgeIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds LightenIntensityBlendMethod.Type to a new LightenIntensityBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class LightenIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal LightenIntensityBlendMethodFactory()
            : base(LightenIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new LightenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds MultiplyIntensityBlendMethod.Type to a new MultiplyIntensityBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class MultiplyIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal MultiplyIntensityBlendMethodFactory()
            : base(MultiplyIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new MultiplyIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds NormalIntensityBlendMethod.Type to a new NormalIntensityBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class NormalIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal NormalIntensityBlendMethodFactory()
            : base(NormalIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new NormalIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds OverlayIntensityBlendMethod.Type to a new OverlayIntensityBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class OverlayIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal OverlayIntensityBlendMethodFactory()
            : base(OverlayIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new OverlayIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds ScreenIntensityBlendMethod.Type to a new ScreenIntensityBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class ScreenIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal ScreenIntensityBlendMethodFactory()
            : base(ScreenIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new ScreenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds SoftLightIntensityBlendMethod.Type to a new SoftLightIntensityBlendMethodImpl per
    /// CreateInstance call. The design-time identificator is forwarded untouched, as in every
    /// factory here.
    /// </summary>
    internal sealed class SoftLightIntensityBlendMethodFactory : ContentObjectFactory
    {
        internal SoftLightIntensityBlendMethodFactory()
            : base(SoftLightIntensityBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new SoftLightIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
