/*
 * Describes the 2D particle effect to the content model. It builds an enum property type for the
 * emitter kind, eighteen property descriptors with their defaults, a content class registered as
 * ParticleEffect2D under RenderEffect2D that lists all eighteen, and a content object type that
 * wraps that class. The static constructor assigns fields strictly in dependency order: the enum
 * type comes before the emitter-kind descriptor that takes it, every descriptor comes before the
 * class array that reads it, and the class comes before the type. Moving an assignment later than
 * its first use would pass a null static field to a constructor.
 */
using System;
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class ParticleEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;
		/// <summary>
		/// This field is private because only PropertyEmitterKind uses it. Its registered name is
		/// prefixed with the content class name ParticleEffect2D, not with the C# class name
		/// ParticleEffect.
		/// </summary>
		private static readonly EnumPropertyType<EmitterKind> EmitterKindType;

		/// <summary>
		/// Only this descriptor carries the InitOnly, Virtual and Inspecable access flags; every
		/// other descriptor in this class is registered with Public alone.
		/// </summary>
		public static readonly ProPhotoColorCollectionPropertyDescriptor PropertyColors;
		public static readonly EnumPropertyDescriptor<EmitterKind> PropertyEmitterKind;
		public static readonly IntPropertyDescriptor PropertyParticlesMax;
		/// <summary>
		/// Size, acceleration and lifetime are each split into a Min and a Max descriptor, each
		/// with its own default.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertySizeMin, PropertySizeMax;
		public static readonly DoublePropertyDescriptor PropertyAccelMin, PropertyAccelMax;
		public static readonly DoublePropertyDescriptor PropertyGravity;
		public static readonly AnglePropertyDescriptor PropertyGravityAngle;
		public static readonly DoublePropertyDescriptor PropertyDecay, PropertyFade;
		public static readonly AnglePropertyDescriptor PropertyMovementAngle;
		public static readonly DoublePropertyDescriptor PropertyMovementAngleVariance;
		public static readonly DoublePropertyDescriptor PropertyMovementSpeed;
		public static readonly DoublePropertyDescriptor PropertyMovementJitter;
		public static readonly TimePropertyDescriptor PropertyStartupTime;
		public static readonly TimePropertyDescriptor PropertyLifeimeMin;
		public static readonly TimePropertyDescriptor PropertyLifeimeMax;

		#endregion

		#region Constructor

		static ParticleEffect()
		{
			// This is built before PropertyEmitterKind, which takes it as its property type
			// argument.
			EmitterKindType				= new EnumPropertyType<EmitterKind>(	"ParticleEffect2D.EmitterKind"									);

			// Colors starts as null rather than as an empty collection.
			PropertyColors				= new ProPhotoColorCollectionPropertyDescriptor(										"Colors",
																															ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																															(CollectionPropertyValue<ProPhotoColor>) null,
																															Strings		.ParticleEffect_PropertyColors				);

			PropertyEmitterKind			= new EnumPropertyDescriptor<EmitterKind>(												"EmitterKind",
																															ContentObjectPropertyAccess.Public,
																															EmitterKindType,
																															EmitterKind.Side,
																															Strings		.ParticleEffect_PropertyEmitterKind			);

			PropertyParticlesMax		= new IntPropertyDescriptor(															"ParticlesMax",
																															ContentObjectPropertyAccess.Public,
																															300,
																															Strings		.ParticleEffect_PropertyParticlesMax		);

			// With these defaults the size bounds are 0.05 and 0.15, so the spread is 0.10 and the
			// midpoint is 0.10.
			PropertySizeMin				= new DoublePropertyDescriptor(															"SizeMin",
																															ContentObjectPropertyAccess.Public,
																															0.05,
																															Strings		.ParticleEffect_PropertySizeMin				);
			PropertySizeMax				= new DoublePropertyDescriptor(															"SizeMax",
																															ContentObjectPropertyAccess.Public,
																															0.15,
																															Strings		.ParticleEffect_PropertySizeMax				);
			
			// The literal 00 is plain zero, so both acceleration bounds start at 0 with no spread
			// between them.
			PropertyAccelMin			= new DoublePropertyDescriptor(															"AccelMin",
																															ContentObjectPropertyAccess.Public,
																															00,
																															Strings		.ParticleEffect_PropertyAccelMin			);
			PropertyAccelMax			= new DoublePropertyDescriptor(															"AccelMax",
																															ContentObjectPropertyAccess.Public,
																															00,
																															Strings		.ParticleEffect_PropertyAccelMax			);

			PropertyGravity				= new DoublePropertyDescriptor(															"Gravity",
																															ContentObjectPropertyAccess.Public,
																															0.03,
																															Strings		.ParticleEffect_PropertyGravity				);
			// This default is written as an expression, Math.PI / 2.0, which is about 1.5708.
			// MovementAngle's default below is the literal 4.71238898, which equals 3 × π / 2 to
			// eight decimal places, so the two defaults differ by π up to that rounding.
			PropertyGravityAngle		= new AnglePropertyDescriptor(															"GravityAngle",
																															ContentObjectPropertyAccess.Public,
																															Math.PI / 2.0,
																															Strings		.ParticleEffect_PropertyGravityAngle		);

			// Decay (0.7) and Fade (0.9) are plain doubles and get no range attribute in the class
			// array, unlike the three time properties.
			PropertyDecay				= new DoublePropertyDescriptor(															"Decay",
																															ContentObjectPropertyAccess.Public,
																															0.7,
																															Strings		.ParticleEffect_PropertyDecay				);
			
			PropertyFade				= new DoublePropertyDescriptor(															"Fade",
																															ContentObjectPropertyAccess.Public,
																															0.9,
																															Strings		.ParticleEffect_PropertyFade				);

			PropertyMovementAngle		= new AnglePropertyDescriptor(															"MovementAngle",
																															ContentObjectPropertyAccess.Public,
																															4.71238898,
																															Strings		.ParticleEffect_PropertyMovementAngle		);

			// The variance is a DoublePropertyDescriptor, not an AnglePropertyDescriptor like
			// MovementAngle, and it defaults to 0.2.
			PropertyMovementAngleVariance
										= new DoublePropertyDescriptor(															"MovementAngleVariance",
																															ContentObjectPropertyAccess.Public,
																															0.2,
																															Strings		.ParticleEffect_PropertyMovementAngleVariance);

			PropertyMovementSpeed		= new DoublePropertyDescriptor(															"MovementSpeed",
																															ContentObjectPropertyAccess.Public,
																															0.3,
																															Strings		.ParticleEffect_PropertyMovementSpeed		);
			
			// Like acceleration, jitter defaults to the literal 00, which is zero.
			PropertyMovementJitter		= new DoublePropertyDescriptor(															"MovementJitter",
																															ContentObjectPropertyAccess.Public,
																															00,
																															Strings		.ParticleEffect_PropertyMovementJitter		);

			// StartupTime defaults to 15000000, and both lifetime bounds default to 10000000. The
			// startup default is therefore 1.5 times the lifetime default, and min equals max
			// until one of them is changed.
			PropertyStartupTime			= new TimePropertyDescriptor(															"StartupTime",
																															ContentObjectPropertyAccess.Public,
																															15000000L,
																															Strings		.ParticleEffect_PropertyStartupTime			);

			// The spelling Lifeime is part of the registered property name string, so changing
			// that string changes the name the property is registered under.
			PropertyLifeimeMin			= new TimePropertyDescriptor(															"LifeimeMin",
																															ContentObjectPropertyAccess.Public,
																															10000000L,
																															Strings		.ParticleEffect_PropertyLifeimeMin			);

			PropertyLifeimeMax			= new TimePropertyDescriptor(															"LifeimeMax",
																															ContentObjectPropertyAccess.Public,
																															10000000L,
																															Strings		.ParticleEffect_PropertyLifeimeMax			);

			// This ContentClass call passes no category argument, unlike the media effects, so the
			// description is followed directly by the base class. In the array, only the three
			// time descriptors get a value range of 0 to long.MaxValue in addition to the
			// inspectable attribute; every other entry gets the inspectable attribute alone.
			Class							= new ContentClass(	"ParticleEffect2D",
																"Particles",
																Strings		.ParticleEffect_ClassDescription,
																ColorEffectContentClasses.RenderEffect2D,
																new ContentObjectPropertyDescriptor[]
																{
																	PropertyColors.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyEmitterKind.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyParticlesMax.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertySizeMin.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertySizeMax.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyAccelMin.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyAccelMax.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyGravity.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyGravityAngle.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyDecay.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyFade.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyMovementAngle.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyMovementAngleVariance.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyMovementSpeed.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyMovementJitter.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute()
																	),
																	PropertyStartupTime		.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute		(														),
																		new ContentObjectPropertyValueRangeAttribute		(	0L,	long.MaxValue					)
																	),
																	PropertyLifeimeMin		.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute		(														),
																		new ContentObjectPropertyValueRangeAttribute		(	0L,	long.MaxValue					)
																	),
																	PropertyLifeimeMax		.AddAttributes
																	(
																		new ContentObjectPropertyInspectableAttribute		(														),
																		new ContentObjectPropertyValueRangeAttribute		(	0L,	long.MaxValue					)
																	)
																},
																(IEnumerable<ContentObjectMethodDescriptor>) null			);
			
			// The type reuses the class's name and title, ParticleEffect2D and Particles, and must
			// come after the class is assigned.
			Type						= new ContentObjectType(	"ParticleEffect2D",
																	"Particles",
																	Class										);
		}

		#endregion
	}
}
