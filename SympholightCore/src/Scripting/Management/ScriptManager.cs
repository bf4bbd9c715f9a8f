/*
 * Compiles a show's user scripts against a generated scripting assembly and hands a successful
 * result to the script model. The constructor first finds or builds that generated assembly,
 * looking beside the executable and otherwise writing a GUID-named copy to the temp directory.
 * Loading it injects the content models and both loggers into static properties of its types by
 * reflection. The constructor then deletes leftover user-script outputs, hooks assembly resolution
 * and subscribes to script list changes. Compile reports each error and warning through events for
 * an editor, while Resynchronize, also run on every script list change, recompiles silently and
 * only counts errors. PerformRuntimeRelevantAction lets a command-line option write the generated
 * assembly to a directory and stop the instance.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using log4net;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using SympholightCore.AppConfiguration;
using SympholightCore.Scripting.Model;

namespace SympholightCore.Scripting.Management
{
    /// <summary>
    /// Carries one compile message to CompileMessage subscribers; LineNo and ColumnNo stay -1 for
    /// messages without a source position, such as the start, success and failure notices.
    /// </summary>
    public sealed class ScriptMessageEventArgs : EventArgs
    {
        public enum MessageType
        {
            InfoMessage,
            WarningMessage,
            ErrorMessage
        }

        public ScriptMessageEventArgs(MessageType type, string scriptName, string messageText, int lineNo = -1, int columNo = -1)
            {
            ScriptName = scriptName;
            MessageText = messageText;
            Type = type;
            LineNo = lineNo;
            ColumnNo = columNo;
            }

        public MessageType Type { get; private set; }

        public string ScriptName { get; private set; }

        public string MessageText { get; private set; }

        public int LineNo { get; private set; }

        public int ColumnNo { get; private set; }
        }

    public sealed class ScriptManager : IRuntimeControl, IModelObserver
    {
        public const string ScriptingAssemblyNamespaceDeprecated = "Scripting";
        public const string ScriptingAssemblyNamespaceSystem = "System";
        /// <summary>
        /// Appended to ScriptingNamespaces in the constructor, together with System.
        /// </summary>
        public const string ScriptingAssemblyNamespaceSympholightScriptingApi = "Torverex.Sympholight.Scripting.Api";
        /// <summary>
        /// _log receives detailed log output and _notifier user-facing warnings; both are also
        /// assigned to the generated Logger type's static properties when the assembly loads.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger("Log", "Scripting");
        private readonly ILog _notifier = LogManager.GetLogger("Notify", "Scripting");
        private readonly ScriptModel _scriptModel;
        private readonly RuntimeContent _runtimeContent;
        private readonly DesignTimeContent _designTimeContent;
        private readonly CommandLineOptions _commandLineOptions;
        private readonly ScriptingAssemblyGenerator _scriptingAssemblyGenerator;
        /// <summary>
        /// Set in the constructor to either the executable-directory file or a GUID-named temp
        /// file; its file name is what the assembly resolve handler matches against.
        /// </summary>
        private readonly String _scriptingAssemblyFile;
        /// <summary>
        /// Filled with the distinct namespaces of all types in the assembly defining ISequence
        /// before the constructor body runs, which then appends two more namespaces.
        /// </summary>
        public List<string> ScriptingNamespaces { get; } = Assembly.GetAssembly(typeof(ISequence)).GetTypes().Select(t => t.Namespace).Distinct().ToList();

        public ScriptManager(ScriptModel scriptModel,
                             RuntimeContent runtimeContent,
                             DesignTimeContent designTimeContent,
                             CommandLineOptions commandLineOptions)
        {
            ScriptingNamespaces.Add(ScriptingAssemblyNamespaceSympholightScriptingApi);
            ScriptingNamespaces.Add(ScriptingAssemblyNamespaceSystem);
            _scriptModel = scriptModel;
            _runtimeContent = runtimeContent;
            _designTimeContent = designTimeContent;
            _commandLineOptions = commandLineOptions;
            _scriptingAssemblyGenerator = new ScriptingAssemblyGenerator(runtimeContent);

            // The ?? fallback keeps Path.Combine from receiving null when GetDirectoryName returns
            // null, leaving the file name relative to the current directory.
            String exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            String tempDir = Path.GetTempPath();

            // First priority: check for a previously created scripting assembly in the top directory of the
            // Sympholight executables
            _scriptingAssemblyFile = Path.Combine(exeDir, "SympholightScripting.dll");
            // Short-circuit order matters: loading is tried only when the file exists, and a
            // failed load falls through to building a fresh assembly in temp.
            if (!File.Exists(_scriptingAssemblyFile) || !LoadScriptingAssembly())
            {
                // Second priority: check for a previously created scripting assembly in the temp directory
                // If found remove all previous assemblies and create a new one.
                // If not found, create a new one.
                try
                {
                    // Removes earlier SympholightScripting_ files; because the try encloses the
                    // whole loop, the first file that throws on deletion ends the cleanup
                    // silently.
                    DirectoryInfo temp = new DirectoryInfo(tempDir);
                    FileInfo[] files = temp.GetFiles("SympholightScripting_*.*", SearchOption.TopDirectoryOnly);
                    foreach (FileInfo f in files)
                        {
                        f.Delete();
                        }
                    }
                catch (Exception)
                    {
                    }

                // A new GUID on each start yields a unique dll and xml pair, so the new name
                // cannot collide with a file that could not be deleted above.
                Guid guid = Guid.NewGuid();
                _scriptingAssemblyFile = Path.Combine(tempDir, String.Format("SympholightScripting_{0}.dll", guid));
                String xmlFile = Path.Combine(tempDir, String.Format("SympholightScripting_{0}.xml", guid));

                // On either failure GeneratedScriptingAssembly stays null and only an error is
                // logged; construction continues and later compiles receive that null reference.
                if (!_scriptingAssemblyGenerator.CreateScriptingAssembly(_scriptingAssemblyFile, xmlFile))
                    {
                        _log.Error("Unable to create the scripting assembly. This is required for scripting to work properly.");
                    }
                else if (!LoadScriptingAssembly())
                    {
                        _log.Error("Unable to load the scripting assembly. This is required for scripting to work properly.");
                    }
                }

            // Clean user script assemblies from temp directory
            DirectoryInfo devTempDir = new DirectoryInfo(tempDir);
            // Removes outputs left by Compile and Resynchronize; here each deletion has its own
            // try, so one undeletable file does not stop removal of the rest.
            FileInfo[] devTempFiles = devTempDir.GetFiles("SympholightUserScript_*.*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo f in devTempFiles)
                {
                try
                    {
                    f.Delete();
                    }
                catch (Exception)
                    {
                    }
                }

            // Registered after the assembly file is chosen, so requests whose name matches that
            // file resolve to the already loaded GeneratedScriptingAssembly.
            AppDomain.CurrentDomain.AssemblyResolve += ScriptingAssemblyResolveEventHandler;

            // Any change to the script list triggers Resynchronize(false), which compiles without
            // user notifications.
            scriptModel.ScriptListChanged += ScriptModelScriptListChanged;
            }

        /// <summary>
        /// Stays null if neither location yields a loadable assembly.
        /// </summary>
        public Assembly GeneratedScriptingAssembly { get; private set; }

        /// <summary>
        /// Compile passes the script being compiled; Resynchronize passes null.
        /// </summary>
        public event EventHandler<ValueEventArgs<Script>> ClearCompileMessages;
        public event EventHandler<ScriptMessageEventArgs> CompileMessage;
        public event EventHandler BeforeShowSave;
        /// <summary>
        /// Carries true after a failed compile and false after a successful one.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> HasCompileErrors;

        /// <summary>
        /// Compiles all scripts of the model together, not only the given one; the argument only
        /// decides what is saved, which messages are cleared and which name the start message
        /// carries. With testCompileOnly the unsaved EditedCode of every script is compiled and the
        /// outcome is only reported; otherwise the script is saved first, the saved Code is
        /// compiled and a successful assembly replaces the model's current one.
        /// </summary>
        public void Compile(Script script, bool testCompileOnly)
            {
            if (!testCompileOnly)
                script.Save(); // make sure the current script text is saved
            ClearCompileMessages?.Invoke(this, new ValueEventArgs<Script>(script));
            CompileMessage?.Invoke(this, new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, script.ClassName, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation started."));

            // compile all scripts at once
            String[] scripts = new String[_scriptModel.Scripts.Count];
            String[] classNames = new String[_scriptModel.Scripts.Count];
            Dictionary<String, Guid> showScriptIdPerClass = new Dictionary<string, Guid>();
            for (int i = 0; i < scripts.Length; ++i)
                {
                Script curScript = _scriptModel.Scripts[i];
                scripts[i] = testCompileOnly ? curScript.EditedCode : curScript.Code;
                classNames[i] = curScript.ClassName;
                // Only the first class name of each script is mapped to its Id; if two scripts
                // share a first class name, the later one in the list wins.
                String[] classNamesOfCurScript = curScript.ClassNames;
                if (classNamesOfCurScript.Length > 0)
                    {
                    showScriptIdPerClass[classNamesOfCurScript[0]] = curScript.Id;
                    }
                }

            // A fresh GUID per compile keeps each output file unique; these files stay in temp
            // until the next constructor run deletes them.
            Guid assemblyId = Guid.NewGuid();
            string tempFile;
            // tempFile receives a path that GetIndexFromTempFile later uses to map each error back
            // to a position in the scripts array; a null result is reported below as an internal
            // error.
            CompilerResults res = ScriptCompiler.Compile(GeneratedScriptingAssembly, scripts, Path.Combine(Path.GetTempPath(), "SympholightUserScript_" + assemblyId + ".dll"), out tempFile);
            if (res != null)
                {
                int warnings = 0;
                int errors = 0;

                foreach (CompilerError cerror in res.Errors)
                    {
                    // remove temp file from file name
                    int index = ScriptCompiler.GetIndexFromTempFile(tempFile, cerror.FileName);
                    // An index outside the array, for example -1, yields an empty script name
                    // instead of an exception.
                    String scriptName = index >= 0 && index < scripts.Length ? classNames[index] : String.Empty;

                    // Errors and warnings are numbered separately by pre-increment, so the first
                    // of each reads Error 1 or Warning 1; the errors counter also decides success
                    // below.
                    CompileMessage?.Invoke(this, !cerror.IsWarning ? new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.ErrorMessage, scriptName, scriptName + ": Error " + ++errors + ": line: " + cerror.Line + " : " + cerror.ErrorText, cerror.Line, cerror.Column) : new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.WarningMessage, scriptName, scriptName + ": Warning " + ++warnings + ": line: " + cerror.Line + " : " + cerror.ErrorText, cerror.Line, cerror.Column));
                    }

                // Success needs both zero errors and a produced assembly; warnings alone never
                // cause failure.
                if (errors == 0 && res.CompiledAssembly != null)
                    {
                    HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(false));
                    CompileMessage?.Invoke(this, new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, "", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation succeeded."));
                    }
                else
                    {
                    HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(true));

                    CompileMessage?.Invoke(this, testCompileOnly ? new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, "", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation failed.") : new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, "", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation failed. Note: The workflow designer will use the old working compilation in this session."));
                    }

                // In test mode even a successful result is only reported, and the model keeps its
                // previous assembly.
                if (!testCompileOnly && errors == 0 && res.CompiledAssembly != null)
                    {
                    _scriptModel.SetShowScriptAssemblyAndInfo(res.CompiledAssembly, new ReadOnlyDictionary<string, Guid>(showScriptIdPerClass));
                    }
                }
            else
                {
                HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(true));
                // A null result reaches this branch without any per-line messages, only this
                // single failure notice.
                CompileMessage?.Invoke(this, testCompileOnly ? new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, "", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation failed due to an internal error (see the logs).") : new ScriptMessageEventArgs(ScriptMessageEventArgs.MessageType.InfoMessage, "", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Script compilation failed due to an internal error (see the logs). Note: The workflow designer will use the an working compilation if present."));
                }
            }

        public void BeforePrepareModelChange()
            {
            }

        public void PrepareModelChange()
            {
            }

        /// <summary>
        /// The parameterless overload always notifies the user about failures.
        /// </summary>
        public bool Resynchronize()
            {
            return Resynchronize(true);
            }

        /// <summary>
        /// Recompiles the saved Code of all scripts, counting only errors. On success it replaces
        /// the model's assembly and class map as Compile does. On failure the model is left
        /// unchanged, and with notify each compiler error is logged and one warning goes to the
        /// notifier. Every path returns true.
        /// </summary>
        public bool Resynchronize(bool notify)
            {
            // With no scripts, no compile runs; the model's assembly and map are set to null and
            // errors are reported as absent.
            if (_scriptModel.Scripts.Count == 0)
                {
                HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(false));
                _scriptModel.SetShowScriptAssemblyAndInfo(null, null);
                return true;
                }

            // compile all scripts at once
            String[] scripts = new String[_scriptModel.Scripts.Count];
            Dictionary<String, Guid> showScriptIdPerClass = new Dictionary<string, Guid>();
            for (int i = 0; i < scripts.Length; ++i)
                {
                Script curScript = _scriptModel.Scripts[i];
                scripts[i] = curScript.Code;
                String[] classNamesOfCurScript = curScript.ClassNames;
                if (classNamesOfCurScript.Length > 0)
                    {
                    showScriptIdPerClass[classNamesOfCurScript[0]] = curScript.Id;
                    }
                }

            // Passes null because no single script is being compiled.
            ClearCompileMessages?.Invoke(this, new ValueEventArgs<Script>(null));

            Guid assemblyId = Guid.NewGuid();
            string tempFile;
            CompilerResults res = ScriptCompiler.Compile(GeneratedScriptingAssembly, scripts, Path.Combine(Path.GetTempPath(), "SympholightUserScript_" + assemblyId + ".dll"), out tempFile);
            if (res != null)
                {
                int errors = 0;
                foreach (CompilerError cerror in res.Errors)
                    {
                    if (!cerror.IsWarning)
                        {
                        errors++;
                        }
                    }

                if (errors == 0 && res.CompiledAssembly != null)
                    {
                    HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(false));
                    _scriptModel.SetShowScriptAssemblyAndInfo(res.CompiledAssembly, new ReadOnlyDictionary<string, Guid>(showScriptIdPerClass));
                    }
                else
                    {
                    // Raised even when notify is false, so listeners still learn that the current
                    // code does not compile.
                    HasCompileErrors?.Invoke(this, new ValueEventArgs<bool>(true));
                    if (notify)
                        {
                        foreach (CompilerError error in res.Errors)
                            {
                            // The first placeholder is filled by the CompilerError's own string
                            // form, the second by its error text.
                            _log.Warn(String.Format("Error in file {0}: {1}", error, error.ErrorText));
                            }

                        _notifier.Warn("The loaded project contains scripts, which currently do not compile. The workflow designer will use an old working compilation if present.");
                        }
                    }
                }
            else
                {
                // Unlike Compile, a null result here raises no HasCompileErrors event.
                if (notify)
                    {
                    _notifier.Warn("The loaded project contains scripts, which currently do not compile due to an internal error. The workflow designer will use an old working compilation if present.");
                    }
                }
            return true;
            }

        /// <summary>
        /// Wraps the given map in a further ReadOnlyDictionary before passing it to the model.
        /// </summary>
        private void SetShowScriptAssemblyAndInfo(Assembly compiledAssembly, ReadOnlyDictionary<string, Guid> showScriptIdPerClass)
            {
            _scriptModel.SetShowScriptAssemblyAndInfo(compiledAssembly, new ReadOnlyDictionary<string, Guid>(showScriptIdPerClass));
            }

        /// <summary>
        /// Raises BeforeShowSave for listeners and then always lets the save proceed.
        /// </summary>
        public bool PrepareSaveToStream()
            {
            BeforeShowSave?.Invoke(this, EventArgs.Empty);
            return true;
            }

        public void NotifySaveToStreamCompleted()
            {
            }

        public void NotifyResynchronizeCompleted()
            {
            }

        /// <summary>
        /// When the CreateScriptingAssembly option names an existing directory,
        /// SympholightScripting.dll and .xml are written there and the instance stops with code 0
        /// on success or 1 on failure. A missing directory also stops with code 1. An empty or
        /// absent option continues normally with code 0.
        /// </summary>
        RuntimeControlResult IRuntimeControl.PerformRuntimeRelevantAction(out int returnCode)
            {
            string createSriptingAssemblyDirectory = _commandLineOptions.CreateScriptingAssembly;
            if (!string.IsNullOrEmpty(createSriptingAssemblyDirectory))
                {
                if (Directory.Exists(createSriptingAssemblyDirectory))
                    {
                    bool scriptingAssemblyCreated = _scriptingAssemblyGenerator.CreateScriptingAssembly(Path.Combine(createSriptingAssemblyDirectory, "SympholightScripting.dll"), Path.Combine(createSriptingAssemblyDirectory, "SympholightScripting.xml"));
                    if (scriptingAssemblyCreated)
                        {
                        returnCode = 0;
                        _log.Info("Scripting assembly creation succeeded.");
                        }
                    else
                        {
                        returnCode = 1;
                        _log.Error("Scripting assembly creation failed.");
                        }

                    return RuntimeControlResult.StopInstance;
                    }
                else
                    {
                    returnCode = 1;
                    _log.Error("Scripting assembly creation failed: target path does not exist: " + createSriptingAssemblyDirectory);
                    return RuntimeControlResult.StopInstance;
                    }
                }
            else
                {
                returnCode = 0;
                return RuntimeControlResult.ContinueAsUsual;
                }
            }

        void IRuntimeControl.PerformFrontendAction(ISympholightFrontend frontend)
            {
            }

        private Assembly ScriptingAssemblyResolveEventHandler(object sender, ResolveEventArgs args)
            {
            Assembly result = null;
            try
                {
                String scriptingAssemblyName = Path.GetFileName(_scriptingAssemblyFile);
                int commaIndex = args.Name.IndexOf(",", StringComparison.Ordinal);
                if (commaIndex >= 0)
                    {
                    String assemblyName = args.Name.Substring(0, commaIndex) + ".dll";
                    if (!string.IsNullOrEmpty(scriptingAssemblyName) && !string.IsNullOrEmpty(assemblyName) && String.Compare(scriptingAssemblyName, assemblyName, StringComparison.Ordinal) == 0)
                        {
                        result = GeneratedScriptingAssembly;
                        }
                    }
                }
            catch (Exception)
                {
                result = null;
                }

            return result;
            }

        private void ScriptModelScriptListChanged(object sender, Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<Script> e)
            {
            Resynchronize(false);
            }

        /// <summary>
        /// Loads the file at _scriptingAssemblyFile and assigns static properties on two generated
        /// types by reflection. On Scripting.ContentObjectAccessor, properties with a
        /// set_RuntimeContent or set_DesignTimeContent accessor receive the two content models. On
        /// Scripting.Logger, properties with set_Logbook or set_Notifier receive _log and
        /// _notifier. Any exception, for example from LoadFile or GetTypes, is logged and yields
        /// false.
        /// </summary>
        private bool LoadScriptingAssembly()
            {
            // Load the assembly.
            try
                {
                GeneratedScriptingAssembly = Assembly.LoadFile(_scriptingAssemblyFile);

                if (GeneratedScriptingAssembly != null)
                    {
                    // Unfortunately, we cannot use the generate classes directly, because
                    // the types are not referenceable in the application. Instead, we have to
                    // use reflection.
                    foreach (Type type in GeneratedScriptingAssembly.GetTypes())
                        {
                        // Find out whether we deal with our ContentObjectAccessor.
                        if (type.FullName == "Scripting.ContentObjectAccessor")
                            {
                            // Iterate all properties of that type.
                            foreach (PropertyInfo property in type.GetProperties(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public))
                                {
                                // GetAccessors without an argument returns only public accessors,
                                // so only a public setter is matched here, whereas the Logger loop
                                // below passes true to include non-public ones.
                                foreach (MethodInfo accessor in property.GetAccessors())
                                    {
                                    if (accessor.Name == "set_RuntimeContent")
                                        {
                                        // Set the property to our runtime content model.
                                        property.SetValue(null, _runtimeContent, null);
                                        }
                                    else if (accessor.Name == "set_DesignTimeContent")
                                        {
                                        // Set the property to our design time content model.
                                        property.SetValue(null, _designTimeContent, null);
                                        }
                                    }
                                }
                            }
                        else if (type.FullName == "Scripting.Logger")
                            {
                            foreach (PropertyInfo property in type.GetProperties(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public))
                                {
                                foreach (MethodInfo accessor in property.GetAccessors(true))
                                    {
                                    if (accessor.Name == "set_Logbook")
                                        {
                                        property.SetValue(null, _log, null);
                                        }
                                    else if (accessor.Name == "set_Notifier")
                                        {
                                        property.SetValue(null, _notifier, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                _log.Error("Failed to load the generated scripting assembly which provides access to the content model.", e);
                return false;
                }

            // True only when an assembly was loaded; the property injection above does not affect
            // the result.
            return GeneratedScriptingAssembly != null;
            }
        }
    }
