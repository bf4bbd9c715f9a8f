/*
 * Calls a named method of a content object when an event arrives on the block's invoke port. The
 * object comes from the object setting, and the method descriptor is looked up by name from the
 * "TargetMethod" setting; the lookup is repeated whenever either setting changes. On invoke,
 * values from active data ports and from the other settings are gathered by identifier, matched to
 * the method's arguments by name, and passed to CallContentMethodInOut. Afterwards, the results of
 * arguments that are not In-only and the return value are written to ports named after them.
 * Content objects among the gathered inputs are released after each attempt.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class InvokeObjectMethodRuntimeBlock : RuntimeBlock
    {
        #region Constructors

        public InvokeObjectMethodRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, object designTimeBlockIdentifier)
            :base(owner, notifyInitialized, InvokeObjectMethodBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // The method descriptor is not resolved here. It stays null until a "TargetMethod"
            // setting is created or changed, or the object setting changes.
            _runtimeContentObject = GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(InvokeObjectMethodBlock.PropertyObject);
        }

        #endregion
        #region Public Methods and Properties

        #endregion
        #region Protected Methods and Properties

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _runtimeContentObject?.Release();
            _runtimeContentObject = null;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor == InvokeObjectMethodBlock.PropertyObject)
            {
                var newObject = ((ContentObjectRuntimeBlockProperty) property).Value;
                // If the same object comes back, the returned reference is released. A new object
                // replaces and releases the old one, and the method is looked up again using the
                // current TargetMethod name.
                if (newObject != _runtimeContentObject)
                {
                    _runtimeContentObject?.Release();
                    _runtimeContentObject = newObject;
                    _targetMethodDescriptor = null;
                    var targetMethod = (StringRuntimeBlockProperty) GetProperty("TargetMethod");
                    if (_runtimeContentObject != null && targetMethod != null)
                        _targetMethodDescriptor = _runtimeContentObject.Type.ContentClass.GetMethodDescriptionByName(targetMethod.Value);
                }
                else
                    newObject?.Release();
            }
            else if (property.Descriptor.Identifier == "TargetMethod")
            {
                // Cleared first, so that an unknown name or a missing object leaves no stale
                // descriptor behind.
                _targetMethodDescriptor = null;
                // The method is looked up by name on the current object's class; if the object
                // changes later, it is looked up again on the new object's class.
                if (_runtimeContentObject != null)
                    _targetMethodDescriptor = _runtimeContentObject.Type.ContentClass.GetMethodDescriptionByName(((StringRuntimeBlockProperty) property).Value);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            if (property.Descriptor.Identifier == "TargetMethod")
            {
                _targetMethodDescriptor = null;
                if (_runtimeContentObject != null)
                    _targetMethodDescriptor = _runtimeContentObject.Type.ContentClass.GetMethodDescriptionByName(((StringRuntimeBlockProperty) property).Value);
            }
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);
            // Removing the setting turns invocation into a no-op, because RunInternal returns
            // early when there is no descriptor.
            if (property.Descriptor.Identifier == "TargetMethod")
                _targetMethodDescriptor = null;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            var eventInput = initiator as RuntimeEventInPort;
            // Any other initiator, such as a data port change, completes the run without calling
            // the method.
            if (eventInput != null && ReferenceEquals(eventInput.PortDescriptor, InvokeObjectMethodBlock.PortInvokeMethod))
            {
                // Without a descriptor the run completes as a no-op instead of waiting.
                if (_targetMethodDescriptor == null)
                    return true;

                var allInputs = new Dictionary<string, object>();
                for (var i = 0; i < Ports.Count; i++)
                {
                    var port = Ports[i] as RuntimeDataPort;
                    // Inactive ports are skipped, so the arguments they would supply must come
                    // from a setting, or the call is skipped.
                    if (port == null || port.CurrentPortMode != PortMode.Active)
                        continue;
                    object value;
                    // If a port cannot deliver its value yet, the objects gathered so far are
                    // released and the run returns false; waitingForBlocks then holds whatever
                    // GetValue set.
                    if (!port.GetValue(port, out value, out waitingForBlocks))
                    {
                        foreach (var input in allInputs.Values)
                            (input as RuntimeContentObject)?.Release();
                        return false;
                    }
                    // Shows the fetched value in the port's label, for example " (42)" for the
                    // value 42.
                    Ports[i].Postfix = $" ({value})";
                    allInputs[port.PortDescriptor.Identifier] = value;
                }

                for (var i = 0; i < Properties.Count; i++)
                {
                    var property = Properties[i];
                    if (ReferenceEquals(property.Descriptor, InvokeObjectMethodBlock.PropertyObject)
                        || property.Descriptor.Identifier == "TargetMethod")
                        continue;
                    // Settings are added after ports, so when a setting and a port share an
                    // identifier, the setting's value wins.
                    allInputs[property.Descriptor.Identifier] = property.Value;
                }

                // There is one slot per declared argument. Out arguments stay null, and the loop
                // stops at the first input argument that has no value under its name.
                var arguments = new object[_targetMethodDescriptor.Arguments.Count];
                var ok = true;
                for (var i = 0; i < arguments.Length; i++)
                {
                    var argument = _targetMethodDescriptor.Arguments[i];
                    if (argument.Direction == ContentObjectMethodArgumentDirection.Out)
                        continue;
                    if (!allInputs.TryGetValue(argument.Name, out arguments[i]))
                    {
                        // A missing input skips the call entirely, but the gathered objects are
                        // still released and the run still completes.
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    // Example: with argument "a" as In and "b" as Out, and port "a" holding 3, the
                    // call gets {3, null}; whatever the call leaves in arguments[1] is then
                    // written to port "bOut".
                    var returnValue = _runtimeContentObject.CallContentMethodInOut(_targetMethodDescriptor.Name,
                        arguments);

                    for (var i = 0; i < arguments.Length; i++)
                    {
                        var argument = _targetMethodDescriptor.Arguments[i];
                        if (argument.Direction == ContentObjectMethodArgumentDirection.In)
                            continue;
                        var port = GetPort(argument.Name + "Out") as RuntimeDataPort;
                        // A value is written only when the port's type can accept the argument's
                        // declared type; otherwise that output keeps its current value.
                        if (port != null && port.DataType.RuntimeValueType.IsAssignableFrom(argument.Type.RuntimeValueType))
                            port.SetValueFromOwner(this, arguments[i]);
                    }

                    // When there is no ReturnType, no return value is written.
                    if (_targetMethodDescriptor.ReturnType != null)
                    {
                        var returnPort = GetPort("ReturnValueOut") as RuntimeDataPort;
                        if (returnPort != null && returnPort.DataType.RuntimeValueType.IsAssignableFrom(_targetMethodDescriptor.ReturnType.RuntimeValueType))
                            returnPort.SetValueFromOwner(this, returnValue);
                    }
                }

                // Releases the content objects gathered from both ports and settings, whether or
                // not the call ran.
                foreach (var input in allInputs.Values)
                   (input as RuntimeContentObject)?.Release(); 
            }
            // The run counts as complete even when no method was called.
            return true;
        }

        #endregion

        #region Private Methods and Properties

        private RuntimeContentObject _runtimeContentObject;
        private ContentObjectMethodDescriptor _targetMethodDescriptor;

        #endregion
    }
}
