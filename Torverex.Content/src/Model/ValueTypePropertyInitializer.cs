/*
 * Property initializer that sets a design-time property's value from a delegate, given the
 * property's descriptor.
 */
using System;

namespace Torverex.Content.Model
{
    internal sealed class ValueTypePropertyInitializer : IPropertyInitializer
    {
        private readonly Func<ContentObjectPropertyDescriptor, object> initialize;

        public ValueTypePropertyInitializer(Func<ContentObjectPropertyDescriptor, object> initialize)
        {
            // Rejecting null here means Initialize never calls a null delegate.
            if (initialize == null)
            {
                throw new ArgumentNullException("initialize");
            }

            this.initialize = initialize;
        }

        public void Initialize(DesignTimeProperty property)
        {
            // The returned object is assigned as is, so it must fit the property's value type.
            property.Value = this.initialize(property.Description);
        }
    }
}
