namespace SympholightCore.Workflow.Model
{
    using System;
    using Torverex.Contracts.Internal.EventArgs;
    using SympholightCore.Workflow.Model.Descriptors;

    /// <summary>
    /// A port that carries a value; it can also fill an interchangeable input and can change its
    /// data type.
    /// </summary>
    public interface IDesignTimeDataPort : IDesignTimePort, IInterchangeableInputContent, IDesignTimeDataTypeChangable
    {
        /// <summary>
        /// Raised when the port switches between Active and Passive.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<PortMode>> PortModeChanged;
        event EventHandler<ValueChangedEventArgs<object>> ValueChanged;
        /// <summary>
        /// Raised for the temporary edit value set through SetEditValue, separate from the runtime
        /// value.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<object>> EditValueChanged;

        /// <summary>
        /// Gets the descriptor that was used to create this port.
        /// </summary>
        new DataPortDescriptor PortDescriptor { get; }

        /// <summary>
        /// Indicates the value of this port.
        /// </summary>
        object CurrentRuntimeValue { get; set; }

        /// <summary>
        /// Gets or sets the mode of the port
        /// </summary>
        PortMode CurrentPortMode { get; set; }

        /// <summary>
        /// Returns true if the datatype of the targetDataPort is compatible with this port
        /// </summary>
        bool IsDataTypeCompatibleTo(IDesignTimeDataPort targetDataPort);

        /// <summary>
        /// Sets the temporary edit value of this port
        /// </summary>
        void SetEditValue(object value);
    }
}
