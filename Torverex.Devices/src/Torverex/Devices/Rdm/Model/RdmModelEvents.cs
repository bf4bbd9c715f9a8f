namespace Torverex.Devices.Rdm.Model
{
    using A;
    using Torverex.Devices.Configuration.Accessors;
    using Torverex.Devices.Configuration.Descriptors;
    using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
    using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using System;

    /// <summary>
    /// Defines the <see cref="RdmFixtureIdentifierAttributeDescriptor"/> class.
    /// </summary>
    public sealed class RdmFixtureIdentifierAttributeDescriptor : AttributeDescriptor<RdmIdentifier>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmFixtureIdentifierAttributeDescriptor" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="defaultValue">The default value.</param>
        public RdmFixtureIdentifierAttributeDescriptor(string name, string description, RdmIdentifier defaultValue)
            : base(name, description, defaultValue, RdmIdentifierSerializer.Instance)
        {
        }

        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns></returns>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            // Each owner gets its own accessor, bound to this descriptor.
            return new RdmFixtureIdentifierAttribute(owner, this);
        }
    }

    /// <summary>
    /// Defines the <b>RdmModelEventArgs</b> class.
    /// </summary>
    /// <typeparam name="TElementType">The type of the element type.</typeparam>
    public abstract class RdmModelEventArgs<TElementType> : EventArgs where TElementType : RdmModelElementBase
    {
        /// <summary>
        /// The model element
        /// </summary>
        private readonly TElementType m_element;

        /// <summary>
        /// The event type
        /// </summary>
        private readonly RdmModelEventType m_eventType;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmModelEventArgs{TElementType}"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="eventType">Type of the event.</param>
        internal RdmModelEventArgs(TElementType element, RdmModelEventType eventType)
        {
            // Both values are fixed at construction, so handlers see the same element and event
            // type throughout.
            this.m_element = element;
            this.m_eventType = eventType;
        }

        /// <summary>
        /// Gets the model element.
        /// </summary>
        /// <value>The model element.</value>
        public TElementType ModelElement
        {
            get { return this.m_element; }
        }

        /// <summary>
        /// Gets the model element id.
        /// </summary>
        /// <value>The model element id.</value>
        public abstract RdmModelElementId ModelElementId { get; }

        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        /// <value>The type of the event.</value>
        public RdmModelEventType EventType
        {
            get { return this.m_eventType; }
        }

        /// <summary>
        /// Determines whether [is child of] [the specified element id].
        /// </summary>
        /// <param name="elementId">The element id.</param>
        /// <returns><c>true</c> if [is child of] [the specified element id]; otherwise, <c>false</c>.</returns>
        public abstract bool IsChildOf(RdmModelElementId elementId);

        /// <summary>
        /// Determines whether [is child of] [the specified parent].
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns><c>true</c> if [is child of] [the specified parent]; otherwise, <c>false</c>.</returns>
        public abstract bool IsChildOf(RdmModelElementBase parent);
    }
}
