/*
 * Builds runtime objects for ApContent: the base constructor receives ApContent.Type, and
 * CreateInstance returns a new ApContentImpl for each call.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;

namespace SympholightCore.ActionPad
{
    sealed class ApContentFactory : ContentObjectFactory
    {
        public static ApContentFactory Instance = new ApContentFactory();

        public ApContentFactory()
          : base(ApContent.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Owner, id and design-time identificator pass through unchanged; no instance is
            // reused.
            return new ApContentImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
