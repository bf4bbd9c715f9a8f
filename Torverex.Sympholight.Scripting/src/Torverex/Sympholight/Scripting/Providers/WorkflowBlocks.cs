/*
 * Gives scripts access to the blocks of the running workflow model: counting them, listing them,
 * and fetching one by index or id, either as a plain block or as a value block. Each member checks
 * the license and reads the blocks from the workflow runtime model provider. It then hands out new
 * WorkflowBlock or ValueWorkflowBlock wrappers built from block ids, and those constructors look
 * the block up again and check the license once more.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using Torverex.Contracts.Exceptions;
	using Torverex.Contracts.Workflow;
	using Sympholight.Scripting.Management;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Torverex.License.Contracts.Internal;

	internal sealed class WorkflowBlocks : IWorkflowBlocks
	{
		#region Create + Cleanup
		//---------------------------------------------------

		internal WorkflowBlocks()
		{
		}

		//---------------------------------------------------
		#endregion

		public int Count
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				// Enumerates Blocks with LINQ Count() on every call.
				return ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.Count();
			}
		}

		public IWorkflowBlock[] GetWorkflowBlocks()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			// Takes one snapshot of the blocks; each wrapper then looks its block up again by id
			// through FindBlock.
			var blocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
			var result = new IWorkflowBlock[blocks.Length];
			for (int counter = 0; counter < blocks.Length; counter++)
			{
				result[counter] = new WorkflowBlock(blocks[counter].Id);
			}

			return result;
		}

		public IValueWorkflowBlock[] GetValueWorkflowBlocks()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			// With n value blocks, each ValueWorkflowBlock constructor queries GetBlocksByType
			// again, so this call makes n + 1 such queries.
			var valueBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);

			var wfValueBlocks = new List<IValueWorkflowBlock>();
			foreach (IRuntimeBlock value in valueBlocks)
			{
				wfValueBlocks.Add(new ValueWorkflowBlock(value.Id));
			}

			return wfValueBlocks.ToArray();
		}

		public IWorkflowBlock GetWorkflowBlockAt(int index)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			var blocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
			// Both bounds are checked: with 4 blocks, index -1 and index 4 (4 > 3) both throw.
			if (index < 0 || index > blocks.Length - 1)
			{
				throw new IndexOutOfRangeException("Index was outside the bounds of the array.");
			}

			return new WorkflowBlock(blocks[index].Id);
		}

		public IWorkflowBlock GetWorkflowBlockById(Guid id)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			var blocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
			// Scanning first turns an unknown id into WorkflowBlockNotFoundException instead of
			// the ArgumentException the WorkflowBlock constructor would throw.
			foreach (IRuntimeBlock runtimeBlock in blocks)
			{
				if (runtimeBlock.Id == id)
				{
					return new WorkflowBlock(id);
				}
			}

			throw new WorkflowBlockNotFoundException("A workflow block with the specified id could not be found.");
		}

		public IValueWorkflowBlock GetValueWorkflowBlockById(Guid id)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			var valueBlocks = ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.Value);

			// Only ids among the value blocks match, and any other id throws
			// WorkflowBlockNotFoundException.
			foreach (IRuntimeBlock runtimeBlock in valueBlocks)
			{
				if (runtimeBlock.Id == id)
				{
					return new ValueWorkflowBlock(id);
				}
			}

			throw new WorkflowBlockNotFoundException("A workflow block with the specified id could not be found.");
		}
	}
}
