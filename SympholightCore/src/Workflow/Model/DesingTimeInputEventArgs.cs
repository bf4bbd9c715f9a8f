namespace SympholightCore.Workflow.Model
{
    using System;

    /// <summary>
    /// Encapsulates the event parameters for a design time input change event.
    /// </summary>
    public sealed class DesingTimeInputEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DesingTimeInputEventArgs"/> class.
        /// </summary>
        /// <param name="input">The changed design time input for this event.</param>
        public DesingTimeInputEventArgs(IDesignTimeInterchangeableInput input)
        {
            // The input is stored as given, with no null check, so handlers must accept a null
            // Input.
            this.Input = input;
        }

        /// <summary>
        /// Gets the changed design time input for this event.
        /// </summary>
        public IDesignTimeInterchangeableInput Input { get; }
    }
}
