using System;

using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;

namespace SympholightCore.ActionPad
{
    /// <summary>Represents a factory that helps to create instances of for the <see cref="ApEditText"/> content object.</summary>
    internal class ApEditTextFactory : ContentObjectFactory
    {
        /// <summary>Initializes a new instance of the <see cref="ApEditTextFactory"/> class.</summary>
        public ApEditTextFactory() : base(ApEditText.Type)
        {
        }

        /// <summary>Returns an instance of a <see cref="ApEditText"/> content object.</summary>
        /// <param name="owner">The runtime content owner of the new instance. May be <c>null</c>.</param>
        /// <param name="id">The globally unique identifier of the new instance.</param>
        /// <param name="designTimeObjectIdentificator">An object that is passed along with lifecycle events of the newly created instance. This object helps to identify the runtime instance during design. May be <c>null</c>.</param>
        /// <returns>An instance of the class <see cref="ApEditTextImpl"/>, which represents the <see cref="ApEditText"/> content object.</returns>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // The type passed to the base constructor is forwarded as the manufactured type, so
            // every instance from this factory is an ApEditText.
            return new ApEditTextImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }

        /// <summary>Singleton instance of the <see cref="ApEditTextFactory"/> class.</summary>
        public static ApEditTextFactory Instance = new ApEditTextFactory();
    }
}
