using System;
using System.Linq;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Workflow;
using License.Attributes;
using License;
using A;
using System.Reflection;

namespace A
{
    /// <summary>
    /// Script API of the IValueWorkflowBlock type.
    /// </summary>
    [ScriptLicense(LicenseOptions.ValueBlockApi)]
    internal sealed class ValueWorkflowBlockScriptApi : IValueWorkflowBlock, IWorkflowBlock
    {
        /// <summary>
        /// Runtime block to control.
        /// </summary>
        private readonly IValueRuntimeBlock _valueBlock;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal ValueWorkflowBlockScriptApi()
        {

        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="id">Id to search in the workflow service to change value.</param>
        public ValueWorkflowBlockScriptApi(Guid id)
        {
            // The licence is checked only at construction. The getters and setters below call the
            // block without checking again.
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var valueBlocks = JTE.H.GetBlocksByType(WorkflowBlockType.Value);
            _valueBlock = null;
            // Filters by id before the cast, so only the matching block must implement
            // IValueRuntimeBlock. A non-matching type would throw InvalidCastException.
            _valueBlock = valueBlocks.Where(j => j.Id == id).Cast<IValueRuntimeBlock>().FirstOrDefault();
            // An unknown id fails here, so a constructed instance always holds a block.
            if (_valueBlock == null)
            {
                throw new WorkflowBlockNotFoundException("Value Workflow Block not found by id.");
            }
        }

        /// <summary>
        /// Gets the block id.
        /// </summary>
        public Guid Id => ((IRuntimeBlock)_valueBlock).Id;

        /// <summary>
        /// Gets the value block name.
        /// </summary>
        public string DisplayName => ((IRuntimeBlock)_valueBlock).DisplayName;

        /// <summary>
        /// Gets the workflow block type.
        /// </summary>
        public string Type => ((IRuntimeBlock)_valueBlock).Type;

        /// <summary>
        /// Gets the value type.
        /// </summary>
        public string ValueType => _valueBlock.ValueType;

        /// <summary>
        /// Gets the System.Type that represents the value.
        /// </summary>
        /// <returns>System.Type that represents the value.</returns>
        public Type GetValueType()
        {
            return _valueBlock.GetValueType();
        }

        /// <summary>
        /// Sets the value as an object.
        /// </summary>
        /// <param name="value">Object value to set it.</param>
        public void SetValueAsObject(object value)
        {
            // Conversion and validation of the value are left entirely to the runtime block.
            _valueBlock.SetValueAsObject(value);
        }

        /// <summary>
        /// Sets the value as a string.
        /// </summary>
        /// <param name="value">String value to set it.</param>
        public void SetValueAsString(string value)
        {
            _valueBlock.SetValueAsString(value);
        }

        /// <summary>
        /// Sets the value as bool.
        /// </summary>
        /// <param name="value">Bool value to set it.</param>
        public void SetValueAsBool(bool value)
        {
            _valueBlock.SetValueAsBool(value);
        }

        /// <summary>
        /// Sets the value as int 64 bits.
        /// </summary>
        /// <param name="value">Int 64 bits value.</param>
        public void SetValueAsInt64(long value)
        {
            // The script-facing name says Int64, while the runtime block's method says Long. Both
            // take a 64-bit long.
            _valueBlock.SetValueAsLong(value);
        }

        /// <summary>
        /// Sets the value as double.
        /// </summary>
        /// <param name="value">Double value to set it.</param>
        public void SetValueAsDouble(double value)
        {
            _valueBlock.SetValueAsDouble(value);
        }

        /// <summary>
        /// Sets the value as DateTime.
        /// </summary>
        /// <param name="value">DateTime value to set it.</param>
        public void SetValueAsDateTime(DateTime value)
        {
            _valueBlock.SetValueAsDateTime(value);
        }

        /// <summary>
        /// Gets the value of the block as an object.
        /// </summary>
        /// <returns>The value of the block as an object.</returns>
        public object GetValueAsObject()
        {
            return _valueBlock.GetValueAsObject();
        }

        /// <summary>
        /// Gets the value of the block as a string.
        /// </summary>
        /// <returns>The value of the block as a string.</returns>
        public string GetValueAsString()
        {
            return _valueBlock.GetValueAsString();
        }

        /// <summary>
        /// Gets the value of the block as bool.
        /// </summary>
        /// <returns>The value of the block as a bool.</returns>
        public bool GetValueAsBool()
        {
            return _valueBlock.GetValueAsBool();
        }

        /// <summary>
        /// Gets the value of the block as an int 64 bits.
        /// </summary>
        /// <returns>The value of the block as an integer 64 bits.</returns>
        public long GetValueAsInt64()
        {
            return _valueBlock.GetValueAsLong();
        }

        /// <summary>
        /// Gets the value of the block as double.
        /// </summary>
        /// <returns>The value of the block as a double.</returns>
        public double GetValueAsDouble()
        {
            return _valueBlock.GetValueAsDouble();
        }

        /// <summary>
        /// Gets the value of the block as a <see cref="System.DateTime">DateTime</see>.
        /// </summary>
        /// <returns>The value of the block as a <see cref="System.DateTime">DateTime</see>.</returns>
        public DateTime GetValueAsDateTime()
        {
            return _valueBlock.GetValueAsDateTime();
        }
    }
}
