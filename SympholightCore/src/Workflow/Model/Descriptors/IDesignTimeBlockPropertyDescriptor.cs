namespace SympholightCore.Workflow.Model.Descriptors
{
    /// <summary>
    /// Describes a property of a design-time workflow block.
    /// </summary>
    /// <typeparam name="TDesignTimeValueType">The design-time type of the property.</typeparam>
    public interface IDesignTimeBlockPropertyDescriptor<out TDesignTimeValueType>
    {
        /// <summary>
        /// The value given to a new property and the one ResetToInitialValue goes back to.
        /// </summary>
        TDesignTimeValueType InitialValue { get; }
    }
}
