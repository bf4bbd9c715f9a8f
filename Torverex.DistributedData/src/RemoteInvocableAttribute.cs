using System;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Marks a method of a <see cref="DistributedObject"/> or <see cref="DistributedRepository"/> as invocable by other instances under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class RemoteInvocableAttribute : Attribute
    {
        /// <summary>
        /// Creates a new attribute.
        /// </summary>
        /// <param name="methodName">The name the method is invoked under.</param>
        public RemoteInvocableAttribute(string methodName)
        {
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
        }

        /// <summary>
        /// Gets the name the method is invoked under.
        /// </summary>
        public string MethodName { get; }
    }
}
