/*
 * Gives scripts typed read and write access to a value-type workflow block. The Guid constructor
 * checks the licence, fetches every value block from the runtime model provider and keeps the
 * first one whose Id matches, throwing WorkflowBlockNotFoundException if none does. Every property
 * and getter/setter afterwards forwards to that runtime block, so reads and writes reach the live
 * block directly.
 */
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

using System;
using System.Reflection;
using System.Linq;

namespace Torverex.Sympholight.Scripting
{
    [YLK(default(LicenseOptions))]
    internal sealed class ValueWorkflowBlock : IValueWorkflowBlock, IWorkflowBlock
    {
        private readonly IValueRuntimeBlock block;

        internal ValueWorkflowBlock()
        {
        }

        public ValueWorkflowBlock(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // Only blocks of type Value are searched, so the Id of a block of any other type is
            // reported as not found.
            var runtimeBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);
            block = null;
            // Where runs before Cast, so only the matching element is cast to IValueRuntimeBlock.
            // If several blocks share the Id, FirstOrDefault keeps the first, and a match that
            // does not implement the interface makes Cast throw InvalidCastException.
            block = runtimeBlocks.Where(runtimeBlock => runtimeBlock.Id == id).Cast<IValueRuntimeBlock>().FirstOrDefault();

            if (block == null)
                throw new WorkflowBlockNotFoundException(SNK.P(4193));
        }

        public Guid Id => block.Id;

        public string DisplayName => block.DisplayName;

        public string Type => block.Type;

        public string ValueType => block.ValueType;

        public Type GetValueType() => block.GetValueType();

        public void SetValueAsObject(object value)
        {
            block.SetValueAsObject(value);
        }

        public void SetValueAsString(string value)
        {
            block.SetValueAsString(value);
        }

        public void SetValueAsBool(bool value)
        {
            block.SetValueAsBool(value);
        }

        /// <summary>
        /// The Int64 names on the script side map onto the runtime block's Long methods; both use
        /// the 64-bit long type.
        /// </summary>
        public void SetValueAsInt64(long value)
        {
            block.SetValueAsLong(value);
        }

        public void SetValueAsDouble(double value)
        {
            block.SetValueAsDouble(value);
        }

        public void SetValueAsDateTime(DateTime value)
        {
            block.SetValueAsDateTime(value);
        }

        public object GetValueAsObject() => block.GetValueAsObject();

        public string GetValueAsString() => block.GetValueAsString();

        public bool GetValueAsBool() => block.GetValueAsBool();

        /// <summary>
        /// Mirrors SetValueAsInt64, reading through the runtime block's GetValueAsLong.
        /// </summary>
        public long GetValueAsInt64() => block.GetValueAsLong();

        public double GetValueAsDouble() => block.GetValueAsDouble();

        public DateTime GetValueAsDateTime() => block.GetValueAsDateTime();
    }
}
