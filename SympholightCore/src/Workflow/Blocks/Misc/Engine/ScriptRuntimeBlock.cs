/*
 * Runs a public static method from the compiled show scripts as a workflow block, on a dedicated
 * thread owned by each block. The method is looked up by reflection whenever the class, function,
 * target id or script assembly changes, and its parameter type codes are cached. RunInternal wakes
 * the thread through one event and waits on a second, optionally bounded by the timeout property.
 * The thread collects data port and property values by identifier and binds them to method
 * parameters by name, with type conversion. It then invokes the method and writes out and ref
 * parameters and the return value to output ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    internal sealed class ScriptRuntimeBlock : EventTriggeredRuntimeBlock {
        /// <summary>
        /// Maps by-ref type names such as "Int32&amp;" to their TypeCode, so GetPureTypeCode can
        /// handle ref and out parameters; Object, DBNull and Empty are left out.
        /// </summary>
        private readonly Dictionary<string, TypeCode> _typeCodeDictionary = new Dictionary<string, TypeCode>();

        #region Member Variables

        private readonly ScriptModel _scriptModel;
        /// <summary>
        /// One thread per block, looping in ExecuteScriptThreadProc until the block is destroyed or
        /// an exit is requested.
        /// </summary>
        private readonly Thread _scriptExecutionThread;
        /// <summary>
        /// Wakes the script thread either to run once or to notice the exit flags.
        /// </summary>
        private readonly AutoResetEvent _executeEvent;
        /// <summary>
        /// Set by the script thread in its finally block when a run ends, however it ended, so
        /// RunInternal's wait can return.
        /// </summary>
        private readonly AutoResetEvent _executeFinishedEvent;
        /// <summary>
        /// Written by the script thread when a data port cannot deliver its value yet, and handed
        /// back from RunInternal as the blocks to wait for.
        /// </summary>
        private List<RuntimeBlock> _waitingForBlocks;
        private Int32 _scriptTimeout;
        private String _scriptClassName;
        private String _scriptFunctionName;
        /// <summary>
        /// Holds one TypeCode per parameter of _runMethodInfo, in parameter order, used as the
        /// conversion target for input values.
        /// </summary>
        private readonly List<TypeCode> _functionParamConvertTypeCode = new List<TypeCode>();
        /// <summary>
        /// Null whenever no usable method is resolved; the script thread then wakes and finishes
        /// without invoking anything.
        /// </summary>
        private MethodInfo _runMethodInfo;
        /// <summary>
        /// Limits the missing-function error to one message until the script reference is updated.
        /// </summary>
        private volatile Boolean _hasAlertedMissingScriptClassFunction;
        private volatile Boolean _isDestroyed;
        private volatile Boolean _doExitThread;
        /// <summary>
        /// After one failed parameter conversion, later runs no longer try conversions until
        /// UpdateScriptReference clears this.
        /// </summary>
        private volatile Boolean _hasRunParamTypeErrors;

        #endregion

        #region Construction

        public ScriptRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, Object designTimeBlockIdentifier, String targetId, ScriptModel scriptModel
                                  , WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, ScriptBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance) {
            this._scriptModel = scriptModel;
            this._hasAlertedMissingScriptClassFunction = false;
            this._scriptClassName = null;
            // The class name is the key whose value, as text, equals this block's target id; with
            // no match it stays null, which resolves no method until the class property is set.
            if (this._scriptModel.ShowScriptIdPerClass != null) {
                foreach (var keyValuePair in this._scriptModel.ShowScriptIdPerClass) {
                    if (keyValuePair.Value.ToString() == this.TargetId) {
                        this._scriptClassName = keyValuePair.Key;
                        break;
                    }
                }
            }
            foreach(var item in (TypeCode[])Enum.GetValues(typeof(TypeCode))) {
                // Each key gets "&" appended because a by-ref parameter type reports its name that
                // way, e.g. Int32& for a ref int.
                if((item != TypeCode.Object) && (item != TypeCode.DBNull) && (item != TypeCode.Empty))
                    this._typeCodeDictionary.Add(item.ToString() + "&", item);
            }
            this._doExitThread = false;
            this._scriptFunctionName = this.GetPropertyValue<String, String>(ScriptBlock.PropertyFunction);
            this._scriptTimeout = (Int32)this.GetPropertyValue<Int64, Int64>(ScriptBlock.PropertyTimeout);
            this._executeEvent = new AutoResetEvent(false);
            this._executeFinishedEvent = new AutoResetEvent(false);
            // The thread starts before the script reference is resolved; it only blocks on
            // _executeEvent until the first run.
            this._scriptExecutionThread = new Thread(this.ExecuteScriptThreadProc) { Name = "Script Execution Thread for " + (this._scriptClassName ?? targetId) };
            this._scriptExecutionThread.Start();
            this.UpdateScriptReference();
            // Recompiled scripts produce a new assembly, so the method lookup is redone when it
            // changes.
            this._scriptModel.ShowScriptsAssemblyChanged += HandleShowScriptsAssemblyChanged;
        }

        #endregion

        #region RuntimeBlock

        protected override void OnPropertyChanged(RuntimeBlockProperty property) {
            // The class check stands apart from the function/timeout chain, so it is handled
            // whichever of the other properties matches.
            if (property.Descriptor == ScriptBlock.PropertyClass) {
                this._scriptClassName = ((StringRuntimeBlockProperty) property).Value;
                this.UpdateScriptReference();
            }
            if (property.Descriptor == ScriptBlock.PropertyFunction) {
                this._scriptFunctionName = ((StringRuntimeBlockProperty) property).Value;
                this.UpdateScriptReference();
            }
            else if (property.Descriptor == ScriptBlock.PropertyTimeout) {
                // The Int64 property is cast to Int32 milliseconds and used from the next run on.
                this._scriptTimeout = (Int32) ((Int64RuntimeBlockProperty) property).Value;
            }
        }


        protected override void OnDestroy() {
            // The flag makes repeated destroy calls no-ops, ends the thread loop and makes later
            // RunInternal calls return without running.
            if (!this._isDestroyed) {
                this._isDestroyed = true;
                base.OnDestroy();
                this._scriptModel.ShowScriptsAssemblyChanged -= this.HandleShowScriptsAssemblyChanged;
                // Thread.Abort is not supported on .NET: the thread is signalled to leave its loop
                // and given a moment to end before the events are disposed.
                this._doExitThread = true;
                // Setting the event releases the thread from its WaitOne so it reads the exit flag
                // and leaves the loop.
                this._executeEvent.Set();
                // A script that still runs after that keeps the events; they go with the block.
                if (this._scriptExecutionThread.Join(100)) {
                    this._executeEvent.Dispose();
                    this._executeFinishedEvent.Dispose();
                }
            }
        }

        protected override void OnTargetIdChanged(String newTargetId, String oldTargetId) {
            // The target id decides nothing in the lookup itself, but the reference is refreshed
            // so the current class and function are resolved again.
            this.UpdateScriptReference();
        }
        #endregion

        #region Runtime Block

        protected override Boolean RunInternal(Object initiator, Object initiatorDescriptor, RuntimePort remoteInitiator
                                               , out List<RuntimeBlock> waitingForBlocks, ref Boolean blockRequestedReschedule) {
            this._waitingForBlocks = null;

            // After destroy, runs return true without executing anything.
            if (!this._isDestroyed) {
                // start only on RunEvent (or when passive port input)
                var eventInPort = initiator as RuntimeEventInPort;
                // Only the RunEvent input port or a data port in passive mode starts a run;
                // anything else, such as a value arriving on an active port, returns true at once.
                if ((eventInPort == null || eventInPort.PortDescriptor != EventTriggeredBlock.RunEvent) &&
                    (!(initiator is RuntimeDataPort dataPort && dataPort.CurrentPortMode == PortMode.Passive ))) {                    
                    waitingForBlocks = this._waitingForBlocks;
                    return true;
                }

                // Only a missing function name is caught here; a name that resolves to no method
                // still wakes the thread, which then skips the invocation.
                if (this._scriptFunctionName == null) {
                    if (!this._hasAlertedMissingScriptClassFunction) {
                        this._hasAlertedMissingScriptClassFunction = true;
                        this._notifier.Error("Can not execute script at workflow block '" + this.DisplayName +
                                                              "', because there is no valid selected class and function by the script block properties!");
                    }
                    waitingForBlocks = this._waitingForBlocks;
                    return false;
                }
                else {
                    // inform waiting thread; a run that timed out earlier may have signalled the
                    // end since, which must not end this run's wait
                    this._executeFinishedEvent.Reset();
                    // The caller's thread blocks from here until the script thread signals the end
                    // or the timeout expires.
                    this._executeEvent.Set();
                    // A positive timeout bounds the wait in milliseconds, for example 500 waits at
                    // most half a second; zero or a negative value waits until the script
                    // finishes.
                    if (this._scriptTimeout > 0) {
                        this._executeFinishedEvent.WaitOne(this._scriptTimeout);
                        // On timeout the block stops waiting. Thread.Abort is not supported on
                        // .NET, so the script runs on to its end on the script thread.
                    } else {
                        // wait for thread event
                        this._executeFinishedEvent.WaitOne();
                    }
                }
            }

            // Holds whatever the script thread last stored while reading ports during this run.
            waitingForBlocks = this._waitingForBlocks;
            return true;
        }
        #endregion

        #region Abort
        /// <summary>
        /// Ends the thread loop for good: the thread exits on its next wake-up, and at most 5 ms
        /// are spent waiting for it.
        /// </summary>
        internal override void RequestAbort() {
            if (!this._isDestroyed) {
                this._doExitThread = true;
                this._executeEvent?.Set();
                this._scriptExecutionThread.Join(5);
            }
        }
        #endregion

        #region AssemblyChangedHandler
        private void HandleShowScriptsAssemblyChanged(Object sender, EventArgs e) {
            // May be raised from the script model's thread, so the reference fields change while
            // the script thread could be reading them.
            this.UpdateScriptReference();
        }
        #endregion

        #region Execution helper methods

        /// <summary>
        /// Updates the used script reference according to new block property or script reference changes.
        /// </summary>
        private void UpdateScriptReference() {            
            // Clearing both flags lets errors be reported again for the new reference.
            this._hasRunParamTypeErrors = false;
            this._hasAlertedMissingScriptClassFunction = false;
            this._runMethodInfo = null;
            this._functionParamConvertTypeCode.Clear();
            // A class outside the executable classes list leaves _runMethodInfo null, so runs do
            // nothing.
            if (!this._scriptModel.GetExecutableScriptClasses().Contains(this._scriptClassName)) {
                return;
            }
            try {
                // Both names and a loaded assembly are needed; otherwise the reference simply
                // stays empty.
                if (!string.IsNullOrWhiteSpace(this._scriptClassName) &&
                    (!string.IsNullOrWhiteSpace(this._scriptFunctionName)) && this._scriptModel.ShowScriptsAssembly != null) {
                    Type srcType = this._scriptModel.ShowScriptsAssembly.GetType(this._scriptClassName);
                    Type type = srcType;
                    if (type != null && type.IsPublic) {
                        MethodInfo methodInfo;
                        try {
                            // Looking up a method by name alone throws AmbiguousMatchException
                            // when several overloads share that name, so overloaded functions
                            // cannot be selected.
                            methodInfo = type.GetMethod(this._scriptFunctionName);
                        } catch (AmbiguousMatchException) {
                            // ambiguous found serviceFunction from inheritance structure, which is not suppoted as callable 
                            methodInfo = null;
                        }
                        // Only public static methods can be invoked without an instance; the
                        // cached type codes line up index by index with the parameters.
                        if (methodInfo != null && methodInfo.IsPublic && methodInfo.IsStatic) {
                            this._runMethodInfo = methodInfo;
                            var paramList = this._runMethodInfo.GetParameters();
                            foreach(var param in paramList) {
                                var typeCode = this.GetPureTypeCode(param.ParameterType);
                                this._functionParamConvertTypeCode.Add(typeCode);
                            }
                        }
                        else
                            this._runMethodInfo = null; // needed for identification
                    }
                }
            }
            catch (Exception) {
                // error on accessing script code class via reflection
                this._runMethodInfo = null;
            }
        }

        private void ExecuteScriptThreadProc() {
            while (!this._isDestroyed) {
                try {
                    // Each wake-up from RunInternal, destroy or abort passes through here; a run
                    // is executed only if no exit flag is set.
                    this._executeEvent.WaitOne();
                    if ((this._isDestroyed) || (this._doExitThread)) {
                        break;
                    }

                    try {
                        // A local copy keeps the method stable for the whole run even if
                        // UpdateScriptReference replaces the field meanwhile.
                        MethodInfo runMethodInfo = this._runMethodInfo;
                        if (runMethodInfo != null) {

                            // collect parameter
                            var variableDict = new Dictionary<String, Object>();
                            var waitForReadAll = false;
                            // ports
                            for (Int32 i = 0; i < this.Ports.Count; i++) {
                                if (this.Ports[i] is RuntimeDataPort dataPort) {
                                    // If any port cannot deliver its value yet, the whole run is
                                    // skipped and the blocks to wait for are left in
                                    // _waitingForBlocks for RunInternal.
                                    if (!dataPort.GetValue(dataPort, out var portValue, out this._waitingForBlocks)) {
                                        waitForReadAll = true;
                                        break;
                                    }
                                    variableDict[dataPort.PortDescriptor.Identifier] = portValue;
                                }
                            }
                            if (!waitForReadAll) {                                
                                // properties
                                for (Int32 i = 0; i < this.Properties.Count; i++) {
                                    RuntimeBlockProperty blockProperty = this.Properties[i];
                                    if (blockProperty.Descriptor == ScriptBlock.PropertyTimeout)
                                        continue;
                                    variableDict[blockProperty.Descriptor.Identifier] = blockProperty.Value;
                                }

                                // method parameters: add ports and properties as input values
                                var paramList = runMethodInfo.GetParameters();
                                // Each slot of args is filled in parameter order; out-only slots
                                // stay null for the method to set.
                                var args = new object[paramList.Length];
                                var argSuccess = true;
                                for (var i=0; i< args.Length; i++) {
                                    var param = paramList[i];
                                    PortDirection portDirection;
                                    // The direction comes from the in/out flags; a plain ref
                                    // parameter has neither flag but a by-ref type, so it counts
                                    // as both, and an ordinary parameter is input only.
                                    if (param.IsIn && param.IsOut) {
                                        portDirection = PortDirection.In | PortDirection.Out;
                                    }
                                    else if (param.IsIn && (!param.IsOut)) {
                                        portDirection = PortDirection.In;
                                    }
                                    else if ((!param.IsIn) && param.IsOut) {
                                        portDirection = PortDirection.Out;
                                    }
                                    else if (param.ParameterType.IsByRef) {
                                        portDirection = PortDirection.In | PortDirection.Out;
                                    }
                                    else {
                                        portDirection = PortDirection.In;
                                    }
                                    if (portDirection != PortDirection.Out) {
                                        // Every input parameter must find a port or property whose
                                        // identifier equals its name, otherwise the method is not
                                        // invoked.
                                        if (!variableDict.TryGetValue(param.Name, out object variable)) {
                                            argSuccess = false;
                                            break;
                                        }
                                        var destinationCode = this._functionParamConvertTypeCode[i];
                                        var sourceCode = variable != null ? System.Type.GetTypeCode(variable.GetType()) : TypeCode.Empty;
                                        // Null values and values that already fit or widen
                                        // implicitly pass unchanged, e.g. an Int32 value for a
                                        // long parameter. Others go through Convert.ChangeType: an
                                        // Int64 value 5 for an int parameter becomes Int32 5,
                                        // while the text "abc" for an int fails and is logged.
                                        if (((sourceCode != TypeCode.Empty) && (param.ParameterType.IsInstanceOfType(variable) || HasImplicitConversion(sourceCode, destinationCode)))
                                            || (sourceCode == TypeCode.Empty))
                                            args[i] = variable;
                                        else {
                                            if (!this._hasRunParamTypeErrors) {
                                                try
                                                {
                                                    args[i] = Convert.ChangeType(variable, destinationCode);
                                                    // Skips the rest of this parameter's handling and
                                                    // moves on to the next one.
                                                    continue;
                                                }
                                                catch (Exception ex) when (ex is InvalidCastException || ex is ArgumentException)
                                                {
                                                    // The flag keeps this message to one per script
                                                    // reference; the method is not invoked for this run.
                                                    this._hasRunParamTypeErrors = true;
                                                    argSuccess = false;
                                                    _logbook.Error($"Script execution at workflow block '{this.DisplayName}' failed on convert '{runMethodInfo.Name}' function parameter '{paramList[i].Name}' of type {paramList[i].ParameterType}. Please change the param types of {runMethodInfo.Name}() method to a supported type. The script was not executed.");
                                                }
                                            } else {
                                                argSuccess = true;
                                            }
                                        }
                                    }
                                }

                                if (argSuccess) {
                                    // run script method
                                    var result = runMethodInfo.Invoke(null, args);
                                    // process out/ref parameters
                                    for (int i=0; i< args.Length; i++) {
                                        var param = paramList[i];
                                        PortDirection portDirection;
                                        Type type = param.ParameterType;
                                        if (param.IsIn && param.IsOut) {
                                            portDirection = PortDirection.In | PortDirection.Out;
                                        }
                                        else if (param.IsIn && (!param.IsOut)) {
                                            portDirection = PortDirection.In;
                                        }
                                        else if ((!param.IsIn) && param.IsOut) {
                                            portDirection = PortDirection.Out;
                                            // A by-ref parameter type such as Int32& is reduced to
                                            // Int32 so it can be compared with the port's value
                                            // type.
                                            type = type.GetElementType();
                                        }
                                        else if (param.ParameterType.IsByRef) {
                                            portDirection = PortDirection.In | PortDirection.Out;
                                            type = type.GetElementType();
                                        }
                                        else {
                                            portDirection = PortDirection.In;
                                        }
                                        if (portDirection != PortDirection.In) {
                                            // Each out or ref parameter goes to the port named
                                            // after it with "Out" appended, e.g. parameter count
                                            // feeds port countOut; without such a port the value
                                            // is dropped.
                                            if (GetPort(param.Name + "Out") is RuntimeDataPort outPort) {
                                                var outTypeCode = System.Type.GetTypeCode(outPort.DataType.RuntimeValueType);
                                                // The value is converted to the port's type code
                                                // only when the parameter type cannot be assigned to
                                                // the port's value type; a failed conversion skips
                                                // just this port.
                                                try {
                                                    // convert if necessary for out port
                                                    object portValue = outPort.DataType.RuntimeValueType.IsAssignableFrom(type) ? args[i]
                                                     : Convert.ChangeType(args[i], outTypeCode);                                                                                                  
                                                    outPort.SetValueFromOwner(this, portValue);
                                                } catch (Exception ex) when (ex is InvalidCastException || ex is ArgumentException)
                                                {
                                                    _logbook.Error($"Script execution at workflow block '{this.DisplayName}' failed on convert '{runMethodInfo.Name}' function parameter '{paramList[i].Name}' of type {paramList[i].ParameterType}. Please change the param types of {runMethodInfo.Name}() method to a supported type.");
                                                }
                                            }
                                        }
                                    }
                                    if (runMethodInfo.ReturnType != typeof(void)) {
                                        if (this.GetPort("ReturnValue")  is RuntimeDataPort returnValuePort) {
                                            // The return value is written only when it fits the
                                            // ReturnValue port's type directly or by implicit
                                            // numeric widening; otherwise it is dropped without a
                                            // message.
                                            if (returnValuePort.DataType.RuntimeValueType.IsAssignableFrom(runMethodInfo.ReturnType) || HasImplicitConversion(System.Type.GetTypeCode(runMethodInfo.ReturnType), System.Type.GetTypeCode(returnValuePort.DataType.RuntimeValueType))) {
                                                returnValuePort.SetValueFromOwner(this, result);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // inform our main thread that the execution is done
                        this._executeFinishedEvent.Set();
                    }
                } catch (ThreadAbortException) {
                    // Outside destroy the abort is cancelled, so the loop keeps serving later
                    // runs.
                    if (!this._isDestroyed) {
                        Thread.ResetAbort();
                    }
                }
                catch (TargetInvocationException ex) {
                    // exception in script code run method, that is wrapped in TargetInvocationException 
                    var serviceFunction = String.Empty;
                    // Exceptions thrown inside the script arrive wrapped by Invoke, so the inner
                    // exception carries the script's own message; after logging the loop waits for
                    // the next run.
                    if (this._runMethodInfo != null)
                    {
                        serviceFunction = this._runMethodInfo.DeclaringType.Name + "." +
                                          this._runMethodInfo.Name;
                    }
                    _logbook.Error("Exception occurred while executing script " + this._scriptClassName +" at workflow block '" + this.DisplayName + "' -> '"
                                   + serviceFunction + "' : " + ex.InnerException.Message, ex.InnerException);
                }                  
                catch (Exception ex) {
                    // Any other failure, such as a conversion error that is not caught above, is
                    // logged and the thread keeps running.
                    var serviceFunction = String.Empty;
                    if (this._runMethodInfo != null) {
                        serviceFunction = this._runMethodInfo.DeclaringType.Name + "." + this._runMethodInfo.Name;
                    }
                    _logbook.Error("Exception occurred while invoking script " + this._scriptClassName +" at workflow block '" + this.DisplayName + "' -> '"
                                   + serviceFunction + "' : " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Follows C#'s implicit numeric widening conversions by TypeCode: Int32 to Int64, Single
        /// or Double gives true, Int64 to Int32 gives false. Equal codes, and Boolean, Decimal,
        /// Double, String or DateTime sources, give false, since identical types are already
        /// accepted through IsInstanceOfType.
        /// </summary>
        private static bool HasImplicitConversion( TypeCode sourceCode, TypeCode destinationCode)
        {
            switch (sourceCode)
            {
                default:
                    return false;
                case TypeCode.SByte:
                    switch (destinationCode)
                    {
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.Byte:
                    switch (destinationCode)
                    {
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.Int16:
                    switch (destinationCode)
                    {
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.UInt16:
                    switch (destinationCode)
                    {
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.Int32:
                    switch (destinationCode)
                    {
                        case TypeCode.Int64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.UInt32:
                    switch (destinationCode)
                    {
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.Int64:
                // Both 64-bit integer types widen only to floating point and decimal.
                case TypeCode.UInt64:
                    switch (destinationCode)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                // Char widens to the integer types of at least 16 bits that can hold its range,
                // and to the floating point and decimal types.
                case TypeCode.Char:
                    switch (destinationCode)
                    {
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                        {
                            return true;
                        }
                        default:
                        {
                            return false;
                        }
                    }
                case TypeCode.Single:
                    // Single widens only to Double.
                    return destinationCode == TypeCode.Double;
            }
        }

        /// <summary>
        /// Primitive parameter types map straight to their TypeCode. A by-ref type such as
        /// Int32&amp; reports Object, so its name is looked up in _typeCodeDictionary; any other
        /// object type gives Empty.
        /// </summary>
        private TypeCode GetPureTypeCode(Type sourceType)
        {
            var objectCode = System.Type.GetTypeCode(sourceType);
            if (objectCode == TypeCode.Object) {
                if (!this._typeCodeDictionary.TryGetValue(sourceType.Name, out var typeCode)) {
                    return TypeCode.Empty;
                }
                return typeCode;
            }
            return objectCode;
        }

        #endregion
    }
}
