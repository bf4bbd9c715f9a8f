/*
 * Creates runtime password text objects for the ApPasswordText content type.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Ap password text content factory.
    /// </summary>
    internal class ApPasswordTextFactory : ContentObjectFactory
    {
        /// <summary>
        /// One shared factory; the public constructor still lets other instances be created.
        /// </summary>
        public static ApPasswordTextFactory Instance = new ApPasswordTextFactory();
        /// <summary>
        /// Each new object gets the factory's ManufacturedType.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) =>
            new ApPasswordTextImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);

        public ApPasswordTextFactory() : base(ApPasswordText.Type)
        {
        }
    }
}
