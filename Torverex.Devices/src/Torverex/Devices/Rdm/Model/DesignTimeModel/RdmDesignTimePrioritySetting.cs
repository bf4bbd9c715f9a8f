namespace Torverex.Devices.Rdm.Model.DesignTimeModel
{
    using System;
    using Enum;

    /// <summary>
    /// RDM design time pripority setting DTO
    /// </summary>
    public sealed class RdmDesignTimePrioritySetting
    {
        /// <summary>
        /// The owning model is required and is marked dirty whenever the priority is set, including
        /// once during construction.
        /// </summary>
        private readonly RdmDesignTimeModel _designTimeModel;
        private RdmParameterPriority _priority;
        private readonly string _rdmElementIdentifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmDesignTimePrioritySetting"/> class.
        /// </summary>
        /// <param name="rdmElementIdentifier">The RDM element identifier.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="designTimeModel">The design time model.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public RdmDesignTimePrioritySetting(
            string rdmElementIdentifier,
            RdmParameterPriority priority,
            RdmDesignTimeModel designTimeModel)
        {
            // Only the model is checked; a null identifier is accepted here but makes GetHashCode
            // throw later.
            if (designTimeModel == null)
            {
                throw new ArgumentNullException();
            }

            this._designTimeModel = designTimeModel;
            this._rdmElementIdentifier = rdmElementIdentifier;
            // Goes through the property setter, so building a setting already flags the design
            // time model as dirty.
            this.Priority = priority;
        }

        /// <summary>
        /// Gets the RDM element identifier.
        /// </summary>
        /// <value>
        /// The RDM element identifier.
        /// </value>
        public string RdmElementIdentifier
        {
            get
            {
                return this._rdmElementIdentifier;
            }
        }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>
        /// Get or sets the Priority.
        /// </value>
        public RdmParameterPriority Priority
        {
            get
            {
                return this._priority;
            }

            set
            {
                this._priority = value;
                // Any assignment marks the design as changed, even when the new priority equals
                // the old one.
                this._designTimeModel.IsDirty = true;
            }
        }

        #region Equality Members

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing uses only the identifier, matching Equals, so two settings for the same
            // element collide even with different priorities.
            return this.RdmElementIdentifier.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            RdmDesignTimePrioritySetting e = obj as RdmDesignTimePrioritySetting;
            return e != null && this.Equals(e);
        }

        /// <summary>
        /// Checks whether two DTOs are the same
        /// </summary>
        /// <param name="other">DTO to compare with</param>
        /// <returns>True if the priority settings are the same</returns>
        public bool Equals(RdmDesignTimePrioritySetting other)
        {
            // Priority is ignored: settings are equal when they name the same RDM element, so a
            // set holds at most one per element.
            return other != null
                && (ReferenceEquals(this, other) || this.RdmElementIdentifier == other.RdmElementIdentifier);
        }

        #endregion
    }
}
