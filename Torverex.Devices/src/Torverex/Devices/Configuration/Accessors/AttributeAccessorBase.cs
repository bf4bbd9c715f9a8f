using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    /// <summary>
    /// Basis-Klasse für alle Attribute-Accessors.
    /// Stellt die öffentlichen Methoden für die Konfigurationsupdates im Studio bereit.
    /// </summary>
    public abstract class AttributeAccessorBase : SystemModelElement, IAttributeAccessorBase
    {
        private readonly IAttributedElement _owner;
        private readonly IAttributeDescriptorBase _descriptor;
        /// <summary>
        /// Implemented by AttributeAccessor&lt;T&gt;, which the typed accessors then override.
        /// </summary>
        public abstract string TextValue { get; }
        public abstract bool TryParse(string value);
        public abstract System.Type GetValueType();
        public abstract object GetValue();
        public abstract void SetValue(object value);
        public abstract void SetValueForceUpdate(object value);

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeAccessorBase"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="descriptor">The attributes descriptor.</param>
        protected AttributeAccessorBase(IAttributedElement owner, IAttributeDescriptorBase descriptor)
            : base(owner.Model)
        {
            // owner was already dereferenced for owner.Model in the base call, so a null owner
            // throws before this point.
            _owner = owner;
            _descriptor = descriptor;
        }

        public IAttributedElement Owner => _owner;

        /// <summary>
        /// Kann verwendet werden um benutzerdefinierte Eigenschaften zu übermitteln
        /// </summary>
        public IAttributeDescriptorBase Descriptor => _descriptor;


        /// <summary>
        /// AttributeAccessor seals its override, which resets to the descriptor's initial value.
        /// </summary>
        public virtual void ResetValue()
        {
            // Unbedingt frei lassen
        }

        protected void FireChanged()
        {
            // Without a Model the value still changes, but no notification is sent.
            Model?.FireAttributeChanged(this);
        }

        protected void FireChanging()
        {
            Model?.FireAttributeChanging(this);
        }
    }
}
