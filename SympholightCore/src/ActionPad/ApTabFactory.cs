/*
 * A shared factory bound to the ApTab content type, whose CreateInstance builds an ApTabImpl from
 * the given owner, id and design-time identificator.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;

namespace SympholightCore.ActionPad
{
	internal class ApTabFactory : ContentObjectFactory
	{
		public static ApTabFactory Instance = new ApTabFactory();

		public ApTabFactory(): base(ApTab.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new ApTabImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
		}
	}
}
