using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.Scripting.Model
{
    /// <summary>
    /// The scripts of a show and the assembly they were last compiled into. Adding or removing a
    /// script raises <see cref="ScriptListChanged"/> and marks the model dirty; replacing the
    /// assembly first raises <see cref="BeforeShutDownScripting"/>, so running scripts can stop.
    /// </summary>
    public sealed class ScriptModel : IScriptModel, IScripting
    {
        private readonly List<Script> _scripts = new List<Script>();
        private bool _isDirty;
        private long _lastChange;
        private IReadOnlyCollection<string> _executableScriptClasses = new string[0];

        public ScriptModel()
        {
            Scripts = new ReadOnlyCollection<Script>(_scripts);
        }

        public event EventHandler<ListChangedEventArgs<Script>> ScriptListChanged;
        public event EventHandler ShowScriptsAssemblyChanged;
        public event EventHandler BeforeShutDownScripting;
        public event EventHandler IsDirtyChanged;

        public ReadOnlyCollection<Script> Scripts { get; }

        public Assembly ShowScriptsAssembly { get; private set; }

        public ReadOnlyDictionary<string, Guid> ShowScriptIdPerClass { get; private set; }

        /// <summary>
        ///     Gets or sets the dirty flag.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (value)
                {
                    LastChange = HighResolutionCounter.ClockMicroseconds;
                }

                if (_isDirty != value)
                {
                    _isDirty = value;
                    IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the last change time in microseconds; the shared value only grows.
        /// </summary>
        public long LastChange
        {
            get => _lastChange;
            set
            {
                _lastChange = value;
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        public bool ModifiedDuringLoad { get; set; }

        public void AddScript(Script script)
        {
            if (script == null)
                throw new ArgumentNullException(nameof(script));

            script.Owner = this;
            _scripts.Add(script);
            IsDirty = true;
            ScriptListChanged?.Invoke(this, new ListChangedEventArgs<Script>(null, new[] { script }, ListAction.Add));
        }

        public bool RemoveScript(Script script)
        {
            if (script == null || !_scripts.Remove(script))
                return false;

            script.Owner = null;
            IsDirty = true;
            ScriptListChanged?.Invoke(this, new ListChangedEventArgs<Script>(new[] { script }, null, ListAction.Remove));
            return true;
        }

        public Script GetScriptById(Guid id)
        {
            return _scripts.FirstOrDefault(s => s.Id == id);
        }

        public Script GetScriptByExecutableClassName(string className)
        {
            if (string.IsNullOrEmpty(className))
                return null;

            return _scripts.FirstOrDefault(s => s.ExecutableClassNames.Contains(className));
        }

        /// <summary>
        /// Public classes of the show's assembly with at least one public static method.
        /// </summary>
        public IReadOnlyCollection<string> GetExecutableScriptClasses()
        {
            return _executableScriptClasses;
        }

        /// <summary>
        /// Replaces the show's compiled assembly and its class-to-script map (both may be null).
        /// </summary>
        public void SetShowScriptAssemblyAndInfo(Assembly showScriptsAssembly, ReadOnlyDictionary<string, Guid> showScriptIdPerClass)
        {
            BeforeShutDownScripting?.Invoke(this, EventArgs.Empty);

            ShowScriptsAssembly = showScriptsAssembly;
            ShowScriptIdPerClass = showScriptIdPerClass;
            _executableScriptClasses = FindExecutableClasses(showScriptsAssembly);

            ShowScriptsAssemblyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes every script; the compiled assembly stays until the next compile.
        /// </summary>
        public void Clear()
        {
            if (_scripts.Count == 0)
                return;

            Script[] removed = _scripts.ToArray();
            foreach (Script script in removed)
            {
                script.Owner = null;
            }
            _scripts.Clear();
            ScriptListChanged?.Invoke(this, new ListChangedEventArgs<Script>(removed, null, ListAction.Clear));
        }

        public void Reset()
        {
            Clear();
            IsDirty = false;
        }

        private static IReadOnlyCollection<string> FindExecutableClasses(Assembly assembly)
        {
            if (assembly == null)
                return new string[0];

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The types that did load stay executable.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            catch (Exception)
            {
                return new string[0];
            }

            return types.Where(t => t.IsPublic && t.GetMethods().Any(m => m.IsPublic && m.IsStatic))
                        .Select(t => t.FullName)
                        .ToArray();
        }
    }
}
