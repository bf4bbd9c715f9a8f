/*
 * Factories that create runtime RGBW blend method objects, one class per blend method content
 * type. Each constructor hands its type to the ContentObjectFactory base. Each CreateInstance
 * builds a fresh Impl of the matching name from the owner, id and design-time identificator it
 * receives, with no further setup. The constructors are internal, so only code in this assembly
 * can create the factories. The class names do not all follow one pattern, so a new blend method
 * needs its own factory here with the matching type and Impl.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects.BlendMethods;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    /// <summary>
    /// Binds ColorOnlyBlendMethod.Type. Each CreateInstance call returns a new
    /// ColorOnlyBlendMethodImpl rather than a shared instance.
    /// </summary>
    internal sealed class ColorOnlyBlendMethodFactory : ContentObjectFactory
    {
        internal ColorOnlyBlendMethodFactory()
            : base(ColorOnlyBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new ColorOnlyBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds DarkenRgbwBlendMethod.Type to a new DarkenRgbwBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class DarkenRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal DarkenRgbwBlendMethodFactory()
            : base(DarkenRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new DarkenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds DifferenceRgbwBlendMethod.Type to a new DifferenceRgbwBlendMethodImpl per
    /// CreateInstance call.
    /// </summary>
    internal sealed class DifferenceRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal DifferenceRgbwBlendMethodFactory()
            : base(DifferenceRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new DifferenceRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds DivideRgbwBlendMethod.Type to a new DivideRgbwBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class DivideRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal DivideRgbwBlendMethodFactory()
            : base(DivideRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new DivideRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds ExclusionRgbwBlendMethod.Type to a new ExclusionRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class ExclusionRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal ExclusionRgbwBlendMethodFactory()
            : base(ExclusionRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new ExclusionRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds HardLightRgbwBlendMethod.Type to a new HardLightRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class HardLightRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal HardLightRgbwBlendMethodFactory()
            : base(HardLightRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new HardLightRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds LightenRgbwBlendMethod.Type to a new LightenRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class LightenRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal LightenRgbwBlendMethodFactory()
            : base(LightenRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new LightenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds MultiplyRgbwBlendMethod.Type to a new MultiplyRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class MultiplyRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal MultiplyRgbwBlendMethodFactory()
            : base(MultiplyRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new MultiplyRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds OverlayRgbwBlendMethod.Type to a new OverlayRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class OverlayRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal OverlayRgbwBlendMethodFactory()
            : base(OverlayRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new OverlayRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds RgbwBurnBlendMethod.Type to a new RgbwBurnBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class RgbwBurnBlendMethodFactory : ContentObjectFactory
    {
        internal RgbwBurnBlendMethodFactory()
            : base(RgbwBurnBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new RgbwBurnBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds RgbwDodgeRgbwBlendMethod.Type to a new RgbwDodgeRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class RgbwDodgeRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal RgbwDodgeRgbwBlendMethodFactory()
            : base(RgbwDodgeRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new RgbwDodgeRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds ScreenRgbwBlendMethod.Type to a new ScreenRgbwBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class ScreenRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal ScreenRgbwBlendMethodFactory()
            : base(ScreenRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new ScreenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds SoftLightRgbwBlendMethod.Type to a new SoftLightRgbwBlendMethodImpl per CreateInstance
    /// call.
    /// </summary>
    internal sealed class SoftLightRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal SoftLightRgbwBlendMethodFactory()
            : base(SoftLightRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new SoftLightRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds WhiteOnlyBlendMethod.Type. Each CreateInstance call returns a new
    /// WhiteOnlyBlendMethodImpl rather than a shared instance.
    /// </summary>
    internal sealed class WhiteOnlyBlendMethodFactory : ContentObjectFactory
    {
        internal WhiteOnlyBlendMethodFactory()
            : base(WhiteOnlyBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new WhiteOnlyBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }

    /// <summary>
    /// Binds NormalRgbwBlendMethod.Type to a new NormalRgbwBlendMethodImpl per CreateInstance call.
    /// </summary>
    internal sealed class NormalRgbwBlendMethodFactory : ContentObjectFactory
    {
        internal NormalRgbwBlendMethodFactory()
            : base(NormalRgbwBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(
            RuntimeContent owner,
            Guid id,
            object designTimeObjectIdentificator)
        {
            return new NormalRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
