/*
 * Wraps a runtime workflow block of any type, found through FindBlock. The constructor checks the
 * licence and throws ArgumentException with the id formatted into the message if no block matches.
 * The three properties then read straight from that block.
 */
using System;
using System.Reflection;

using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Workflow;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class WorkflowBlock : IWorkflowBlock
    {
        private readonly IRuntimeBlock block;

        internal WorkflowBlock()
        {
        }

        public WorkflowBlock(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            var runtimeBlock = ScriptServiceLocator.WorkflowRuntimeModelProvider.FindBlock(id);
            block = runtimeBlock ?? throw new ArgumentException(string.Format(SNK.P(4304), id));
        }

        public Guid Id => block.Id;

        public string DisplayName => block.DisplayName;

        public string Type => block.Type;
    }
}
