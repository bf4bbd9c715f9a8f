using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Wraps one value-type workflow block so that scripts can read and write its value.
    /// </summary>
    [LicenseOption(LicenseOptions.Application)]
    internal sealed class ScriptValueWorkflowBlock : IValueWorkflowBlock
    {
        /// <summary>
        /// Set only by the Guid constructor. An instance made with the parameterless constructor
        /// has a null surface, and every member then throws.
        /// </summary>
        private readonly IValueRuntimeBlock surface;

        internal ScriptValueWorkflowBlock()
        {
        }

        public ScriptValueWorkflowBlock(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            // Looks only among value-type blocks, so an id that belongs to a non-value block
            // counts as not found.
            var found = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value).Where(block => block.Id == id);
            // Cast throws InvalidCastException if a value-type block does not implement
            // IValueRuntimeBlock. With duplicate ids, the first match wins.
            surface = found.Cast<IValueRuntimeBlock>().FirstOrDefault();
            // Throws instead of leaving a wrapper with a null surface behind.
            if (this.surface == null)
            {
                throw new WorkflowBlockNotFoundException($"Workflow block with id '{id}' not found");
            }
        }

        public Guid Id => surface.Id;

        public string DisplayName => surface.DisplayName;

        public string Type => surface.Type;

        public string ValueType => surface.ValueType;

        public Type GetValueType()
        {
            return this.surface.GetValueType();
        }
        
        /// <summary>
        /// Converting or rejecting a value of the wrong type is left to the runtime block. Nothing
        /// is checked here.
        /// </summary>
        public void SetValueAsObject(object value)
        {
            this.surface.SetValueAsObject(value);
        }
        
        public void SetValueAsString(string value)
        {
            this.surface.SetValueAsString(value);
        }

        public void SetValueAsBool(bool value)
        {
            this.surface.SetValueAsBool(value);
        }

        public void SetValueAsInt64(long value)
        {
            // The script-facing name says Int64 while the runtime method says Long. Both are the
            // same 64-bit type.
            this.surface.SetValueAsLong(value);
        }

        public void SetValueAsDouble(double value)
        {
            this.surface.SetValueAsDouble(value);
        }

        public void SetValueAsDateTime(DateTime value)
        {
            this.surface.SetValueAsDateTime(value);
        }

        /// <summary>
        /// Getters and setters skip the licence check. Only the constructor that resolves the block
        /// runs it.
        /// </summary>
        public object GetValueAsObject()
        {
            return this.surface.GetValueAsObject();
        }

        public string GetValueAsString()
        {
            return this.surface.GetValueAsString();
        }

        public bool GetValueAsBool()
        {
            return this.surface.GetValueAsBool();
        }

        public long GetValueAsInt64()
        {
            // Maps Int64 to the runtime's GetValueAsLong with no conversion.
            return this.surface.GetValueAsLong();
        }

        public double GetValueAsDouble()
        {
            return this.surface.GetValueAsDouble();
        }

        public DateTime GetValueAsDateTime()
        {
            return this.surface.GetValueAsDateTime();
        }
    }
}
