/*
 * Creates ApSliderImpl objects for the ApSlider content type, and a shared factory object is kept
 * in Instance.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using System;

namespace SympholightCore.ActionPad
{
    internal class ApSliderFactory : ContentObjectFactory
    {
      
        public ApSliderFactory() : base(ApSlider.Type)
        {
        }

        public static ApSliderFactory Instance = new ApSliderFactory();

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Each call builds a new ApSliderImpl and passes owner, id and identificator straight
            // through.
            return new ApSliderImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }
    }
}
