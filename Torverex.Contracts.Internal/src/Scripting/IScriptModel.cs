using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Torverex.Scripting.Compatibility;

namespace Torverex.Contracts.Internal.Scripting
{
    /// <summary>
    /// The scripts of a show and the assembly they were last compiled into.
    /// </summary>
    public interface IScriptModel : IEditableModel
    {
        /// <summary>
        /// Raised when <see cref="ShowScriptsAssembly"/> was replaced.
        /// </summary>
        event EventHandler ShowScriptsAssemblyChanged;

        /// <summary>
        /// The assembly of the last successful compile of all scripts, or null.
        /// </summary>
        Assembly ShowScriptsAssembly { get; }

        /// <summary>
        /// Maps the first class name of each script to the script's id, or null.
        /// </summary>
        ReadOnlyDictionary<string, Guid> ShowScriptIdPerClass { get; }

        /// <summary>
        /// Names of the classes of <see cref="ShowScriptsAssembly"/> that a workflow can run.
        /// </summary>
        IReadOnlyCollection<string> GetExecutableScriptClasses();
    }
}
