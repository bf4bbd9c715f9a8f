namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// Base class for all type of accessors of rendering effects' pixel properties.
    /// </summary>
    public abstract class PropertyAccessorBase
    {
        /// <summary>
        /// Fixed at construction; derived accessors read it back to find type-specific limits such
        /// as a maximum length.
        /// </summary>
        private readonly PropertyDescriptorBase _descriptor;
        /// <summary>
        /// Nothing in these classes sets this flag when Value changes; whoever writes the value
        /// must set and clear it.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Converts the current rendering parameter value to <see cref="Boolean"/>.
        /// </summary>
        /// <returns>The property value as <see cref="Boolean"/>.</returns>
        public abstract bool ToBool();

        /// <summary>
        /// Converts the current rendering parameter value to <see cref="Int64"/>.
        /// </summary>
        /// <returns>The property value as <see cref="Int64"/>.</returns>
        public abstract long ToInt64();

        /// <summary>
        /// Converts the current rendering parameter value to <see cref="Double"/>.
        /// </summary>
        /// <returns>The property value as <see cref="Double"/>.</returns>
        public abstract double ToDouble();

        /// <summary>
        /// Gets the value as <see cref="Object"/>.
        /// </summary>
        /// <returns>The value as <see cref="Object"/>.</returns>
        public abstract object GetValue();

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyAccessorBase"/> class.
        /// </summary>
        /// <param name="descriptor">The <see cref="PropertyDescriptor{TValueType}.PropertyDescriptor"/> 
        /// of the related rendering parameter.</param>
        protected PropertyAccessorBase(PropertyDescriptorBase descriptor)
        {
            // Not checked here; the generic derived constructor rejects null right after this
            // assignment.
            _descriptor = descriptor;
        }

        /// <summary>
        /// Gets the corresponding <see cref="PropertyDescriptor{TValueType}.PropertyDescriptor"/>.
        /// </summary>
        public PropertyDescriptorBase Descriptor
        {
            get
            {
                return _descriptor;
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if the value of this accessor object has been changed.
        /// </summary>
        /// <remarks>
        /// This is used by rendering algorithm to determine if the corresponding property has changed and 
        /// hence should be reevaluated.
        /// </remarks>
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            set
            {
                isDirty = value;
            }
        }
    }
}
