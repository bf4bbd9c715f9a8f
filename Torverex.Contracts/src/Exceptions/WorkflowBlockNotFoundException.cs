/*
 * Raised when a workflow block lookup fails; it derives from ScriptingException and its three
 * constructors forward to the base unchanged.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class WorkflowBlockNotFoundException : ScriptingException
    {
        public WorkflowBlockNotFoundException()
        {
        }

        public WorkflowBlockNotFoundException(string message) : base(message)
        {
        }

        public WorkflowBlockNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
