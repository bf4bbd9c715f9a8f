/*
 * Drives one DALI lighting group through an ExternalDaliManager from a workflow block. RunInternal
 * picks a branch by the port or property that triggered the run, updates the scene and level
 * state, and enqueues group commands in _commandQueue. ExecuteActions then sends a
 * group-initialization command when needed and drains the queue unless the group is Uninitialized.
 * Scenes whose setup is enabled get their level from a formula evaluated by MathParser over port
 * and property variables. Manager callbacks feed the target output ports and state text, and the
 * timer replays stored property values once and ends the initialization wait.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Interfaces.Dali;
using Mathos.Parser;
using SympholightCore;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using DaliGroupBlock = SympholightCore.Workflow.Blocks.Dali.Model.DaliGroupBlock;
using RuntimePort = SympholightCore.Workflow.Engine.RuntimePort;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    /// <summary>
    /// Holds the state of one group target: the requested scene and level, the values the manager
    /// reports back, the toggle scene list, the reference ballast's capabilities and a command
    /// queue that is flushed only once the group has been initialized.
    /// </summary>
    internal sealed class DaliGroupRuntimeBlock : RuntimeBlock
    {
        #region Constructor

        /// <summary>
        /// The order of the assignments matters: SetTargetDisplayName and ConnectEventHandler both
        /// use _daliManager and _targetGuid, and ConnectEventHandler goes through the
        /// InitializationState setter, which touches _commandQueue and may call ExecuteActions, so
        /// these must already exist.
        /// </summary>
        public DaliGroupRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized, ExternalDaliManager daliManager, Guid blockId,
            object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, DaliGroupBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // One parser is kept for the block's lifetime, so its LocalVariables persist from one
            // formula evaluation to the next.
            _parser = new MathParser();

            // The base constructor has already run when this check throws.
            if (daliManager == null)
            {
                throw new ArgumentNullException("daliManager");
            }

            _currentStateText = string.Empty;
            _currentSceneText = string.Empty;
            

            _daliManager = daliManager;

            _targetGuid = targetId;
            // Needs _daliManager and _targetGuid, so it must follow both assignments.
            SetTargetDisplayName();

            // Created before ConnectEventHandler, because the InitializationState setter sets
            // CompressListByActionType on this queue.
            _commandQueue = new DaliGroupBlockActions();
            _sceneSetupList = DaliSceneSetupList.CreateDefaultDaliSceneSetupList();

            _notInitializedTimeoutInMicros = 0;
            _initializationState = BallastInitializationState.None;

            TargetId = targetId == Guid.Empty ? string.Empty : targetId.ToString();
            // Ten is the lowest value GetNewDaylightHarvestingId hands out.
            _daylightHarvestingId = 10;
            _referenceBallastId = Guid.Empty;

            // Goes through the setter: _currentSceneNo starts at 0, so -1 counts as a change, and
            // the setter resets _daylightHarvestingId to 0, replacing the 10 assigned above,
            // writes -1 to the scene output port and clears the scene text.
            CurrentSceneNo = -1;
            _toggleSceneIndex = -1;
            _lastActiveSceneNo = -1;
            _currentLuminanceValue = 0.0;
            _lastLuminanceValue = 0.0;
            // Initial value for the group-initialization command in ExecuteActions until the
            // manager reports a colour temperature.
            _currentTargetColorTemperatureKelvin = 2000;

            // While true, DoUpdateLuminanceByte drops arc value commands whose level or byte
            // equals the last one sent.
            _sendDapcOnlyOnLuminanceChanges = true;

            // Connecting asks the manager whether the group's ballasts are ready; if they are, the
            // state becomes AllInitialized, which already runs ExecuteActions and sends the
            // group-initialization command.
            ConnectEventHandler();

            _currentTargetLuminanceValue = 0.0;
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Scene number in the range -1 to 15, where -1 means no scene is active. For example, 20
        /// is stored as 15 and -5 as -1.
        /// </summary>
        public int CurrentSceneNo
        {
            get
            {
                return _currentSceneNo;
            }
            set
            {
                // Assigning the current value changes nothing, so no new daylight harvesting ID is
                // drawn and the output port is not rewritten.
                if (_currentSceneNo == value)
                {
                    // No change.
                    return;
                }

                if (value < -1)
                {
                    _currentSceneNo = -1;
                }
                else if (value >= 16) // Limit 0-15.
                {
                    _currentSceneNo = 15;
                }
                else
                {
                    _currentSceneNo = value;
                }

                // Each change to a real scene draws a fresh ID from the counter shared by all
                // instances of this block type; with no scene the ID is 0.
                _daylightHarvestingId = _currentSceneNo < 0 ? 0: GetNewDaylightHarvestingId();

                RuntimeDataPort<long> current = (RuntimeDataPort<long>) GetPort((IPortDescriptor) DaliGroupBlock.SceneNumberOut);
                if (current != null)
                {
                    current.SetValueFromOwner(this, _currentSceneNo);
                }

                // Bounds-checked lookup: if the scene setup list is shorter than the scene number,
                // the scene text stays empty.
                var currentSceneSetup = _sceneSetupList != null && _currentSceneNo >= 0 && _currentSceneNo < _sceneSetupList.Count ? _sceneSetupList[_currentSceneNo] : null;
                _currentSceneText = currentSceneSetup == null ? string.Empty : currentSceneSetup.DisplayName;
                UpdateStateText();
            }
        }

        /// <summary>
        /// The state only moves forward (None, Uninitialized, ParticularInitialized,
        /// AllInitialized). A lower or equal value is ignored, except None, which is always
        /// accepted and serves as a reset. For example, AllInitialized followed by Uninitialized
        /// keeps AllInitialized.
        /// </summary>
        public BallastInitializationState InitializationState
        {
            get { return _initializationState; }
            set
            {
                // Limit to an incremental state.
                if (_initializationState >= value && value != BallastInitializationState.None)
                    return;

                _initializationState = value;

                switch (_initializationState)
                {
                    case BallastInitializationState.None:
                        _commandQueue.CompressListByActionType = false;
                        _notInitializedTimeoutInMicros = 0;
                        break;
                    case BallastInitializationState.Uninitialized:
                        _commandQueue.CompressListByActionType = false;
                        // Sets a deadline five minutes ahead; OnTimerElapsed falls back to
                        // ParticularInitialized once it has passed.
                        _notInitializedTimeoutInMicros = CalcNotInitializedTimeout();
                        break;
                    case BallastInitializationState.ParticularInitialized:
                        // Clearing _didInitializeVirtualGroup makes the following ExecuteActions
                        // send the initialization command before the queued commands that waited
                        // while the group was uninitialized.
                        _notInitializedTimeoutInMicros = 0;
                        _commandQueue.CompressListByActionType = true;
                        _didInitializeVirtualGroup = false;
                        ExecuteActions();
                        break;
                    case BallastInitializationState.AllInitialized:
                        _notInitializedTimeoutInMicros = 0;
                        _commandQueue.CompressListByActionType = true;
                        _didInitializeVirtualGroup = false;
                        ExecuteActions();
                        // Because repeating the same state is ignored by the guard, this event
                        // fires once each time AllInitialized is reached after a reset.
                        var initPort = GetPort(DaliGroupBlock.AllBallastsReady) as RuntimeEventOutPort;
                        if (initPort != null)
                        {
                            initPort.FireEvent();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Position in _toggleScenes, where -1 means no entry has been used yet. The getter clamps
        /// to the last entry if the list has shrunk, and returns -1 for an empty list. For example,
        /// with three entries, setting 7 stores 2.
        /// </summary>
        internal int ToggleSceneIndex
        {
	        get
	        {
                if(_toggleSceneIndex >= _toggleScenes.Count)
                {
                    return _toggleScenes.Count - 1;
                }

                return _toggleSceneIndex;
            }
	        set
	        {
                if(value < -1)
                {
                    _toggleSceneIndex = -1;
                }
                else if(value >= _toggleScenes.Count)
                {
                    _toggleSceneIndex = _toggleScenes.Count - 1;
                }
                else
                {
                    _toggleSceneIndex = value;
                }
	        }
        }
        #endregion

        #region Methods

        #region Block Execution

        /// <summary>
        /// Each branch handles one kind of trigger and only enqueues commands; the single flush at
        /// the end sends them. If a port read is still waiting for other blocks, waitingForBlocks
        /// is set, nothing is flushed, and the queued commands wait for a later ExecuteActions. The
        /// return value is false when a port read fails.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            var returnValue = true;
            waitingForBlocks = null;
            // Stored property values are replayed once, before the trigger's own command is
            // enqueued, so the trigger's command comes later in the queue and wins.
            ExecuteInitialPortPropertyCommands();
            if (initiatorDescriptor == DaliGroupBlock.Off)
            {
                ExecCmdSdtOff();
            }
            else if (initiatorDescriptor == DaliGroupBlock.Up)
            {
                // To give a real Direct Access to the Upsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdUp,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.Down)
            {
                // To give a real Direct Access to the Downsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdDown,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.StepUp)
            {
                // To give a real Direct Access to the Upsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdStepUp,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.StepDown)
            {
                // To give a real Direct Access to the Downsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdStepDown,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.StepDownAndOff)
            {
                // To give a real Direct Access to the Downsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdStepDownAndOff,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.OnAndStepUp)
            {
                // To give a real Direct Access to the Upsensor do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdOnAndStepUp,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.RecallLastActiveLevel ||
                     initiatorDescriptor == DaliGroupBlock.On)
            {
                // On and RecallLastActiveLevel go back to the remembered scene if one is in the
                // range 0 to 15. For example, Off while in scene 3 stores 3, and a following On
                // goes to scene 3 again. A second Off while no scene is active stores -1 instead.
                int recallSceneNo = _lastActiveSceneNo;
                if (recallSceneNo >= 0 && recallSceneNo < 16)
                {
                    ExecCmdStdGoToScene(recallSceneNo, ref waitingForBlocks);
                }
                else
                {
                    // Use RecallLastActiveLevel to give a real Direct Access to the On-Direct-command.
                    ResetCurrentSceneNo();
                    ResetCurrentLuminance();

                    _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                        new DaliInstantGroupCommand(_targetGuid,
                            DaliInstantGroupCommand.GroupCommandType.StdRecallLastActiveLevel,
                            0, _referenceBallastId));
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.RecallMaxLevel)
            {
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.RecallMinLevel)
            {
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.ToggleOnOff)
            {
                // Toggles on if no scene is active, using the remembered scene or else the
                // device's own toggle command; otherwise it switches off and remembers the scene
                // that was active.
                int lastActiveSceneNo = _lastActiveSceneNo;
                int currentSceneNo = _currentSceneNo;
                if (currentSceneNo < 0)
                {
                    if (lastActiveSceneNo >= 0 && lastActiveSceneNo < 16)
                    {
                        ExecCmdStdGoToScene(lastActiveSceneNo, ref waitingForBlocks);
                    }
                    else
                    {
                        ResetCurrentLuminance();

                        _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                            new DaliInstantGroupCommand(_targetGuid,
                                DaliInstantGroupCommand.GroupCommandType.StdToggleOnOff,
                                0, _referenceBallastId));
                    }
                }
                else
                {
                    ExecCmdSdtOff();
                    _lastActiveSceneNo = currentSceneNo;
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.ToggleStepUpDownStartByDirection)
            {
                // To give a real Direct Access to  the TOGGLE_STEP_UP_DOWN_START_BY_DIRECTION do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByDirection,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.ToggleStepUpDownStartByLimit)
            {
                // To give a real Direct Access to the TOGGLE_STEP_UP_DOWN_START_BY_LIMIT do not to change the current scene no!
                // Set current luminance to an invalid value.
                ResetCurrentSceneNo();
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.Ignore,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStartByLimit,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.ToggleStepUpDownStop)
            {
                // Set current luminance to an invalid value.
                ResetCurrentLuminance();

                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdToggleFadeUpDownStop,
                        0, _referenceBallastId));
            }
            else if (initiatorDescriptor == DaliGroupBlock.ToggleScenes)
            {
                // Steps through the toggle list and wraps around. For the list 1,5,-1 the runs go
                // to scene 1, scene 5, then Off, then scene 1 again. A negative entry means Off,
                // and the last active scene is restored around ExecCmdSdtOff, because
                // IncToggleSceneIndex has already set the current scene to -1, which
                // ResetCurrentSceneNo would otherwise store.
                if (_toggleScenes.Count > 0)
                {
                    ResetCurrentLuminance();

                    int index = ToggleSceneIndex;

                    IncToggleSceneIndex();

                    int sceneNo = GetCurrentToggleSceneNo();

                    if (sceneNo >= 0)
                    {
                        ExecCmdStdGoToScene(sceneNo, ref waitingForBlocks);
                        // If the scene formula is still waiting for ports, the index is put back
                        // so that the retried run lands on the same entry.
                        if (waitingForBlocks != null)
                        {
                            ToggleSceneIndex = index;
                        }
                    }
                    else
                    {
                        var lastActiveSceneNo = _lastActiveSceneNo;
                        ExecCmdSdtOff();
                        _lastActiveSceneNo = lastActiveSceneNo;
                    }
                }

            }
            else if (initiatorDescriptor == DaliGroupBlock.FadeTimeValueIn.PortDescriptor)
            {
                var port = (RuntimeDataPort<long>)GetPort(DaliGroupBlock.FadeTimeValueIn.PortDescriptor);
                long value;

                // When the read fails or is still waiting, nothing is enqueued. Values above 15
                // are capped at 15.
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (returnValue)
                    {
                        if (value > 15)
                        {
                            value = 15;
                        }

                        _commandQueue.Enqueue(DaliGroupBlockActionType.FadeTime,
                            new DaliInstantGroupCommand(_targetGuid,
                                DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime,
                                (byte)value));
                    }
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.FadeRateValueIn.PortDescriptor)
            {
                var port = (RuntimeDataPort<long>)GetPort(DaliGroupBlock.FadeRateValueIn.PortDescriptor);
                long value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (returnValue)
                    {
                        if (value > 15)
                        {
                            value = 15;
                        }

                        _commandQueue.Enqueue(DaliGroupBlockActionType.FadeRate,
                            new DaliInstantGroupCommand(_targetGuid,
                                DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate,
                                (uint)value));
                    }
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.ArcValueIn.PortDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();

                var port = (RuntimeDataPort<double>)GetPort(DaliGroupBlock.ArcValueIn.PortDescriptor);
                double value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (returnValue && waitingForBlocks == null)
                {
                    if (value > 100.0)
                    {
                        value = 100.0;
                    }
                    else if (value < 0.0)
                    {
                        value = 0.0;
                    }

                    if (DoUpdateLuminanceByte(value))
                    {
                        _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                            new DaliInstantGroupCommand(_targetGuid,
                                DaliInstantGroupCommand.GroupCommandType.StdSetArcValue,
                                _currentLuminanceByte));
                    }
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.ArcValueIn.PropertyDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();

                var property = (DoubleRuntimeBlockProperty)GetProperty(DaliGroupBlock.ArcValueIn.PropertyDescriptor);

                // After a successful update, the converted byte equals _currentLuminanceByte. The
                // property value is not clamped in this branch.
                if (DoUpdateLuminanceByte(property.Value))
                {
                    _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                        new DaliInstantGroupCommand(_targetGuid,
                            DaliInstantGroupCommand.GroupCommandType.StdSetArcValue,
                            ConvertArcPercentToByteByDimmingCurve(_currentLuminanceValue)));
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.HueValueIn.PortDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();
                // Set hue.
                var port = (RuntimeDataPort<double>)GetPort(DaliGroupBlock.HueValueIn.PortDescriptor);
                double value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (returnValue && waitingForBlocks == null)
                {
                    // Hue is kept in degrees from 0 up to below 360. 360 and above, and negatives,
                    // all become 0, so 400 gives 0, not 40.
                    if (value >= 360.0)
                    {
                        value = 0.0;
                    }
                    else if (value < 0.0)
                    {
                        value = 0.0;
                    }

                    _currentHueValue = value;

                    SendCurrentColorRgbValue();
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.HueValueIn.PropertyDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();
                // Set hue.
                var property = (RuntimeBlockProperty<double>)GetProperty(DaliGroupBlock.HueValueIn.PropertyDescriptor);

                // Not range-checked here; SendCurrentColorRgbValue clamps the scaled byte to 0 to
                // 255.
                _currentHueValue = property.Value;

                SendCurrentColorRgbValue();
            }
            else if (initiatorDescriptor == DaliGroupBlock.SaturationValueIn.PortDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();
                //Set saturation.
                var port = (RuntimeDataPort<double>)GetPort(DaliGroupBlock.SaturationValueIn.PortDescriptor);
                double value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (returnValue && waitingForBlocks == null)
                {
                    if (value > 100.0)
                    {
                        value = 100.0;
                    }
                    else if (value < 0.0)
                    {
                        value = 0.0;
                    }

                    _currentSaturationValue = value;

                    SendCurrentColorRgbValue();
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.SaturationValueIn.PropertyDescriptor)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();
                //Set saturation.
                var property = (RuntimeBlockProperty<double>)GetProperty(DaliGroupBlock.SaturationValueIn.PropertyDescriptor);

                _currentSaturationValue = property.Value;

                SendCurrentColorRgbValue();
            }
            else if (initiatorDescriptor == DaliGroupBlock.ColorTemperatureIn.PortDescriptor)
            {
                var port = (RuntimeDataPort<long>)GetPort(DaliGroupBlock.ColorTemperatureIn.PortDescriptor);
                long value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);
                if (returnValue && waitingForBlocks == null)
                {
                    // Compared in mirek, so two Kelvin values that map to the same mirek send
                    // nothing. The last argument is 0 when no scene is active or the scene is
                    // formula-driven, otherwise 255.
                    uint mirek = DaliGeneric.KelvinToMirek((uint)value);
                    if (_currentColorTemperatureMirek != mirek)
                    {
                        _currentColorTemperatureMirek = mirek;

                        _commandQueue.Enqueue(DaliGroupBlockActionType.ColorTemperature,
                            new DaliInstantGroupCommand(_targetGuid,
                            DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature,
                            mirek, Guid.Empty,
                            DoCalculateColorTemperatureBasedLuminance() ? (byte)0 : (byte)255));
                    }
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.ColorTemperatureIn.PropertyDescriptor)
            {
                var property = (RuntimeBlockProperty<long>)GetProperty(DaliGroupBlock.ColorTemperatureIn.PropertyDescriptor);

                uint newColorTemperatureMirek = DaliGeneric.KelvinToMirek((uint)property.Value);
                if (_currentColorTemperatureMirek != newColorTemperatureMirek)
                {
                    _currentColorTemperatureMirek = newColorTemperatureMirek;

                    _commandQueue.Enqueue(DaliGroupBlockActionType.ColorTemperature,
                        new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature,
                        newColorTemperatureMirek, Guid.Empty,
                            DoCalculateColorTemperatureBasedLuminance() ? (byte)0 : (byte)255));
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.SceneNumberIn.PortDescriptor)
            {
                var port = (RuntimeDataPort<long>)GetPort(DaliGroupBlock.SceneNumberIn.PortDescriptor);
                long value;
                returnValue = port.GetValue(port, out value, out waitingForBlocks);

                if (returnValue && waitingForBlocks == null)
                {
                    // The setter clamps, but ExecCmdStdGoToScene ignores anything outside 0 to 15.
                    // For example, 20 sets CurrentSceneNo to 15 and sends no scene command.
                    CurrentSceneNo = (int)value;
                    ExecCmdStdGoToScene((int)value, ref waitingForBlocks);
                }
                else
                {
                    // A failed or still-waiting read clears the scene and remembers the previous
                    // one.
                    ResetCurrentSceneNo();
                }
            }
            else if (initiatorDescriptor == DaliGroupBlock.SceneNumberIn.PropertyDescriptor)
            {
                ResetCurrentLuminance();
                // Use the property & not the port - norefresh value problem
                var property = (Int64RuntimeBlockProperty)GetProperty(DaliGroupBlock.SceneNumberIn.PropertyDescriptor);
                ExecCmdStdGoToScene((int)property.Value, ref waitingForBlocks);
            }
            else if (initiatorDescriptor == DaliGroupBlock.FadeTimeValueIn.PropertyDescriptor)
            {
                var property = (RuntimeBlockProperty<DaliFadeTime>)GetProperty(DaliGroupBlock.FadeTimeValueIn.PropertyDescriptor);
                // The enum value is cast straight to a byte; the 15 cap of the port branch is not
                // applied.
                _commandQueue.Enqueue(DaliGroupBlockActionType.FadeTime,
                    new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime, (byte)property.Value));
            }
            else if (initiatorDescriptor == DaliGroupBlock.FadeRateValueIn.PropertyDescriptor)
            {
                var property = (RuntimeBlockProperty<DaliFadeRate>)GetProperty(DaliGroupBlock.FadeRateValueIn.PropertyDescriptor);
                _commandQueue.Enqueue(DaliGroupBlockActionType.FadeRate,
                    new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate,
                        (byte)property.Value));
            }
            else
            {
                // Any other trigger is treated as a possible formula variable. It recomputes the
                // active scene's level only if that scene's setup is enabled, its formula is
                // valid, and the triggering data port is one of its variables. Unlike
                // ExecCmdStdGoToScene, this does not update _currentLuminanceValue.
                if (_currentSceneNo >= 0 && _currentSceneNo < 16)
                {
                    DaliSceneSetup daliSceneSetup = _currentSceneNo < _sceneSetupList.Count ? _sceneSetupList[_currentSceneNo] : null;
                    if (daliSceneSetup != null)
                    {
                        RuntimeDataPort runtimeDataPort = initiator as RuntimeDataPort;

                        if (daliSceneSetup.Enabled && !daliSceneSetup.HasFormulaError && runtimeDataPort != null && daliSceneSetup.FormulaVariables != null)
                        {
                            if (daliSceneSetup.FormulaVariables.ContainsKey(runtimeDataPort.Identifier))
                            {
                                double value;
                                if (CalculateFormula(daliSceneSetup.Formula, daliSceneSetup.FormulaVariables, ref waitingForBlocks, out value))
                                {
                                    switch (daliSceneSetup.ValueControlMode)
                                    {
                                        case DaliTargetValueControlMode.Direct:
                                            _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                                                new DaliInstantGroupCommand(_targetGuid,
                                                    DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue,
                                                    ConvertArcPercentToByteByDimmingCurve(value),
                                                    _referenceBallastId,
                                                    0,
                                                    _daylightHarvestingId));
                                            break;
                                        case DaliTargetValueControlMode.RampByGradient:
                                            _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                                                new DaliInstantGroupCommand(_targetGuid,
                                                    DaliInstantGroupCommand.GroupCommandType.StdRampArcValue,
                                                    ConvertArcPercentToByteByDimmingCurve(value),
                                                    _referenceBallastId,
                                                    daliSceneSetup.RampGradient,
                                                    _daylightHarvestingId));
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // ExecuteActions is also called from the InitializationState setter and from
            // ExecutePortPropertyCommands, so commands left in the queue here go out at one of
            // those later points.
            if (waitingForBlocks == null)
            {
                // Do not set port values here bevore the dynamic correction!.
                ExecuteActions();
            }
            return returnValue;
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // After destruction the manager no longer calls back into this block for its group.
            DisconnectEventHandler();
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            // Unregisters while _targetGuid and the state still describe the old target.
            DisconnectEventHandler();

            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                // Reconnecting resets and re-evaluates the initialization state. The formula
                // variables are then bound again to this block's ports and properties, and the
                // initial scene calculation is queued. Nothing here flushes the queue.
                ConnectEventHandler();

                UpdateCurrentRuntimeDaliSceneSetups();

                UpdateInitialSceneCalculation();
            }
        }

        /// <summary>
        /// The name is used only in log messages; it stays empty when the manager has no groups or
        /// none matches _targetGuid.
        /// </summary>
        private void SetTargetDisplayName()
        {
            var daliVirtualGroups = _daliManager.GetBallastsGroups();
            if(daliVirtualGroups != null)
            {
                foreach (var daliGroup in daliVirtualGroups)
                {
                    if (daliGroup.Id == _targetGuid)
                    {
                        _targetDisplayName = daliGroup.Name;
                        return;
                    }
                }
            }
            
            _targetDisplayName = string.Empty;
        }

        #region Runtime Interface

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);

            // Handlers move to the new group only when the group changes; the constructor sets
            // the same group and connects on its own.
            var targetGuid = string.IsNullOrEmpty(newTargetId) ? Guid.Empty : new Guid(newTargetId);
            if (targetGuid != _targetGuid)
            {
                // Must run before _targetGuid changes, because the unregister calls key on the old
                // group.
                DisconnectEventHandler();

                _targetGuid = targetGuid;

                ConnectEventHandler();
            }
        }

        /// <summary>
        /// Caches the values that the commands need. Every property change, recognized or not, ends
        /// in ScheduleBlock with that property.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor.Identifier == DaliGroupBlock.ReferenceBallast.Identifier)
            {
                // The value is matched by ID against the manager's device list, and the matching
                // device supplies the attributes. If no device matches, the reference ballast ID
                // and the cached attributes keep their previous values.
                var oldReferenceBallast = ((RuntimeBlockProperty<DaliDevice>)property).Value;
                if(oldReferenceBallast != null)
                {
                    for (var i = 0; i < _daliManager.DaliDevices.Count; ++i)
                    {
                        var daliControlGear = _daliManager.DaliDevices[i];

                        if (daliControlGear.ID == oldReferenceBallast.ID)
                        {
                            _referenceBallastId = daliControlGear.ID;

                            UpdateReferenceBallastVariables(daliControlGear);

                            break;
                        }
                    }
                }
                else
                {
                    _referenceBallastId = Guid.Empty;
                    UpdateReferenceBallastVariables(null);
                }
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.DaliSceneSetups.Identifier)
            {
                var newSceneSetupList = ((RuntimeBlockProperty<DaliSceneSetupList>)property).Value;
                if(newSceneSetupList != null)
                {
                    UpdateRuntimeDaliSceneSetups(newSceneSetupList);
                }
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.ToggleSceneList.Identifier)
            {
                var toggleSceneList = ((StringRuntimeBlockProperty)property).Value;
                // Parse errors are reported and the previous list is kept.
                UpdateToggleSceneList(toggleSceneList);
            }
            else if(property.Descriptor.Identifier == DaliGroupBlock.RefBallastColorType.Identifier)
            {
                _referenceBallastColorType= ((RuntimeBlockProperty<DaliBallastColorType>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.RefBallastDimmingCurve.Identifier)
            {
                _referenceBallastDimmingCurve = ((RuntimeBlockProperty<DaliBallastDimmingCurveType>)property).Value;

                // A new dimming curve or temperature limit makes the next ExecuteActions send the
                // group-initialization values again.
                _didInitializeVirtualGroup = false;
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.RefBallastTemperatureMin.Identifier)
            {
                _referenceBallastTemperatureMinKelvin = (uint)((RuntimeBlockProperty<long>)property).Value;

                _didInitializeVirtualGroup = false;
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.RefBallastTemperatureMax.Identifier)
            {
                _referenceBallastTemperatureMaxKelvin = (uint)((RuntimeBlockProperty<long>)property).Value;

                _didInitializeVirtualGroup = false;
            }
            else if (property.Descriptor.Identifier == DaliGroupBlock.SendDapcOnlyOnLuminanceChanges.Identifier)
            {
                _sendDapcOnlyOnLuminanceChanges = ((RuntimeBlockProperty<bool>)property).Value;
            }

            ScheduleBlock(property);
        }

        /// <summary>
        /// Sends the stored property values once, before the first event the block runs, so that
        /// they never undo a newer command (e.g. an Off that comes before the first timer tick).
        /// </summary>
        private void ExecuteInitialPortPropertyCommands()
        {
            // Runs at most once for each block instance, from either the first run or the first
            // timer tick, whichever comes first.
            if (_isInitialzed)
            {
                return;
            }

            _isInitialzed = true;
            ExecutePortPropertyCommands();
            UpdateStateText();
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            // The first timer tick replays the stored property values (fade time, fade rate,
            // level, scene) and then the initial formula scene, unless a run came first.
            ExecuteAtomicaly(ExecuteInitialPortPropertyCommands);

            // A timeout of 0 means no deadline is set. Switching to ParticularInitialized sets it
            // back to 0, so the warning is logged only once.
            if ((_notInitializedTimeoutInMicros > 0) && (_notInitializedTimeoutInMicros < HighResolutionCounter.Microseconds))
            {
                _logbook.Warn("Not all Ballasts of the block '" + DisplayName + "' in DALI '" + _targetDisplayName + "' group are at this moment well initialized, so the block try to work with the current available ballasts.");

                InitializationState = BallastInitializationState.ParticularInitialized;
            }
        }
        #endregion

        /// <summary>
        /// Advances with wrap-around: with three entries, -1 goes to 0, 1, 2, then 0. It works on
        /// the raw field, so an index beyond a shrunken list wraps to 0. Setting CurrentSceneNo
        /// draws a new daylight harvesting ID when the scene changes.
        /// </summary>
        internal int IncToggleSceneIndex()
        {
            if(_toggleScenes.Count == 0)
            {
                _toggleSceneIndex = -1;
            }
            else if(_toggleSceneIndex < (_toggleScenes.Count - 1))
            {
                _toggleSceneIndex++;
            }
            else
            {
                _toggleSceneIndex = 0;
            }
            
            CurrentSceneNo = GetCurrentToggleSceneNo();

            return _toggleSceneIndex;
        }

        /// <summary>
        /// Returns the list entry itself, which may be any integer, including negatives that
        /// callers treat as Off.
        /// </summary>
        internal int GetCurrentToggleSceneNo()
        {
            if(ToggleSceneIndex < 0)
            {
                return -1;
            }

            return _toggleScenes[ToggleSceneIndex];
        }

        internal void UpdateToggleSceneList(string scenes)
        {
            // A null or empty string keeps the current list.
            if(string.IsNullOrEmpty(scenes))
            {
                return;
            }

            List<int> newToggleScenes;
            try
            {
                // int.Parse accepts surrounding white space, so "1, 2, 3" gives [1, 2, 3]. An
                // empty item such as in "1,,2" throws and lands in the catch.
                newToggleScenes = new List<int>(Array.ConvertAll(scenes.Split(','), int.Parse));
            }
            catch(Exception e)
            {
                _logbook.Error(string.Format("Failed to update scene list in Block {0} ({1}). Exception: {2}", DisplayName, Id, e.Message));
                _notifier.Error("Invalid format for scene list. Please insert the scene numbers in the format \"1, 2, 3\"");
                return;
            }

            // isChanged ends up true only when the counts and every entry match; in that case the
            // list and the current index are left alone.
            bool isChanged = false;
            if(newToggleScenes.Count == _toggleScenes.Count)
            {
                isChanged = true;
                for(int i = 0; i < newToggleScenes.Count; ++i)
                {
                    if(newToggleScenes[i] != _toggleScenes[i])
                    {
                        isChanged = false;
                        break;
                    }
                }
            }

            if(!isChanged)
            {
                _toggleScenes.Clear();
                foreach(var newToggleScene in newToggleScenes)
                {
                    _toggleScenes.Add(newToggleScene);
                }
                // A new list restarts at the first entry on the next toggle.
                _toggleSceneIndex = -1;
            }
        }

        /// <summary>
        /// Indicates whether it makes sense to calculate the color temperature based luminance.
        /// </summary>
        private bool DoCalculateColorTemperatureBasedLuminance()
        {
            // True when no scene is active or when the active scene's setup is enabled, that is,
            // formula-driven.
            return _currentSceneNo < 0 || IsSceneDynamic(_currentSceneNo);
        }

        /// <summary>
        /// Gets a value indicating whether the current scene's target is dynamic.
        /// </summary>
        /// <param name="sceneNo">The scene.</param>
        /// <returns><c>true</c> if the current scene's target is dynamic; otherwise, <c>false</c>.</returns>
        private bool IsSceneDynamic(int sceneNo)
        {
            // Scenes outside 0 to 15, or beyond the setup list, count as static.
            if(sceneNo < 0 || sceneNo >= 16)
            {
                return false;
            }

            if(_sceneSetupList.Count <= sceneNo)
            {
                return false;
            }

            return _sceneSetupList[sceneNo].Enabled;
        }

        /// <summary>
        /// Always clears the scene and the last active scene, even when it returns false. When
        /// only-on-changes is set, it returns false if the new percent is within 0.001 of the last
        /// one (50.0 and 50.0004, for example) or maps to the same byte. Otherwise it stores the
        /// percent and byte and returns true.
        /// </summary>
        private bool DoUpdateLuminanceByte(double luminancePercent)
        {
            _currentSceneNo = -1;
            _lastActiveSceneNo = -1;

            var currentLuminanceByte = ConvertArcPercentToByteByDimmingCurve(luminancePercent);

            if (_sendDapcOnlyOnLuminanceChanges)
            {
                if (Math.Abs(_currentLuminanceValue - luminancePercent) < 0.001)
                {
                    return false;
                }
                if (_currentLuminanceByte == currentLuminanceByte)
                {
                    return false;
                }
            }

            _currentLuminanceValue = luminancePercent;
            _lastLuminanceValue = _currentLuminanceValue;
            _currentLuminanceByte = currentLuminanceByte;
            return true;
        }

        private void UpdateReferenceBallastVariables(ISystemDevice daliDevice)
        {
            // Only DALI ballast devices are queried; any other device, or null, falls back to
            // Linear, Intensity and 2000 to 20000 K.
            var canGetReferenceBallastTypeCapabilities = daliDevice != null && daliDevice.Type == DaliBallastType.DaliBallast;

            if (canGetReferenceBallastTypeCapabilities)
            {
                _referenceBallastDimmingCurve = daliDevice.GetAttributeValue(DaliBallastType.AttributeDimmingCurve);
                var referenceBallastColorType = daliDevice.GetAttributeValue(DaliBallastType.AttributeColorType);
                _referenceBallastColorType = DaliBallastColorConvert.ConvertToDaliBallastColorType(referenceBallastColorType);
                // The attribute values are narrowed to ushort before they are stored.
                _referenceBallastTemperatureMinKelvin = (ushort)daliDevice.GetAttributeValue(DaliBallastType.AttributeColorTemperatureMin);
                _referenceBallastTemperatureMaxKelvin = (ushort)daliDevice.GetAttributeValue(DaliBallastType.AttributeColorTemperatureMax);
            }
            else
            {
                _referenceBallastDimmingCurve = DaliBallastDimmingCurveType.Linear;
                _referenceBallastColorType = DaliBallastColorType.Intensity;
                _referenceBallastTemperatureMinKelvin = 2000;
                _referenceBallastTemperatureMaxKelvin = 20000;
            }

            _didInitializeVirtualGroup = false;
        }

        private void SendCurrentColorRgbValue()
        {
            // Only RGB, RGBW and CIE colour types accept HSL commands; for other types, hue and
            // saturation changes are stored but not sent.
            if (_referenceBallastColorType != DaliBallastColorType.Dt8ColorRgb &&
                _referenceBallastColorType != DaliBallastColorType.Dt8ColorRgbw && _referenceBallastColorType != DaliBallastColorType.CIE)
            {
                return;
            }

            // -1 marks an unknown level (see ResetCurrentLuminance); the last known level is used
            // and written back.
            if (_currentLuminanceValue < 0.0)
            {
                _currentLuminanceValue = _lastLuminanceValue;
            }

            // Each channel is scaled to a byte and clamped. For example, hue 180 degrees gives
            // 127.5, which Convert.ToByte rounds to even as 128; saturation 100 % gives 255.
            uint colorHslValue = DaliGeneric.AhslToUInt(0,
                Convert.ToByte(Math.Max(0.0, Math.Min(255.0, _currentHueValue * (255.0/360.0)))),
                Convert.ToByte(Math.Max(0.0, Math.Min(255.0, _currentSaturationValue * 2.55))),
                Convert.ToByte(Math.Max(0.0, Math.Min(255.0, _currentLuminanceValue * 2.55))));

            // Identical HSL values are not sent twice in a row.
            if (colorHslValue == _lastSentColorHslValue)
            {
                return;
            }
            _lastSentColorHslValue = colorHslValue;

            _commandQueue.Enqueue(DaliGroupBlockActionType.ColorHsl,
                new DaliInstantGroupCommand(_targetGuid,
                    DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorHsl, colorHslValue));
        }

        private byte ConvertArcPercentToByteByDimmingCurve(double percentValue, bool supportMask = false)
        {
            // Any curve other than Linear is treated as Logarithmic.
            var dimmingCurve =
                _referenceBallastDimmingCurve == DaliBallastDimmingCurveType.Linear
                    ? DaliBallastDimmingCurveType.Linear
                    : DaliBallastDimmingCurveType.Logarithmic;
            return DaliGeneric.ConvertArcPercentToByte(dimmingCurve, percentValue, supportMask);
        }

        private static long CalcNotInitializedTimeout()
        {
            // Five minutes after the current counter value, in microseconds.
            return TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 5);
        }

        private void ConnectEventHandler()
        {
            // Setting None first lets the following assignment take effect even if the state had
            // already advanced, since None is the only value the setter always accepts.
            InitializationState = BallastInitializationState.None;

            InitializationState = _daliManager.CheckGroupRealBallastValuesAreInitialized(_targetGuid) ? BallastInitializationState.AllInitialized : BallastInitializationState.Uninitialized;

            UpdateStateText();


            // Callbacks are registered per group ID, so they must be removed with the same
            // _targetGuid in DisconnectEventHandler.
            _daliManager.VirtualGroupAllBallastsReady += DaliManagerOnVirtualGroupAllBallastsReady;
            _daliManager.RegisterVirtualGroupTargetLightLevelChangedAction(_targetGuid,
                DaliManagerOnVirtualGroupTargetLuminanceChangedAction);
            _daliManager.RegisterVirtualGroupTargetHueLevelChangedAction(_targetGuid,
                DaliManagerOnVirtualGroupTargetHueChangedAction);
            _daliManager.RegisterVirtualGroupTargetSaturationLevelChangedAction(_targetGuid,
                DaliManagerOnVirtualGroupTargetSaturationChangedAction);
            _daliManager.RegisterVirtualGroupTargetColorTemperatureChangedAction(_targetGuid,
                DaliManagerOnVirtualGroupTargetColorTemperatureKelvinChangedAction);
        }

        private void DisconnectEventHandler()
        {
            _daliManager.VirtualGroupAllBallastsReady -= DaliManagerOnVirtualGroupAllBallastsReady;
            _daliManager.UnregisterVirtualGroupTargetLightLevelChangedAction(_targetGuid);
            _daliManager.UnregisterVirtualGroupTargetHueLevelChangedAction(_targetGuid);
            _daliManager.UnregisterVirtualGroupTargetSaturationLevelChangedAction(_targetGuid);
            _daliManager.UnregisterVirtualGroupTargetColorTemperatureChangedAction(_targetGuid);
        }

        private void DaliManagerOnVirtualGroupAllBallastsReady(object sender, Guid guid)
        {
            // The event is raised for every group, so events for other groups are ignored.
            if (guid.Equals(_targetGuid))
            {
                InitializationState = BallastInitializationState.AllInitialized;
            }
        }

        private void DaliManagerOnVirtualGroupTargetLuminanceChangedAction(Guid groupId, double targetLuminance)
        {
            if (groupId.Equals(_targetGuid))
            {
                var port = GetPort(DaliGroupBlock.TargetArcValueOut);
                // Stored even if the block has no output port for it, because UpdateStateText and
                // the initialization command also use this value.
                _currentTargetLuminanceValue = targetLuminance;
                if (port != null)
                {
                    port.SetValueFromOwner(this, _currentTargetLuminanceValue);
                }
                UpdateStateText();
            }
        }

        private void DaliManagerOnVirtualGroupTargetHueChangedAction(Guid groupId, double targetHue)
        {
            if (groupId.Equals(_targetGuid))
            {
                var port = GetPort(DaliGroupBlock.TargetHueValueOut);
                // The reported value is scaled by 3.6 into degrees, so 50 gives 180; anything
                // outside 0 to 360 becomes 0.
                var newCurrentTargetHueValue = targetHue * 3.6;
                _currentTargetHueValue = newCurrentTargetHueValue < 0.0 || newCurrentTargetHueValue > 360.0 ? 0.0 : newCurrentTargetHueValue;
                if (port != null)
                {
                    port.SetValueFromOwner(this, _currentTargetHueValue);
                }
                UpdateStateText();
            }
        }

        private void DaliManagerOnVirtualGroupTargetSaturationChangedAction(Guid groupId, double targetSaturation)
        {
            if (groupId.Equals(_targetGuid))
            {
                var port = GetPort(DaliGroupBlock.TargetSaturationValueOut);
                _currentTargetSaturationValue = targetSaturation;
                if (port != null)
                {
                    port.SetValueFromOwner(this, _currentTargetSaturationValue);
                }
                UpdateStateText();
            }
        }

        private void DaliManagerOnVirtualGroupTargetColorTemperatureKelvinChangedAction(Guid groupId, ushort targetTemperature)
        {
            // Acts only on a real change, so repeated reports do not rewrite the port or the state
            // text.
            if (groupId.Equals(_targetGuid) && _currentTargetColorTemperatureKelvin != targetTemperature)
            {
                _currentTargetColorTemperatureKelvin = targetTemperature;
                var port = GetPort(DaliGroupBlock.TargetColorTemperatureOut);
                if (port != null)
                {
                    port.SetValueFromOwner(this, _currentTargetColorTemperatureKelvin);
                }
                UpdateStateText();
            }
        }

        /// <summary>
        /// Enqueues, in this order, fade time, fade rate, level, scene and the initial formula
        /// scene, and then flushes them. The scene comes after the level, so a stored scene
        /// overrides a stored level. The level here bypasses DoUpdateLuminanceByte and is always
        /// sent; any waiting list from the scene call is dropped.
        /// </summary>
        private void ExecutePortPropertyCommands()
        {
            List<RuntimeBlock> wFBlocks = null;
            var property = (RuntimeBlockProperty<DaliFadeTime>)GetProperty(DaliGroupBlock.FadeTimeValueIn.PropertyDescriptor);
            if (property != null)
            {
                _commandQueue.Enqueue(DaliGroupBlockActionType.FadeTime,
                    new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime,
                        (byte)property.Value));
            }

            var property1 = (RuntimeBlockProperty<DaliFadeRate>)GetProperty(DaliGroupBlock.FadeRateValueIn.PropertyDescriptor);
            if (property1 != null)
            {
                _commandQueue.Enqueue(DaliGroupBlockActionType.FadeRate,
                    new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate,
                        (byte)property1.Value));
            }
            var property2 = (DoubleRuntimeBlockProperty) GetProperty(DaliGroupBlock.ArcValueIn.PropertyDescriptor);
            if (property2 != null)
            {
                // Set current scene no to an invalid value.
                ResetCurrentSceneNo();
                var luminancePercent = property2.Value;
                if (luminancePercent > 100.0)
                {
                    luminancePercent = 100.0;
                }
                else if (luminancePercent < 0.0)
                {
                    luminancePercent = 0.0;
                }

                byte luminanceByte = ConvertArcPercentToByteByDimmingCurve(luminancePercent);
                _currentLuminanceValue = luminancePercent;
                _lastLuminanceValue = _currentLuminanceValue;
                _currentLuminanceByte = luminanceByte;

                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                    new DaliInstantGroupCommand(_targetGuid,
                        DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, _currentLuminanceByte));
            }

            var property3 = (Int64RuntimeBlockProperty)GetProperty(DaliGroupBlock.SceneNumberIn.PropertyDescriptor);
            if (property3 != null)
            {
                CurrentSceneNo = (int)property3.Value;
                ExecCmdStdGoToScene((int)property3.Value, ref wFBlocks);
            }

            // Must be at the end because of a dynamic correction!
            UpdateInitialSceneCalculation();

            ExecuteActions();
        }

        private void ExecuteActions()
        {
            // The initialization command goes straight to the manager, ahead of everything queued,
            // with the reference ballast's curve, the current target level and colour temperature,
            // and the temperature limits.
            if (_didInitializeVirtualGroup == false)
            {
                _didInitializeVirtualGroup = true;

                var command = new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdInitializeGroupValues, _referenceBallastId, new DaliInitialGroupValues(_referenceBallastDimmingCurve, _currentTargetLuminanceValue, 0, 0, (ushort)_currentTargetColorTemperatureKelvin, (ushort)_referenceBallastTemperatureMinKelvin, (ushort)_referenceBallastTemperatureMaxKelvin));

                _daliManager.ExecuteGroupCommand(command);
            }

            // Commands wait while the group is Uninitialized; in None and in both initialized
            // states, the queue is drained completely.
            if (InitializationState != BallastInitializationState.Uninitialized)
            {
                while (_commandQueue.Count > 0)
                {
                    if (_didInitializeVirtualGroup)
                    {
                        var action = _commandQueue.Dequeue();
                        // A null entry is passed on as a null command.
                        var command = action != null ? action.GroupCommand : null;

                        _daliManager.ExecuteGroupCommand(command);
                    }
                }
            }
        }

        private void ResetCurrentLuminance()
        {
            // 0xFF together with -1 % marks the level as unknown, for DoUpdateLuminanceByte and
            // SendCurrentColorRgbValue.
            _currentLuminanceByte = 0xFF;
            _currentLuminanceValue = -1.0;
        }

        /// <summary>
        /// Builds the scene name, a space when a scene is active, and the level reported by the
        /// manager, formatted with the current culture. For example, scene "Meeting" at 73.6 gives
        /// "Meeting 74%", and levels below 1 keep one decimal, as in "0.4%". The port is written
        /// only when the text changes.
        /// </summary>
        private void UpdateStateText()
        {
            var stateText = _currentSceneText;
            if (_currentSceneNo >= 0)
            {
                stateText += " ";
            }

            if (_currentTargetLuminanceValue < 1)
            {
                if (_currentTargetLuminanceValue > 0)
                {
                    stateText += string.Format("{0:0.0}", _currentTargetLuminanceValue) + "%";
                }
                else
                {
                    stateText += "0%";
                }
            }
            else
            {
                stateText += string.Format("{0:0}", _currentTargetLuminanceValue) + "%";
            }

            if (stateText == _currentStateText)
            {
                return;
            }

            _currentStateText = stateText;
            SetStateText(_currentStateText);
        }

        private void SetStateText(string text)
        {
            if (text == null)
            {
                text = string.Empty;
            }

            var port = GetPort(DaliGroupBlock.StateTextOut);
            if (port != null)
            {
                port.SetValueFromOwner(this, text);
            }
        }

        /// <summary>
        /// The counter is static, so all instances of this block type share it. It returns values
        /// from 10 up to uint.MaxValue and then starts again at 10; the first call returns 10.
        /// </summary>
        private static uint GetNewDaylightHarvestingId()
        {
            if ((_lastDaylightHarvestingId < 10) || (_lastDaylightHarvestingId == uint.MaxValue))
            {
                _lastDaylightHarvestingId = 10;
            }
            else
            {
                _lastDaylightHarvestingId++;
            }

            return _lastDaylightHarvestingId;
        }

        private void ResetCurrentSceneNo()
        {
            // Reads the scene before clearing it; the reverse order would always store -1.
            _lastActiveSceneNo = CurrentSceneNo;
            CurrentSceneNo = -1;
        }

        private void UpdateInitialSceneCalculation()
        {
            // Applies only to a scene within the setup list. It draws a new harvesting ID and
            // queues it, then queues the formula level of an enabled scene. Any ports still
            // waiting are not reported to the caller, because the waiting list is local.
            if (_currentSceneNo >= 0 && _currentSceneNo < _sceneSetupList.Count)
            {
                _daylightHarvestingId =  GetNewDaylightHarvestingId();
                _commandQueue.Enqueue(DaliGroupBlockActionType.HarvestingId,
                    new DaliInstantGroupCommand(_targetGuid, _daylightHarvestingId,
                        DaliInstantGroupCommand.GroupCommandType.StdSetDaylightHarvestingId));

                DaliSceneSetup daliSceneSetup = _sceneSetupList[_currentSceneNo];
                if (daliSceneSetup != null && daliSceneSetup.Enabled && !daliSceneSetup.HasFormulaError)
                {
                    List<RuntimeBlock> waitingForBlocks = null;
                    double value;
                    if (CalculateFormula(daliSceneSetup.Formula, daliSceneSetup.FormulaVariables, ref waitingForBlocks, out value))
                    {
                        switch (daliSceneSetup.ValueControlMode)
                        {
                            case DaliTargetValueControlMode.Direct:
                                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                                    new DaliInstantGroupCommand(_targetGuid,
                                        DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue,
                                        ConvertArcPercentToByteByDimmingCurve(value),
                                        _referenceBallastId,
                                        0,
                                        _daylightHarvestingId));
                                break;
                            case DaliTargetValueControlMode.RampByGradient:
                                _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                                    new DaliInstantGroupCommand(_targetGuid,
                                        DaliInstantGroupCommand.GroupCommandType.StdRampArcValue,
                                        ConvertArcPercentToByteByDimmingCurve(value),
                                        _referenceBallastId,
                                        daliSceneSetup.RampGradient,
                                        _daylightHarvestingId));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the parser's variables, preferring a port value, then a property value. A port
        /// that is still waiting adds its blocks to waitingForBlocks and sets no variable. The
        /// result is true even while ports are waiting, and after exceptions other than
        /// ArithmeticException; only an ArithmeticException gives false. An infinite result is
        /// logged but still returned.
        /// </summary>
        private bool CalculateFormula(string formula, Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>> variableDataDict, ref List<RuntimeBlock> waitingForBlocks, out double calculationResult)
        {
            calculationResult = 0.0;
            // Port mode.
            foreach (var tuple in variableDataDict)
            {
                List<RuntimeBlock> waitingListForPortValue = null;
                object portValue = null;
                tuple.Value?.Item1?.GetValue(tuple.Value.Item1, out portValue, out waitingListForPortValue);

                if (waitingListForPortValue != null) // runtimeDataPort.GetValue returns false when waiting for the port.
                {
                    if (waitingForBlocks == null)
                    {
                        waitingForBlocks = new List<RuntimeBlock>(waitingListForPortValue);
                    }
                    else
                    {
                        waitingForBlocks.AddRange(waitingListForPortValue);
                    }
                }
                else if(portValue != null) // Should be set at this point.
                {
                    // The variable is keyed by the port's identifier, not by the dictionary key,
                    // and the value passes through its string form into double.Parse.
                    _parser.LocalVariables[tuple.Value.Item1.Identifier] = double.Parse(portValue.ToString());
                }
                else if (tuple.Value?.Item2 != null) // The calculation can be started in the following cases: Direct Access, ToggleScene, ToggleOnOff, ToggleStepUpDownStartByDirection, ToggleStepUpDownStartByLimit, or a new target-value while a formula is running
                {
                    try
                    {
                        // If the property value cannot be converted, the variable is set to 0 and
                        // an exception is thrown that leaves CalculateFormula.
                        _parser.LocalVariables[tuple.Value.Item2.Identifier] = Convert.ToDouble(tuple.Value.Item2.Value);
                    }
                    catch (Exception)
                    {
                        RuntimeDataPort dataPort = null;
                        if (tuple.Value.Item1 != null)
                        {
                            dataPort = tuple.Value.Item1;
                        }

                        if(tuple.Value.Item2.Identifier != null)
                        {
                            _parser.LocalVariables[tuple.Value.Item2.Identifier] = 0.0;
                        }

                        if (dataPort != null)
                        {
                            throw new Exception("Port value conversion problem at port '" + dataPort.Identifier + " value:" + dataPort.CurrentValue + ", cannot convert this to decimal!");
                        }
                        throw new Exception("Port value conversion problem, no valid port value object available!");
                    }
                }
            }

            try
            {
                calculationResult = _parser.ProgrammaticallyParse(formula);
                if (double.IsInfinity(calculationResult))
                {
                    // Write to a logbook, for more information.
                    _logbook.Warn("Math Warning on DALI Group Block '" + DisplayName +
                                  "': SceneNo:" + CurrentSceneNo +
                                  "  Formular:'(" + formula + ")' -> '(" + CreateCurrentFormularText(_parser, formula) +
                                  ") = " + calculationResult.ToString(CultureInfo.InvariantCulture) + "' " +
                                  (double.IsPositiveInfinity(calculationResult)
                                      ? "The result value reaches the Positive Infinity margin."
                                      : "The result value reaches the Negative Infinity margin."));
                }
            }
            catch (Exception e)
            {
                if (e is ArithmeticException)
                {
                    _logbook.Error("Math Error on DALI Group Block '" + DisplayName +
                                   "': SceneNo:" + CurrentSceneNo +
                                   "  Formular:'" + formula + "' " + e.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used only for the warning text: each variable name in the formula is replaced by its
        /// value in invariant format, so "a*2" with a = 3 becomes "3*2".
        /// </summary>
        private static string CreateCurrentFormularText(MathParser mathParser, string formular)
        {
            if (mathParser == null)
                return string.Empty;

            var tempFormula = formular;
            foreach (var kvp in mathParser.LocalVariables)
            {
                tempFormula = tempFormula.Replace(kvp.Key, kvp.Value.ToString(CultureInfo.InvariantCulture));
            }

            return tempFormula;
        }

        /// <summary>
        /// Scenes outside 0 to 15 are ignored. CurrentSceneNo is set first, so the harvesting ID
        /// queued next is the fresh one. An enabled setup sends its formula level as a direct arc
        /// value; otherwise the static DALI scene is recalled. An enabled scene with a formula
        /// error queues only the harvesting ID, yet it is still remembered as the last active
        /// scene.
        /// </summary>
        private void ExecCmdStdGoToScene(int sceneNo, ref List<RuntimeBlock> waitingForBlocks)
        {
            if (sceneNo < 0 || sceneNo >= 16)
            {
                return;
            }  
            
            CurrentSceneNo = sceneNo;

            _commandQueue.Enqueue(DaliGroupBlockActionType.HarvestingId,
                new DaliInstantGroupCommand(_targetGuid,
                    _daylightHarvestingId,
                    DaliInstantGroupCommand.GroupCommandType.StdSetDaylightHarvestingId));

            DaliSceneSetup daliSceneSetup = _sceneSetupList[sceneNo];
            if (daliSceneSetup != null && daliSceneSetup.Enabled)
            {
                double luminance;
                if (!daliSceneSetup.HasFormulaError &&
                    CalculateFormula(daliSceneSetup.Formula, daliSceneSetup.FormulaVariables, ref waitingForBlocks,
                        out luminance))
                {
                    // Calculate common luminance byte.
                    _currentLuminanceValue = luminance;
                    _lastLuminanceValue = _currentLuminanceValue;
                    _currentLuminanceByte = ConvertArcPercentToByteByDimmingCurve(luminance);

                    _commandQueue.Enqueue(DaliGroupBlockActionType.SceneNo,
                        new DaliInstantGroupCommand(_targetGuid,
                            DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue,
                            _currentLuminanceByte,
                            _referenceBallastId,
                            0,
                            _daylightHarvestingId,
                            true));
                }
            }
            else
            {
                ResetCurrentLuminance();

                // Go to static scene (scene no.: 0..15)
                _commandQueue.Enqueue(DaliGroupBlockActionType.SceneNo,
                    new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdGoToScene,
                        (byte)sceneNo, _referenceBallastId, true));
            }

            _lastActiveSceneNo = sceneNo;
        }

        private void ExecCmdSdtOff()
        {
            // Remembers the active scene so that On or ToggleOnOff can go back to it.
            ResetCurrentSceneNo();
            _currentLuminanceValue = 0.0;
            _lastLuminanceValue = _currentLuminanceValue;

            _currentLuminanceByte = 0;

            _commandQueue.Enqueue(DaliGroupBlockActionType.LightLevel,
                new DaliInstantGroupCommand(_targetGuid, DaliInstantGroupCommand.GroupCommandType.StdOff, 0));
        }

        /// <summary>
        /// Copies the new settings into the existing entries in place, up to the shorter list;
        /// extra entries on either side are ignored. The formula variables of enabled scenes are
        /// bound again to this block's ports and properties, and those of disabled scenes are
        /// cleared.
        /// </summary>
        private void UpdateRuntimeDaliSceneSetups(DaliSceneSetupList newSceneSetupList)
        {
            for (int i = 0; i < newSceneSetupList.Count && i < _sceneSetupList.Count; i++)
            {
                DaliSceneSetup newSceneSetup = newSceneSetupList[i];
                DaliSceneSetup sceneSetup = _sceneSetupList[i];

                if (newSceneSetup != null && sceneSetup != null)
                {
                    sceneSetup.Enabled = newSceneSetup.Enabled;
                    sceneSetup.SceneNo = newSceneSetup.SceneNo;
                    sceneSetup.DisplayName = newSceneSetup.DisplayName;
                    sceneSetup.Formula = newSceneSetup.Formula;
                    sceneSetup.RampGradient = newSceneSetup.RampGradient;
                    sceneSetup.ValueControlMode = newSceneSetup.ValueControlMode;

                    if (newSceneSetup.Enabled)
                    {
                        UpdateFormulaVariablesDataPorts(newSceneSetup.FormulaVariables,
                            sceneSetup.FormulaVariables);
                    }
                    else
                    {
                        sceneSetup.FormulaVariables.Clear();
                    }
                }
            }
        }

        private void UpdateCurrentRuntimeDaliSceneSetups()
        {
            // A fresh parser extracts the variable names again from each enabled formula.
            // newSceneSetup only serves to build the name dictionary, which is then bound to this
            // block's ports and properties in the stored setup.
            var mathParser = new MathParser();
            for (int i = 0; i < _sceneSetupList.Count && i < _sceneSetupList.Count; i++)
            {
                DaliSceneSetup sceneSetup = _sceneSetupList[i];
                var newSceneSetup = new DaliSceneSetup();

                if (sceneSetup != null)
                {
                    if (sceneSetup.Enabled)
                    {
                        DaliSceneSetup.FormulaErrorType error;
                        var foundIdentifiers = DaliSceneSetup.ValidateFormulaAndExtractVariables(
                            sceneSetup.Formula, mathParser,
                            out error); // No error will be generated here if there is no problem already during the RunWorkflowChecks().

                        newSceneSetup.SetFormulaVariables(foundIdentifiers);

                       
                        UpdateFormulaVariablesDataPorts(newSceneSetup.FormulaVariables, sceneSetup.FormulaVariables);
                    }
                    else
                    {
                        sceneSetup.FormulaVariables.Clear();
                    }
                }
            }
        }

        private void UpdateFormulaVariablesDataPorts(Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>> sourceVariables, Dictionary<string, Tuple<RuntimeDataPort, RuntimeBlockProperty>> destinationVariables)
        {
            // The destination is rebuilt from scratch. Each name is looked up both as a data port
            // and as a property, and either can be null; CalculateFormula handles both cases.
            destinationVariables.Clear();

            foreach (var sourceKvp in sourceVariables)
            {
                var dataPort = GetRuntimeDataPortByIdentifier(sourceKvp.Key);

                var blockPropertyPort = GetRuntimeBlockPropertyByIdentifier(sourceKvp.Key);

                destinationVariables.Add(sourceKvp.Key, new Tuple<RuntimeDataPort, RuntimeBlockProperty>(dataPort, blockPropertyPort));
            }
        }

        private RuntimeDataPort GetRuntimeDataPortByIdentifier(string identifier)
        {
            // Null when the identifier names no port or a port that is not a data port.
            return GetPort(identifier) as RuntimeDataPort;
        }

        private RuntimeBlockProperty GetRuntimeBlockPropertyByIdentifier(string identifier)
        {
            return GetProperty(identifier);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by every instance of this block type; see GetNewDaylightHarvestingId.
        /// </summary>
        private static uint _lastDaylightHarvestingId;

        private readonly ExternalDaliManager _daliManager;

        /// <summary>
        /// Set by ExecuteInitialPortPropertyCommands so the stored values are replayed only once.
        /// </summary>
        private bool _isInitialzed;

        private string _targetDisplayName = string.Empty;

        private Guid _targetGuid;
        /// <summary>
        /// Guid.Empty when no reference ballast is selected.
        /// </summary>
        private Guid _referenceBallastId;
        private DaliBallastColorType _referenceBallastColorType;
        private DaliBallastDimmingCurveType _referenceBallastDimmingCurve;
        private uint _referenceBallastTemperatureMinKelvin;
        private uint _referenceBallastTemperatureMaxKelvin;
        private uint _currentTargetColorTemperatureKelvin;

        /// <summary>
        /// 0xFF here means no level has been sent yet.
        /// </summary>
        private byte _currentLuminanceByte = 0xFF;
        private readonly DaliGroupBlockActions _commandQueue;
        private readonly DaliSceneSetupList _sceneSetupList;

        /// <summary>
        /// The last colour temperature sent, in mirek; it is compared before sending so repeats are
        /// skipped.
        /// </summary>
        private uint _currentColorTemperatureMirek;
        private int _currentSceneNo;

        /// <summary>
        /// False whenever the group-initialization values must be sent again before queued
        /// commands.
        /// </summary>
        private bool _didInitializeVirtualGroup;

        /// <summary>
        /// Values reported back by the manager, as opposed to the requested hue, saturation and
        /// level below.
        /// </summary>
        private double _currentTargetLuminanceValue;
        private double _currentTargetHueValue;
        private double _currentTargetSaturationValue;

        private double _currentHueValue;
        private double _currentSaturationValue;
        private double _currentLuminanceValue;
        private double _lastLuminanceValue;

        private uint _lastSentColorHslValue;

        /// <summary>
        /// Entries are any integers parsed from the ToggleSceneList property; negatives mean Off.
        /// </summary>
        private readonly List<int> _toggleScenes = new List<int>();

        private readonly MathParser _parser;

        private string _currentStateText;
        private string _currentSceneText;

        /// <summary>
        /// -1 until the first toggle or after the list changes.
        /// </summary>
        private int _toggleSceneIndex;

        /// <summary>
        /// 0 while no scene is active.
        /// </summary>
        private uint _daylightHarvestingId;

        /// <summary>
        /// Scene used by On and ToggleOnOff; -1 when none is remembered.
        /// </summary>
        private int _lastActiveSceneNo;

        /// <summary>
        /// Absolute deadline in microseconds; 0 means no deadline.
        /// </summary>
        private long _notInitializedTimeoutInMicros;

        private BallastInitializationState _initializationState;

        private bool _sendDapcOnlyOnLuminanceChanges;

        #endregion

        /// <summary>
        /// The InitializationState setter compares these values numerically, so their order defines
        /// how far the state can advance.
        /// </summary>
        public enum BallastInitializationState
        {
            None = 0,
            Uninitialized = 1,
            ParticularInitialized = 2,
            AllInitialized = 3
        }
    }
}
