using System;

namespace Torverex
{
    /// <summary>
    /// Marks an Autofac module that <see cref="Torverex.Base.IoC"/> does not load when it scans the
    /// application's assemblies; the module is registered explicitly where it is wanted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutofacInternalConfigurationModuleAttribute : Attribute
    {
        /// <summary>
        /// Creates a new attribute.
        /// </summary>
        /// <param name="reason">Why the module is not loaded by the scan.</param>
        public AutofacInternalConfigurationModuleAttribute(string reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// Gets why the module is not loaded by the scan.
        /// </summary>
        public string Reason { get; }
    }
}
