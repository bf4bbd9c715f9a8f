/*
 * Wraps one value block of the running workflow so scripts can read its metadata and get or set
 * its value as several types. The public constructor checks the license, finds the block by id
 * among the value-type runtime blocks and keeps it. Every member afterwards forwards straight to
 * that block, with the Int64 methods mapping onto the block's Long methods.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;
	using System.Linq;
	using System.Reflection;
	using Torverex.Contracts.Exceptions;
	using Torverex.Contracts.Workflow;
	using global::License.Attributes;
	using Torverex.License.Contracts.Internal;
    using Sympholight.Scripting.Management;

    [ScriptLicense(LicenseOptions.ScriptExtension)]


    internal sealed class ValueWorkflowBlock : IValueWorkflowBlock, IWorkflowBlock
	{
		private readonly IValueRuntimeBlock _block;

		#region Create + Cleanup
		//---------------------------------------------------

		internal ValueWorkflowBlock() // for serialization
		{
		}

		public ValueWorkflowBlock(Guid id)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var valueBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);

			_block = null;
			// Filtering by id happens before the cast, so only matching blocks are cast; a match
			// that is not an IValueRuntimeBlock makes Cast throw InvalidCastException, and with
			// duplicate ids the first one is kept.
			_block = valueBlocks.Where(block => block.Id == id).Cast<IValueRuntimeBlock>().FirstOrDefault();
			// An id not found among the value blocks ends here with
			// WorkflowBlockNotFoundException.
			if (_block == null)
			{
				throw new WorkflowBlockNotFoundException("A value block with the specified id could not be found.");
			}
		}

		//---------------------------------------------------
		#endregion


		#region IWorkflowBlock interface
		//---------------------------------------------------

		public Guid Id => _block.Id;

		public string DisplayName => _block.DisplayName;

		public string Type => _block.Type;
		//---------------------------------------------------
		#endregion

		#region IValueWorkflowBlock interface
		//---------------------------------------------------

		public string ValueType => _block.ValueType;

		/// <summary>
		/// The block itself answers this; the setters and getters below do no conversion of their
		/// own.
		/// </summary>
		public Type GetValueType()
		{
			return _block.GetValueType();
		}

		public void SetValueAsObject(object value)
		{
			_block.SetValueAsObject(value);
		}

		public void SetValueAsString(string value)
		{
			_block.SetValueAsString(value);
		}

		public void SetValueAsBool(bool value)
		{
			_block.SetValueAsBool(value);
		}

		public void SetValueAsInt64(long value)
		{
			_block.SetValueAsLong(value);
		}

		public void SetValueAsDouble(double value)
		{
			_block.SetValueAsDouble(value);
		}

		public void SetValueAsDateTime(DateTime value)
		{
			_block.SetValueAsDateTime(value);
		}

		public object GetValueAsObject()
		{
			return _block.GetValueAsObject();
		}

		public string GetValueAsString()
		{
			return _block.GetValueAsString();
		}

		public bool GetValueAsBool()
		{
			return _block.GetValueAsBool();
		}

		public long GetValueAsInt64()
		{
			return _block.GetValueAsLong();
		}

		public double GetValueAsDouble()
		{
			return _block.GetValueAsDouble();
		}

		public DateTime GetValueAsDateTime()
		{
			return _block.GetValueAsDateTime();
		}
		//---------------------------------------------------
		#endregion
	}
}
