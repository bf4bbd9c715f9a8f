using Torverex.Content.Model;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// The runtime property for a content object.
    /// </summary>
    internal sealed class ContentObjectRuntimeBlockProperty : RuntimeBlockProperty<RuntimeContentObject>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentObjectRuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owner of the property.</param>
        /// <param name="propertyDescriptor">The property's descriptor.</param>
        public ContentObjectRuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor propertyDescriptor) :
            base(owner, propertyDescriptor, null)
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public override RuntimeContentObject Value
        {
            get
            {
                // Every read adds a reference, so each caller that reads Value owns one reference
                // and must release it.
                RuntimeContentObject value = base.Value;
                if (value != null)
                {
                    value.AddReference();
                }
                return value;
            }
            set
            {
                RuntimeContentObject oldValue = base.Value;
                RuntimeContentObject newValue = value;
                // Assigning the current object again changes nothing, so its reference count is
                // not raised twice.
                if (newValue != oldValue)
                {
                    if (oldValue != null)
                    {
                        // The old object is released before the new value is stored, so the
                        // property holds at most one reference.
                        oldValue.Release();
                    }
                    base.Value = newValue;
                    if (newValue != null)
                    {
                        newValue.AddReference();
                    }
                }
            }
        }

        /// <summary>
        /// Initiates destruction of a block property.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Setting null releases the held reference when the property is destroyed; this runs
            // after base.OnDestroy.
            Value = null;
        }
    }
}
