/*
 * Fills design-time properties by asking a caller-supplied callback for a value keyed by each
 * property's descriptor and assigning it to Value. The constructor rejects a null callback, so
 * Initialize never calls through null.
 */
using System;

namespace Torverex.Content.Model
{
    internal sealed class GenericDesignTimeContentObjectPropertyInitializer : IPropertyInitializer
    {
        public GenericDesignTimeContentObjectPropertyInitializer(Func<ContentObjectPropertyDescriptor, object> fetchValueCallback)
        {
            if (null == fetchValueCallback)
            {
                throw new ArgumentNullException(nameof(fetchValueCallback));
            }

            _fetchValueCallback = fetchValueCallback;
        }

        public void Initialize(DesignTimeProperty property)
        {
            property.Value = _fetchValueCallback(property.Description);
        }

        private readonly Func<ContentObjectPropertyDescriptor, object> _fetchValueCallback;
    }
}
