/*
 * Describes the live particle effect: a 2D render effect class with six design-time particle
 * properties and one scriptable CreateParticle method, plus a content object type for it. The
 * descriptors are field initializers, so they exist before the static constructor gathers them
 * into the class. IsAvailable is a separate check for whether the emitter library file is
 * installed; the class and type are built whether or not that file exists.
 */
using System;
using System.IO;
using Torverex.Content.Model.Attributes;
using Torverex.Contracts.Internal;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class LiveParticleEffect
	{
		public static string MethodCreateParticle;


		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		/// <summary>
		/// All six properties use DesignTimeOnly access, unlike the FullAccess properties of the
		/// gradient effect. Both angle properties default to Math.PI / 2, which is 90 degrees when
		/// read as radians.
		/// </summary>
		public static readonly AnglePropertyDescriptor PropertyGravityAngle = new AnglePropertyDescriptor("Particle gravity angle", ContentObjectPropertyAccess.DesignTimeOnly, Math.PI / 2, "QY");
		public static readonly DoublePropertyDescriptor PropertyDecay = new DoublePropertyDescriptor("Average semi-life time of particles, seconds", ContentObjectPropertyAccess.DesignTimeOnly, 0.3, "LY");
		public static readonly DoublePropertyDescriptor PropertyFade = new DoublePropertyDescriptor("Fade-in/fade-out range", ContentObjectPropertyAccess.DesignTimeOnly, 0.7, "PY");
		public static readonly AnglePropertyDescriptor PropertyMovementAngle = new AnglePropertyDescriptor("Particle movement angle", ContentObjectPropertyAccess.DesignTimeOnly, Math.PI / 2, "AY");
		public static readonly DoublePropertyDescriptor PropertyMovementAngleVariance = new DoublePropertyDescriptor("Particle movement angle variance", ContentObjectPropertyAccess.DesignTimeOnly, 0, "IY");
		public static readonly DoublePropertyDescriptor PropertyMovementJitter = new DoublePropertyDescriptor("Particle movement angle jitter", ContentObjectPropertyAccess.DesignTimeOnly, 0, "GY");

		/// <summary>
		/// Declares CreateParticle with seven double inputs, all marked In. Their descriptions give
		/// start positions on a 0..1 range and grow rates in pixels per second. null follows the
		/// argument array, and the final string is the method's description.
		/// </summary>
		public static readonly ContentObjectMethodDescriptor MethodDescriptorCreateParticle = new ContentObjectMethodDescriptor("CreateParticle",
						new ContentObjectMethodArgument[] {
							new ContentObjectMethodArgument(DoubleProperty.Type, "Frequency", ContentObjectMethodArgumentDirection.In, "Particle frequency in Hz"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "MaxGrowRate", ContentObjectMethodArgumentDirection.In, "Particle maximal grows rate in px/sec"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "MinGrowRate", ContentObjectMethodArgumentDirection.In, "Particle minimal grows rate in px/sec"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "PositionX", ContentObjectMethodArgumentDirection.In, "Particle start X position on 0..1 range"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "PositionY", ContentObjectMethodArgumentDirection.In, "Particle start Y position on 0..1 range"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "SizeMargin", ContentObjectMethodArgumentDirection.In, "Size of area around the microphone array to create particles in units where 1.0 is the distance between speakers average"),
							new ContentObjectMethodArgument(DoubleProperty.Type, "SpeedFactor", ContentObjectMethodArgumentDirection.In, "Particle move speed factor, default to 1.0") },
						null, "Creates a particle");


		static LiveParticleEffect()
		{
			// The class receives the method descriptor array alongside its property descriptors,
			// so CreateParticle is declared as part of Live Particle Effect.
			Class = new ContentClass("LiveParticleEffect", "Live Particle Effect", ObjectIcons.LiveParticles, ColorEffectContentClasses.RenderEffect2D,
				new ContentObjectPropertyDescriptor[] {
					PropertyGravityAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyDecay.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyFade.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
						PropertyMovementAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
						PropertyMovementAngleVariance.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
						PropertyMovementJitter.AddAttributes(new ContentObjectPropertyInspectableAttribute())
				},
				new ContentObjectMethodDescriptor[] {
						MethodDescriptorCreateParticle
					}
					);

			Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
		}

		/// <summary>
		/// Builds the library path under the local data root through the passed-in path helper,
		/// then reports whether a file exists there. File.Exists returns false instead of throwing
		/// when the path is empty, invalid or not accessible, so a failed lookup reads as
		/// unavailable.
		/// </summary>
		public static bool IsAvailable(IPathHelper pathHelper) {
			var path = pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, @"BasicEmitter\LiveParticleEffectLib.dll");
			return File.Exists(path);
		}

	}
}
