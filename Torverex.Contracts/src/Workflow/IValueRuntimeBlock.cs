using System;

namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents a workflow block which provides input and output ports that,
    /// on activation, immediately provides the same previously input value
    /// that was filled onto the input port as div for the output port.
    /// </summary>
    public interface IValueRuntimeBlock : IRuntimeBlock
    {
        /// <summary>
        /// Return the value type of the value. 
        /// </summary>
        string ValueType { get; }

        /// <summary>
        /// Return the value type of the value. 
        /// </summary>
        Type GetValueType();

        /// <summary>
        /// Set the value of the block to an object input.
        /// </summary>
        /// <param name="value">An object as user input for the value.</param>
        void SetValueAsObject(object value);

        /// <summary>
        /// Set the value of the block as string.
        /// </summary>
        /// <param name="value">A string value to be set to the block.</param>
        void SetValueAsString(string value);

        /// <summary>
        /// Set the value of the block as bool.
        /// </summary>
        /// <param name="value">A bool value to be set to the block.</param>
        void SetValueAsBool(bool value);

        /// <summary>
        /// Set the value of the block as long.
        /// </summary>
        /// <param name="value">A long value to be set to the block.</param>
        void SetValueAsLong(Int64 value);

        /// <summary>
        /// Set the value of the block as double.
        /// </summary>
        /// <param name="value">A double value to be set to the block.</param>
        void SetValueAsDouble(double value);

        /// <summary>
        /// Set the value of the block as DateTime.
        /// </summary>
        /// <param name="value">A DateTime value to be set to the block.</param>
        void SetValueAsDateTime(DateTime value);

        // GET

        /// <summary>
        /// Get the value of the block as object.
        /// </summary>
        /// <returns>The value of the block as object.</returns>
        object GetValueAsObject();

        /// <summary>
        /// Get the value of the block as string.
        /// </summary>
        /// <returns>The value of the block as string.</returns>
        string GetValueAsString();

        /// <summary>
        /// Get the value of the block as bool.
        /// </summary>
        /// <returns>The value of the block as bool.</returns>
        bool GetValueAsBool();

        /// <summary>
        /// Get the value of the block as long.
        /// </summary>
        /// <returns>The value of the block as long.</returns>
        Int64 GetValueAsLong();

        /// <summary>
        /// Get the value of the block as double.
        /// </summary>
        /// <returns>The value of the block as double.</returns>
        double GetValueAsDouble();

        /// <summary>
        /// Get the value of the block as DateTime.
        /// </summary>
        /// <returns>The value of the block as DateTime.</returns>
        DateTime GetValueAsDateTime();

    }
}
