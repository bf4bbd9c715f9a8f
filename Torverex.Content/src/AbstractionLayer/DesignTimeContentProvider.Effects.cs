using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Content.Effects;

namespace Torverex.Content.AbstractionLayer
{
	public partial class DesignTimeContentProvider
	{
		/// <summary>
		/// Collects the effects of the given kind from every sequence of the show, read on the
		/// synchronization target so the content does not change meanwhile.
		/// </summary>
		public IEnumerable<TEffect> GetEffects<TEffect>() where TEffect : IEffect
		{
			var effects = new List<TEffect>();
			_synchronizationTarget.ExecuteSynchronized(() =>
			{
				foreach (DesignTimeContentObject sequence in _designTimeContent.GetElementsByClass(Sequence.Class))
				{
					ConvertTo(ref effects, sequence);
				}
			});
			return effects;
		}
	}
}
