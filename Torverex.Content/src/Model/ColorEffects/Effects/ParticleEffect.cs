namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using Attributes;
	using Contracts.Content;
	using Contracts.Internal.Content;
	using Torverex.Content.Model.PositionMappedEffects;
	using Properties;
	using Scripting.Compatibility;

	/// <summary>
	///   Descriptions of the properties of the Particle 2D effect for external use (aka the Content Class Particle 2D content object).
	/// </summary>
	public static class ParticleEffect
	{
		/// <summary>
		///   Compound property descriptor constructed by <see cref="PropertyColors" />, <see cref="PropertyMovementAngle" />,
		///   <see cref="PropertyMovementAngleVariance" />, <see cref="PropertyMovementJitter" />, <see cref="PropertyMovementSpeed" />,
		///   <see cref="PropertyParticlesMax" />, <see cref="PropertySizeMin" />, <see cref="PropertySizeMax" />, and the further
		///   particle properties, based on <see cref="ColorEffectContentClasses.RenderEffect2D" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation Particle Effect content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Private property type of the property descriptor <see cref="PropertyEmitterKind" />, also representing the set of
		///   valid values.
		/// </summary>
		private static readonly EnumPropertyType<EmitterKind> EmitterKindType;


		/// <summary>
		///   Descriptor of the property 'Colors', also determining a <see cref="CollectionPropertyValue{T}" /> of
		///   <see cref="ProPhotoColor" />.
		/// </summary>
		public static readonly ProPhotoColorCollectionPropertyDescriptor PropertyColors;


		/// <summary>
		///   Descriptor of the property 'Emitter kind', also determining an instance of <see cref="EnumPropertyValue{T}" /> of
		///   <see cref="EmitterKind" />.
		/// </summary>
		public static readonly EnumPropertyDescriptor<EmitterKind> PropertyEmitterKind;


		/// <summary>
		///   Descriptor of the property 'Particle max', also determining a <see cref="IntPropertyValue" />.
		/// </summary>
		public static readonly IntPropertyDescriptor PropertyParticlesMax;


		/// <summary>
		///   Descriptor of the property 'Size min', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertySizeMin;


		/// <summary>
		///   Descriptor of the property 'Size max', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertySizeMax;


		/// <summary>
		///   Descriptor of the property 'Accel min', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyAccelMin;


		/// <summary>
		///   Descriptor of the property 'Accel max', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyAccelMax;


		/// <summary>
		///   Descriptor of the property 'Gravity', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyGravity;


		/// <summary>
		///   Descriptor of the property 'Gravity angle', also determining a <see cref="AnglePropertyValue" />.
		/// </summary>
		public static readonly AnglePropertyDescriptor PropertyGravityAngle;


		/// <summary>
		///   Descriptor of the property 'Decay', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyDecay;


		/// <summary>
		///   Descriptor of the property 'Fade', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyFade;


		/// <summary>
		///   Descriptor of the property 'Movement angle', also determining a <see cref="AnglePropertyValue" />.
		/// </summary>
		public static readonly AnglePropertyDescriptor PropertyMovementAngle;


		/// <summary>
		///   Descriptor of the property 'Movement variance', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyMovementAngleVariance;


		/// <summary>
		///   Descriptor of the property 'Movement speed', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyMovementSpeed;


		/// <summary>
		///   Descriptor of the property 'Movement jitter', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyMovementJitter;


		/// <summary>
		///   Descriptor of the property 'Startup time', also determining a <see cref="TimePropertyValue" />.
		/// </summary>
		public static readonly TimePropertyDescriptor PropertyStartupTime;


		/// <summary>
		///   Descriptor of the property 'Lifetime min', also determining a <see cref="TimePropertyValue" />.
		/// </summary>
		public static readonly TimePropertyDescriptor PropertyLifetimeMin;


		/// <summary>
		///   Descriptor of the property 'Lifetime max', also determining a <see cref="TimePropertyValue" />.
		/// </summary>
		public static readonly TimePropertyDescriptor PropertyLifetimeMax;


		/// <summary>
		///   Initializes static members of the <see cref="ParticleEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static ParticleEffect()
		{
			// The enum property type is created first because the emitter kind descriptor takes it
			// as an argument.
			EmitterKindType = new EnumPropertyType<EmitterKind>("Emitter kind");

			// The colour collection has no default value, so a new particle effect starts without
			// any colours assigned.
			PropertyColors = new ProPhotoColorCollectionPropertyDescriptor(
				"Colors",
				ContentObjectPropertyAccess.FullAccess,
				null,
				"Farben",
				null);

			// Almost every particle property uses DesignTimeOnly access, unlike the FullAccess
			// media and fade properties. The only exception is the colour collection above.
			PropertyEmitterKind = new EnumPropertyDescriptor<EmitterKind>(
				"Emitter kind",
				ContentObjectPropertyAccess.DesignTimeOnly,
				EmitterKindType,
				EmitterKind.Side,
				"Emitter-Art",
				null);

			// At most 300 particles by default; the class gives this no range attribute, so zero
			// or negative counts are not excluded here.
			PropertyParticlesMax = new IntPropertyDescriptor(
				"Particle max",
				ContentObjectPropertyAccess.DesignTimeOnly,
				300,
				"Maxmimum Partikel",
				null);

			// The size defaults are 0.05 and 0.15, so each particle's size starts between these
			// two values. Nothing here enforces that the minimum stays at or below the maximum.
			PropertySizeMin = new DoublePropertyDescriptor(
				"Size min",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.05d,
				"Minimum Größe",
				null);

			PropertySizeMax = new DoublePropertyDescriptor(
				"Size max",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.15d,
				"Maximum Größe",
				null);

			// Acceleration minimum and maximum both default to 0.
			PropertyAccelMin = new DoublePropertyDescriptor(
				"Accel min",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0d,
				"Min Beschleunigung",
				null);

			PropertyAccelMax = new DoublePropertyDescriptor(
				"Accel max",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0d,
				"Max Beschleunigung",
				null);

			// Gravity defaults to 0.03, acting along the gravity angle below.
			PropertyGravity = new DoublePropertyDescriptor(
				"Gravity",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.03,
				"Gravitation",
				null);

			// The angle is given in radians: π/2, which is about 1.5708.
			PropertyGravityAngle = new AnglePropertyDescriptor(
				"Gravity angle",
				ContentObjectPropertyAccess.DesignTimeOnly,
				Math.PI / 2,
				"Winkel der Gravitation",
				null);

			PropertyDecay = new DoublePropertyDescriptor(
				"Decay",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.7d,
				"Zerfall",
				null);

			PropertyFade = new DoublePropertyDescriptor(
				"Fade",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.9d,
				"Ausblenden",
				null);

			// This default, 4.71238898, is 3π/2 in radians, rounded to eight decimal places.
			PropertyMovementAngle = new AnglePropertyDescriptor(
				"Movement angle",
				ContentObjectPropertyAccess.DesignTimeOnly,
				4.71238898d,
				"Bewegungswinkel",
				null);

			// This descriptor is a plain double rather than an angle descriptor, and its default
			// is 0.2.
			PropertyMovementAngleVariance = new DoublePropertyDescriptor(
				"Movement variance",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.2d,
				"Streuung",
				null);

			PropertyMovementSpeed = new DoublePropertyDescriptor(
				"Movement speed",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0.3d,
				"Bewegungsgeschwindigkeit",
				null);

			PropertyMovementJitter = new DoublePropertyDescriptor(
				"Movement jitter",
				ContentObjectPropertyAccess.DesignTimeOnly,
				0d,
				"Bewegungszittern",
				null);

			// Time defaults are given in ticks: 1500 ms × 10,000 ticks/ms = 15,000,000 ticks. Both
			// lifetimes default to 1000 ms, or 10,000,000 ticks.
			PropertyStartupTime = new TimePropertyDescriptor(
				"Startup time",
				ContentObjectPropertyAccess.DesignTimeOnly,
				1500 * TimeSpan.TicksPerMillisecond,
				"Startzeit",
				null);

			PropertyLifetimeMin = new TimePropertyDescriptor(
				"Lifetime min",
				ContentObjectPropertyAccess.DesignTimeOnly,
				1000 * TimeSpan.TicksPerMillisecond,
				"Min Lebensdauer",
				null);

			PropertyLifetimeMax = new TimePropertyDescriptor(
				"Lifetime max",
				ContentObjectPropertyAccess.DesignTimeOnly,
				1000 * TimeSpan.TicksPerMillisecond,
				"Max Lebensdauer",
				null);

			// Unlike the media effects, the particle class has no AspectRatioAdaptable base. Only
			// the three time properties receive a range, from 0 to long.MaxValue ticks, which
			// excludes negative durations.
			Class = new ContentClass(
				"Particle effect",
				"Partikeleffekt",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyColors.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyEmitterKind.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyParticlesMax.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertySizeMin.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertySizeMax.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyAccelMin.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyAccelMax.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyGravity.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyGravityAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyDecay.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyFade.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyMovementAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyMovementAngleVariance.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyMovementSpeed.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyMovementJitter.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyStartupTime.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
					PropertyLifetimeMin.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
					PropertyLifetimeMax.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue))
				},
				null);

			// The type shares its names with the class.
			Type = new ContentObjectType("Particle effect", "Partikeleffekt", Class);
		}
	}
}
