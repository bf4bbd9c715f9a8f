/*
 * Declares the content-model schema for a live particle effect: six inspectable tuning properties,
 * one particle-creation method, and the content class and object type that bundle them. The static
 * constructor builds the descriptors first, then the class that lists them, then the type derived
 * from that class, so the order of those statements matters. IsAvailable makes the effect depend
 * on a particle update shader file being present in the user data area, separately from the
 * descriptors.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using System;
    using System.IO;

    using Torverex.Base.Utils;
    using Torverex.Content.Model;
    using Torverex.Content.Model.Attributes;

    using RenderBuffers;

    public static class LiveParticleEffect
    {
        public static string MethodCreateParticle;

        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Both angle properties default to Math.PI / 2. Every property here is created with
        /// ContentObjectPropertyAccess.ReadWriteBeforeActivation.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyGravityAngle;
        public static readonly DoublePropertyDescriptor PropertyDecay;
        public static readonly DoublePropertyDescriptor PropertyFade;
        public static readonly AnglePropertyDescriptor PropertyMovementAngle;
        public static readonly DoublePropertyDescriptor PropertyMovementAngleVariance;
        public static readonly DoublePropertyDescriptor PropertyMovementJitter;

        public static readonly ContentObjectMethodDescriptor MethodDescriptorCreateParticle;

        static LiveParticleEffect()
        {
            // The defaults are: gravity and movement angles Math.PI / 2, decay 0.3, fade 0.7,
            // angle variance and jitter 0. Each descriptor takes its value range from the matching
            // ValueRanges entry.
            PropertyGravityAngle = new AnglePropertyDescriptor("particle_gravity_angle", ContentObjectPropertyAccess.ReadWriteBeforeActivation, Math.PI / 2, ValueRanges.ParticleGravityAngleName, null);
            PropertyDecay = new DoublePropertyDescriptor("particle_decay", ContentObjectPropertyAccess.ReadWriteBeforeActivation, 0.3, ValueRanges.ParticleDecayName, null);
            PropertyFade = new DoublePropertyDescriptor("particle_fade", ContentObjectPropertyAccess.ReadWriteBeforeActivation, 0.7, ValueRanges.ParticleFadeName, null);
            PropertyMovementAngle = new AnglePropertyDescriptor("particle_movement_angle", ContentObjectPropertyAccess.ReadWriteBeforeActivation, Math.PI / 2, ValueRanges.ParticleMovementAngleName, null);
            PropertyMovementAngleVariance = new DoublePropertyDescriptor("particle_movement_angle_variance", ContentObjectPropertyAccess.ReadWriteBeforeActivation, 0, ValueRanges.ParticleMovementAngleVarianceName, null);
            PropertyMovementJitter = new DoublePropertyDescriptor("particle_movement_jitter", ContentObjectPropertyAccess.ReadWriteBeforeActivation, 0, ValueRanges.ParticleMovementJitterName, null);
            // The array fixes the argument order as title, start, end, x, y, luminance, life. All
            // seven are inputs typed as DoubleProperty.Type, and each has its own ValueRanges
            // entry.
            MethodDescriptorCreateParticle = new ContentObjectMethodDescriptor("the_method_create_particle", new[]
                                                                                                                                          {
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "title", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleTitleValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "start", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleStartValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "end", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleEndValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "x", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleXValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "y", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleYValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "luminance", ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleLuminanceValue)
                                                                                                                                              ,
                                                                                                                                              new ContentObjectMethodArgument(DoubleProperty.Type, "life",  ContentObjectMethodArgumentDirection.In, ValueRanges.ParticleLifeValue)
                                                                                                                                          }, null, ValueRanges.ParticleMethodHint);
            // AddAttributes is applied to each descriptor as it is listed, which marks all six
            // properties inspectable. The class is given ColorEffectContentClasses.RenderEffect2D
            // and the single create-particle method descriptor.
            Class = new ContentClass("Live particle effect", "live-particle-effect", ContentClassIds.DefaultCubeImage
                                     , ColorEffectContentClasses.RenderEffect2D, new ContentObjectPropertyDescriptor[]
                                                                                     { PropertyGravityAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()), PropertyDecay.AddAttributes(new ContentObjectPropertyInspectableAttribute()), PropertyFade.AddAttributes(new ContentObjectPropertyInspectableAttribute()), PropertyMovementAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()), PropertyMovementAngleVariance.AddAttributes(new ContentObjectPropertyInspectableAttribute()), PropertyMovementJitter.AddAttributes(new ContentObjectPropertyInspectableAttribute()) }
                                     , new[] { MethodDescriptorCreateParticle });
            // This must follow the Class assignment, since Class.DisplayName and Class.Identifier
            // are read here. Before that, Class is still null and this line would throw.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }

        /// <summary>
        /// Reports whether particle_update.hlsl exists under the CAD versioned path of the Torverex
        /// user-data root. File.Exists returns false rather than throwing for a missing file or an
        /// invalid path string, but a null pathHelper throws before the check.
        /// </summary>
        public static bool IsAvailable(IPathHelper pathHelper)
        {
            return File.Exists(pathHelper.GetPath(SympholightCore.AppConfiguration.RootPathKind.TorverexUserData, SympholightCore.AppConfiguration.VersionedPath.CAD, "particle_update.hlsl"));
        }
    }
}
