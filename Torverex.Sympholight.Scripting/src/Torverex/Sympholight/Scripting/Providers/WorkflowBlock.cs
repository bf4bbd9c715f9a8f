/*
 * Wraps any runtime workflow block found by id so scripts can read its id, display name and type.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using Sympholight.Scripting.Management;
	using Torverex.Contracts.Workflow;
	using System;
	using System.Reflection;
	using Torverex.License.Contracts.Internal;

	internal sealed class WorkflowBlock : IWorkflowBlock
	{
		private readonly IRuntimeBlock _block;

		#region Create + Cleanup
		//---------------------------------------------------

		internal WorkflowBlock() { } // for serialization

		public WorkflowBlock(Guid blockId)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

			var block = ScriptServiceLocator.WorkflowRuntimeModelProvider.FindBlock(blockId);
			// An unknown id throws an ArgumentException that names the id, so an instance built
			// through this constructor always holds a block.
			_block = block ?? throw new ArgumentException(string.Format("'{0}' is not a valid workflow block identifier", blockId));
		}

		//---------------------------------------------------
		#endregion


		public Guid Id => _block.Id;

		public string DisplayName => _block.DisplayName;

		public string Type => _block.Type;
	}
}
