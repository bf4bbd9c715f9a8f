/*
 * Builds the short label for scene effect objects.
 */
namespace Torverex.Content.Model
{
	internal sealed class SceneEffectType : ContentObjectType
	{
		public SceneEffectType(string name, string identifier, ContentClass contentClass) : base(name, identifier, contentClass)
		{
		}

		public override string DescribeShort(DesignTimeContentObject spec)
		{
			// Only objects whose type is this very instance get the "Effect for" text plus the
			// short text of their scene slot; all others use the base description.
			if (spec.Type == this)
			{
				return "Effect for " + DescribeSlotShort(spec.FindPropertyByIdentifier(SceneEffect.PropertyNameScene));
			}

			return base.DescribeShort(spec);
		}
	}
}
