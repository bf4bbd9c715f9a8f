using System;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Script wrapper for any workflow block, exposing only its id, name and type.
    /// </summary>
    internal sealed class ScriptWorkflowBlock : IWorkflowBlock
    {
        /// <summary>
        /// Null when the parameterless constructor was used. The members would then throw.
        /// </summary>
        private readonly IRuntimeBlock surface;

        internal ScriptWorkflowBlock()
        {
        }

        public ScriptWorkflowBlock(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
            // Unlike ScriptValueWorkflowBlock, this searches every block type, and an unknown id
            // gives ArgumentException instead of WorkflowBlockNotFoundException.
            var found = ScriptServiceLocator.WorkflowRuntimeModelProvider.FindBlock(id);
            this.surface = found ?? throw new ArgumentException($"Block with id {id} not found");
        }

        public Guid Id => this.surface.Id;

        public string DisplayName => this.surface.DisplayName;

        public string Type => this.surface.Type;
    }
}
