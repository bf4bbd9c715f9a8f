/*
 * Provides a factory for tiling effect classes and types. CreateClass combines the shared
 * TilingEffect class with a caller-given base and adds an effect reference slot plus column and
 * row counts. CreateType returns a type whose short description begins with "Tiling: " followed by
 * the slot's short text. Both rely on PropertyNameEffect as the slot identifier, the same
 * EffectType string that TangentialEffect uses.
 */
using System;
using Torverex.Content.Model.Attributes;
namespace Torverex.Content.Model.PositionMappedEffects
{
	public static class TilingEffect
	{
		public static readonly string PropertyNameEffect = "EffectType";

		/// <summary>
		/// Its identifier is LinearEffect rather than the display name, so lookups by identifier
		/// must use that string. Unlike TangentialEffect.Class, it has no parent.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(
			displayName: "TilingEffect",
			identifier: "LinearEffect",
			description: ContentClassDescriptions.TilingEffect
		);

		/// <summary>
		/// Columns and Rows both default to 2 and receive a declared range of 1 to Int32.MaxValue
		/// when they are attached in CreateClass.
		/// </summary>
		public static readonly IntPropertyDescriptor PropertyColumns = new IntPropertyDescriptor (
			name: "Columns",
			access: ContentObjectPropertyAccess.FullAccess,
			initialValue: 2,
			description: PropertyDescriptions.Columns
		);

		public static readonly IntPropertyDescriptor PropertyRows = new IntPropertyDescriptor (
			name: "Rows",
			access: ContentObjectPropertyAccess.FullAccess,
			initialValue: 2,
			description: PropertyDescriptions.Rows
		);

		public static ContentClass CreateClass (
			string name,
			string identifier,
			string description,
			ContentClass baseClass,
			ObjectRefPropertyType effectPropertyType
		)
		{
			// The slot descriptor is new on each call, with the display name IntensityEffect, and
			// is marked inspectable and shown on the timeline.
			return new ContentClass(
				displayName: name,
				identifier: identifier,
				description: description,
				parentA: Class,
				parentB: baseClass,

				properties: new ContentObjectPropertyDescriptor[] {
					new ObjectRefPropertyDescriptor (
						identifier: PropertyNameEffect, 
                        displayName: "IntensityEffect",
						access: ContentObjectPropertyAccess.FullAccess,
                        type: effectPropertyType,
						description: PropertyDescriptions.TilingEffectType
					)
					.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyTimelineRepresentedAttribute()
					),
					PropertyColumns.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(
							min: 1,
							max: Int32.MaxValue
						)
					),
					PropertyRows.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(
							min: 1,
							max: Int32.MaxValue
						)
					)
				}
			);
		}

		public static ContentObjectType CreateType (
			string name,
			string identifier,
			ContentClass contentClass
		)
		{
			// A class that is not of kind Class raises an ArgumentException naming contentClass.
			if (!contentClass.IsKindOf(Class))
			    throw new System.ArgumentException("Tiling effect type needs to be of kind TilingEffect.Class.", "contentClass");
			return new TilingEffectTypeInternal(
				name: name,
				identifier: identifier,
				contentClass: contentClass
			);
		}
	}

	internal sealed class TilingEffectTypeInternal : ContentObjectType
	{
		public TilingEffectTypeInternal(
			string name,
			string identifier,
			ContentClass contentClass
		) : base(name, identifier, contentClass)
		{
		}

		public override string DescribeShort(DesignTimeContentObject spec)
		{
			// Only an object whose type is this exact instance gets the prefix; any other object
			// uses the base description.
			if (ReferenceEquals(spec.Type, this))
				return "Tiling: " + DescribeSlotShort(spec.FindPropertyByIdentifier(TilingEffect.PropertyNameEffect));
			return base.DescribeShort(spec);
		}
	}
}
