/*
 * Content object type that builds its own short description for objects of this type, in the form
 * "Layered <type name of the layers property> on <short text of the background slot>". Objects of
 * any other type get the base description.
 */
using System;

namespace Torverex.Content.Model
{
	internal sealed class LayeredEffectType : ContentObjectType
	{
		public LayeredEffectType(string name, string identifier, ContentClass contentClass)
				: base(name, identifier, contentClass)
		{
		}

		public override string DescribeShort(DesignTimeContentObject spec)
		{
			if (spec.Type == this)
			{
				var layersProperty = spec.FindPropertyByIdentifier(LayeredEffect.PropertyNameLayers);
				var background = spec.FindPropertyByIdentifier(LayeredEffect.PropertyNameBackground);
			    return "Layered " + layersProperty.Description.Type.Name + " on " + DescribeSlotShort(background);
			}

			return base.DescribeShort(spec);
		}
	}
}
