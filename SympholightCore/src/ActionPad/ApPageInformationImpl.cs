using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;

namespace SympholightCore.ActionPad 
{
    /// <summary>
    /// This object holds the information about the ActionPad (like e.g. styling, id, ...)
    /// </summary>
    public sealed class ApPageInformationImpl : RuntimeContentObject 
    {
        /// <summary>
        /// Carries no state of its own; every instance is created with the ApPageInformation type
        /// regardless of the factory that asks for it.
        /// </summary>
        public ApPageInformationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, ApPageInformation.Type, id, designTimeObjectIdentificator)
        {
           
        }
    }
    
    /// <summary>
    /// Ap execution environment page content factory.
    /// </summary>
    internal class ApPageInformationFactory : ContentObjectFactory
    {
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) =>
            new ApPageInformationImpl(owner, id, designTimeObjectIdentificator);

        /// <summary>
        /// Public mutable static field; the shared instance is only as stable as what is stored in
        /// it.
        /// </summary>
        public static ApPageInformationFactory Instance = new ApPageInformationFactory();

        /// <summary>
        /// Registers the factory for the ApPageInformation type, matching the type the created
        /// objects use.
        /// </summary>
        public ApPageInformationFactory() : base(ApPageInformation.Type)
        {
            
        }
    }
}
