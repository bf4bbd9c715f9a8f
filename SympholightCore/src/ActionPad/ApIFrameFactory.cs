/*
 * Creates the runtime objects for ApIFrame content. The factory is bound to ApIFrame.Type, and
 * CreateInstance returns a new ApIFrameImpl built from the owner, id and design-time
 * identificator, using the base's ManufacturedType.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using System;

namespace SympholightCore.ActionPad
{
    class ApIFrameFactory : ContentObjectFactory
    {
        public ApIFrameFactory()
            : base(ApIFrame.Type)
        {
        }

        #region Implementation of ContentObjectFactory
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ApIFrameImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }
        #endregion

        /// <summary>
        /// A single shared factory, created when the class is first initialized.
        /// </summary>
        public static ApIFrameFactory Instance = new ApIFrameFactory();

    }
}
