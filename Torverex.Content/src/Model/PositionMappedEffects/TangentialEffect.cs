/*
 * Provides a factory for tangential effect classes and types. CreateClass joins the shared
 * TangentialEffect class with a caller-given base and adds an effect reference slot plus cycle and
 * fill-exterior settings. CreateType wraps a matching class in a type whose short description
 * names that slot. The slot identifier in PropertyNameEffect ties the two together, since
 * DescribeShort looks the property up by it.
 */
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.PositionMappedEffects
{
	public static class TangentialEffect
	{
		public static readonly string PropertyNameEffect = "EffectType";

		/// <summary>
		/// Shared first parent of every class built by CreateClass; it derives from
		/// RatioAdaptable.Class.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(
			displayName: "TangentialEffect",
			identifier: "TangentialEffect",
			description: ContentClassDescriptions.TangentialEffect,
			parent: RatioAdaptable.Class
		);

		public static readonly DoublePropertyDescriptor PropertyCycles = new DoublePropertyDescriptor (
			name: "Cycles",
			access: ContentObjectPropertyAccess.FullAccess,
			initialValue: 0.0,
			description: PropertyDescriptions.Cycles
		);

		public static readonly BoolPropertyDescriptor PropertyFillExterior = new BoolPropertyDescriptor (
			name: "FillExterior",
			access: ContentObjectPropertyAccess.FullAccess,
			initialValue: true,
			description: PropertyDescriptions.FillExterior
		);

		public static ContentClass CreateClass (
			string name,
			string identifier,
			string description,
			ContentClass baseClass,
			ObjectRefPropertyType effectPropertyType
		)
		{
			// Each call makes a new effect reference descriptor with the caller's property type,
			// marked inspectable and shown on the timeline. Cycles (default 0.0) and FillExterior
			// (default true) come from the static descriptors above.
			return new ContentClass(
				displayName: name,
				identifier: identifier,
				description: description,
				parentA: Class,
				parentB: baseClass,

				properties: new ContentObjectPropertyDescriptor[] {
					new ObjectRefPropertyDescriptor (
						identifier: PropertyNameEffect, 
                        displayName: "TangentialEffect",
						access: ContentObjectPropertyAccess.FullAccess,
                        type: effectPropertyType,
						description: PropertyDescriptions.TangentialEffectType
					)
					.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyTimelineRepresentedAttribute()
					),
					PropertyCycles.AddAttributes(
						new ContentObjectPropertyInspectableAttribute()
					),
					PropertyFillExterior.AddAttributes(
						new ContentObjectPropertyInspectableAttribute()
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
			// A class that is not of kind Class is rejected with an ArgumentException naming
			// contentClass; classes from CreateClass list Class as their first parent.
			if (!contentClass.IsKindOf(Class))
			    throw new System.ArgumentException("Tangential effect type needs to be of kind TangentialEffect.Class.", "contentClass");
			return new TangentialEffectTypeInternal(
				name: name,
				identifier: identifier,
				contentClass: contentClass
			);
		}
	}

	internal sealed class TangentialEffectTypeInternal : ContentObjectType
	{
		public TangentialEffectTypeInternal(
			string name,
			string identifier,
			ContentClass contentClass
		) : base(name, identifier, contentClass)
		{
		}

		public override string DescribeShort(DesignTimeContentObject spec)
		{
			// The prefix is used only when the object's type is this exact instance, compared by
			// reference. Such an object gets "Tangential: " followed by the short text of its
			// EffectType slot, and every other case falls back to the base description.
			if (ReferenceEquals(spec.Type, this))
				return "Tangential: " + DescribeSlotShort(spec.FindPropertyByIdentifier(TangentialEffect.PropertyNameEffect));
			return base.DescribeShort(spec);
		}
	}
}
