/*
 * Acts as the design-time model of a DALI ballast group block. Its state is a list of 16 scene
 * setups, a set of formula inputs derived from those setups, and a reference ballast chosen from
 * the group's member devices. When the scene setups change, UpdateFormulaVariables diffs the
 * formula variables and adds or removes interchangeable input ports. When the target or the group
 * membership changes, UpdateReferenceBallastsListProperty rebuilds the ballast dropdown.
 * SetReferencedBallastsPropertiesFromSystemDevice copies the color type, dimming curve and
 * temperature range from the chosen ballast's system attributes, and attribute change events keep
 * those copies current.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using DaliSL;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Faders;
using Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

/// <summary>
/// Holds four event subscriptions for its whole lifetime, from the constructor until OnDestroy.
/// </summary>
public sealed class DaliGroupDesignTimeBlock : TargetBasedDesignTimeBlock {
    private readonly ISystemModel _systemModel;
    private readonly ExternalDaliManager _externalDaliManager;
    private readonly WorkflowShowTopologyObserver _topologyObserver;
    private readonly IDesignTimeBlockProperty<DaliDevice> _referenceBallastProperty;
    private readonly IDesignTimeBlockProperty<DaliBallastColorType> _referenceBallastColorTypeProperty;
    private readonly IDesignTimeBlockProperty<DaliBallastDimmingCurveType>
        _referenceBallastDimmingCurveProperty;

    private readonly Int64DesignTimeBlockProperty _referenceBallastTemperatureMinProperty;
    private readonly Int64DesignTimeBlockProperty _referenceBallastTemperatureMaxProperty;

    /// <summary>
    /// Scratch sets refilled on every UpdateFormulaVariables call; they hold only the difference
    /// from the previous run.
    /// </summary>
    private readonly HashSet<string> _newVariables = new();
    private readonly HashSet<string> _obsoleteVariables = new();
    /// <summary>
    /// Holds the variables found by the previous extraction and is compared against the next one.
    /// It is not readonly because each call replaces it with the new set.
    /// </summary>
    private HashSet<string> _allVariables = new();

    internal DaliGroupDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                      IBlockType type,
                                      string targetId,
                                      double posX,
                                      double posY,
                                      Guid tabView,
                                      Guid blockId,
                                      WorkflowShowTopologyObserver topologyObserver,
                                      ISystemModel systemModel,
                                      ExternalDaliManager externalDaliManager,
                                      WorkflowScheduleModes scheduleMode,
                                      Guid scheduleInstance)
        : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0) {
        if (systemModel == null) {
            throw new ArgumentNullException(nameof(systemModel));
        }

        if (externalDaliManager == null) {
            throw new ArgumentNullException(nameof(externalDaliManager));
        }

        if (topologyObserver == null) {
            throw new ArgumentNullException(nameof(topologyObserver));
        }
        _systemModel = systemModel;
        _externalDaliManager = externalDaliManager;
        _topologyObserver = topologyObserver;

        _referenceBallastProperty = GetProperty(DaliGroupBlock.ReferenceBallast);
        // The dropdown offers no empty choice; the code below still assigns null when the group
        // has no ballasts.
        _referenceBallastProperty.CanUnsetValue = false;
        _referenceBallastColorTypeProperty = GetProperty(DaliGroupBlock.RefBallastColorType);
        _referenceBallastDimmingCurveProperty = GetProperty(DaliGroupBlock.RefBallastDimmingCurve);
        _referenceBallastTemperatureMinProperty =
            (Int64DesignTimeBlockProperty)GetProperty(DaliGroupBlock.RefBallastTemperatureMin);
        _referenceBallastTemperatureMaxProperty =
            (Int64DesignTimeBlockProperty)GetProperty(DaliGroupBlock.RefBallastTemperatureMax);

        // generate necessary DaliSceneSetups
        SetPropertyValue(DaliGroupBlock.DaliSceneSetups,
                         DaliSceneSetupList.CreateDefaultDaliSceneSetupList());

        IDesignTimeBlockProperty<DaliSceneSetupList> daliSceneSetups =
            GetProperty(DaliGroupBlock.DaliSceneSetups);
        // After Clear the count is 0, so the loop adds exactly 16 default setups with indexes 0
        // through 15, replacing whatever the default list held.
        if (daliSceneSetups.Value != null) {
            daliSceneSetups.Value.Clear();
            for (int i = daliSceneSetups.Value.Count;
                 i < 16;
                 i++) {
                daliSceneSetups.Value.Add(DaliSceneSetup.CreateDefaultDaliSceneSetup(i));
            }
        }

        // Runs after the scene setups are in place, so the initial input ports match the formulas
        // in the fresh list.
        UpdateFormulaVariables();

        List<DaliDevice> groupMemberBallasts = GetGroupMemberDaliBallasts();
        // The first ballast member becomes the initial reference, or null for an empty group or an
        // empty TargetId.
        _referenceBallastProperty.Value = groupMemberBallasts.Count > 0 ? groupMemberBallasts[0] : null;
        ((DesignTimeBlockProperty<DaliDevice>)_referenceBallastProperty).SetAvailableValues(groupMemberBallasts);

        // Called explicitly because the PropertyChanged handler is attached only afterwards, so
        // the assignment above does not trigger it.
        SetReferencedBallastsPropertiesFromSystemDevice();

        // add event handlers
        _topologyObserver.DeviceNameChanged += HandleTopologyObserverDeviceNameChanged;
        _systemModel.AttributeChanged += HandleSystemModelAttributeChanged;
        _referenceBallastProperty.PropertyChanged += HandleReferenceBallastPropertyOnPropertyChanged;
        _externalDaliManager.DaliGroupMemberChanged +=
            HandleExternalDaliManagerOnDaliGroupMemberChanged;
    }

    /// <summary>
    /// Detaches the same four handlers the constructor attached, so the sources stop calling into a
    /// destroyed block.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();

        // remove event handlers
        _externalDaliManager.DaliGroupMemberChanged -=
            HandleExternalDaliManagerOnDaliGroupMemberChanged;
        _referenceBallastProperty.PropertyChanged -= HandleReferenceBallastPropertyOnPropertyChanged;
        _topologyObserver.DeviceNameChanged -= HandleTopologyObserverDeviceNameChanged;
        _systemModel.AttributeChanged -= HandleSystemModelAttributeChanged;
    }

    protected override void OnPropertyChanged(IDesignTimeBlockProperty property) {
        base.OnPropertyChanged(property);

        // A scene setup edit can add or drop formula variables, so the input ports are recomputed.
        if (property.Descriptor == DaliGroupBlock.DaliSceneSetups) {
            UpdateFormulaVariables();
        } else if (property.Descriptor == TargetBasedBlock.TargetId) {
            // update the list of ballasts that should be shown in the Reference Ballast dropdown
            // TargetId was just changed
            UpdateReferenceBallastsListProperty();
        }
    }

    private void HandleExternalDaliManagerOnDaliGroupMemberChanged(object sender,
                                                                   GroupMemberEventArgs
                                                                       groupMemberEventArgs) {
        UpdateReferenceBallastsListProperty();
    }

    /// <summary>
    /// Resolves each group member through the topology observer's model and keeps only devices of
    /// the DALI ballast type. A non-empty TargetId must be a Guid, or Guid.Parse throws
    /// FormatException.
    /// </summary>
    private List<DaliDevice> GetGroupMemberDaliBallasts() {
        var availableDaliBallasts = new List<DaliDevice>();
        if (_externalDaliManager != null && !string.IsNullOrEmpty(this.TargetId)) {
            HashSet<Guid> memberIds = _externalDaliManager.GetDeviceIdsFromGroup(Guid.Parse(this.TargetId));
            foreach (Guid memberId in memberIds) {
                ISystemDevice systemDevice = _topologyObserver.Model.GetDevice(memberId);
                if (systemDevice != null && systemDevice.Type == DaliBallastType.DaliBallast) {
                    availableDaliBallasts.Add(new DaliDevice(systemDevice.ID, systemDevice.Name));
                }
            }
        }
        return availableDaliBallasts;
    }

    /// <summary>
    /// Rebuilds the dropdown from the group members the system model resolves, skipping ids it
    /// cannot resolve. The current reference survives if it is still a member. Otherwise the first
    /// item is selected, or null when there are none. For example, if the current ballast B leaves
    /// the group {A, B}, the items become [A] and A is selected.
    /// </summary>
    private void UpdateReferenceBallastsListProperty() {
        if (_externalDaliManager != null) {
            if (!string.IsNullOrEmpty(this.TargetId)) {
                HashSet<Guid> memberIds = _externalDaliManager.GetDeviceIdsFromGroup(new Guid(TargetId));
                var items = new List<DaliDevice>();

                // Guid.Empty stands for "no selection" and matches no real member id.
                Guid currentValue = _referenceBallastProperty.Value != null
                    ? _referenceBallastProperty.Value.ID
                    : Guid.Empty;
                bool containsCurrentValue = false;

                foreach (Guid memberId in memberIds) {
                    ISystemDevice systemDevice = _systemModel.GetDevice(memberId);
                    if (systemDevice != null) {
                        items.Add(new DaliDevice(systemDevice.ID, systemDevice.Name));
                        if (systemDevice.ID == currentValue) {
                            containsCurrentValue = true;
                        }
                    }
                }

                ((DesignTimeBlockProperty<DaliDevice>)_referenceBallastProperty).SetAvailableValues(items);
                if (!containsCurrentValue) {
                    if (items.Count == 0) {
                        _referenceBallastProperty.Value = null;
                    }
                    _referenceBallastProperty.Value = items.Count == 0 ? null : items[0];
                }

                // Re-reads the attributes even when the selection is unchanged, because the
                // members may have changed.
                SetReferencedBallastsPropertiesFromSystemDevice();
            } else {
                // set available values to null and select null by default
                ((DesignTimeBlockProperty<DaliDevice>)_referenceBallastProperty).SetAvailableValues(null);
                _referenceBallastProperty.Value = null;
                // as a consequence due to Value == null, the ballast reference properties are set automatically from HandleReferenceBallastPropertyOnPropertyChanged(..)
            }
        }
    }

    private void HandleReferenceBallastPropertyOnPropertyChanged(object sender,
                                                                 DesignTimeBlockPropertyEventArgs
                                                                     designTimeBlockPropertyEventArgs) {
        // the new Value of the ReferenceBallastProperty requires updates of referenced properties
        SetReferencedBallastsPropertiesFromSystemDevice();
    }

    /// <summary>
    /// Reacts only to attribute changes on the ballast that is currently the reference. Each guard
    /// returns early for unrelated events. The attribute identifier selects which of the four
    /// mirrored properties receives the new value.
    /// </summary>
    private void HandleSystemModelAttributeChanged(object sender, AttributeEventArgs e) {
        if (e?.Attribute?.Owner == null) {
            return;
        }

        if (e.Attribute.Owner.Type != DaliBallastType.DaliBallast) {
            return;
        }

        if (_referenceBallastProperty?.Value == null) {
            return;
        }

        if (_referenceBallastProperty.Value.ID != e.Attribute.Owner.ID) {
            return;
        }

        if (e.Attribute.Descriptor.Identifier ==
            DaliBallastType.AttributeColorType.Identifier) {
            _referenceBallastColorTypeProperty.SetValue((DaliBallastColorType)e.Attribute.GetValue());
        } else if (e.Attribute.Descriptor.Identifier ==
                   DaliBallastType.AttributeDimmingCurve.Identifier) {
            _referenceBallastDimmingCurveProperty.Value =
                (DaliBallastDimmingCurveType)e.Attribute.GetValue();
        } else if (e.Attribute.Descriptor.Identifier ==
                   DaliBallastType.AttributeColorTemperatureMin.Identifier) {
            // Convert.ToInt64 accepts any numeric attribute value type and throws if the value is
            // not convertible.
            _referenceBallastTemperatureMinProperty.Value = Convert.ToInt64(e.Attribute.GetValue());
        } else if (e.Attribute.Descriptor.Identifier ==
                   DaliBallastType.AttributeColorTemperatureMax.Identifier) {
            _referenceBallastTemperatureMaxProperty.Value = Convert.ToInt64(e.Attribute.GetValue());
        }
    }

    /// <summary>
    /// Acts only when the renamed device is the current reference and also appears in the dropdown
    /// items. It then replaces the selected value with a renamed copy and renames the matching item
    /// in place.
    /// </summary>
    private void HandleTopologyObserverDeviceNameChanged(
        object sender,
        DeviceNameChangedEventArgs e) {
        var daliDevice = (DaliDevice)_referenceBallastProperty.GetValue();
        Guid readGuid = daliDevice?.ID ?? Guid.Empty;
        if (readGuid == e.Id) {
            var availableValues = _referenceBallastProperty.AvailableValues;
            foreach (DaliDevice value in availableValues) {
                if (value.ID == readGuid) {
                    // force UI update
                    _referenceBallastProperty.SetValue(null);
                    _referenceBallastProperty.SetValue(new DaliDevice(e.Id, e.Name));

                    // update also the available values items (prevents re-build of dropdown items list)
                    value.Name = e.Name;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the four reference attributes from the system device when the reference resolves to
    /// a DALI ballast. In every other case, including a null reference or an unknown id, it falls
    /// back to the defaults below. The cast and Convert calls assume FindAttribute returns each
    /// attribute for a ballast.
    /// </summary>
    private void SetReferencedBallastsPropertiesFromSystemDevice() {
        ISystemDevice systemDevice = null;
        DaliDevice daliDevice = _referenceBallastProperty.Value;
        if (daliDevice != null) {
            systemDevice = _systemModel.GetDevice(daliDevice.ID);
        }

        if (systemDevice != null && systemDevice.Type == DaliBallastType.DaliBallast) {
            IAttributeAccessorBase attribute =
                systemDevice.FindAttribute(DaliBallastType.AttributeColorType.Identifier);
            _referenceBallastColorTypeProperty.Value = (DaliBallastColorType)attribute.GetValue();

            attribute = systemDevice.FindAttribute(DaliBallastType.AttributeDimmingCurve.Identifier);
            _referenceBallastDimmingCurveProperty.Value =
                (DaliBallastDimmingCurveType)attribute.GetValue();

            attribute = systemDevice.FindAttribute(DaliBallastType.AttributeColorTemperatureMin
                .Identifier);
            _referenceBallastTemperatureMinProperty.Value = Convert.ToInt64(attribute.GetValue());

            attribute = systemDevice.FindAttribute(DaliBallastType.AttributeColorTemperatureMax
                .Identifier);
            _referenceBallastTemperatureMaxProperty.Value = Convert.ToInt64(attribute.GetValue());
        } else {
            _referenceBallastColorTypeProperty.Value = 0;
            _referenceBallastDimmingCurveProperty.Value = 0;
            _referenceBallastTemperatureMinProperty.Value = 2000L;
            _referenceBallastTemperatureMaxProperty.Value = 20000L;
        }
    }

    /// <summary>
    /// Diffs the freshly extracted variables against the previous set. For example, previous {a, b}
    /// and new {b, c} give new {c} and obsolete {a}. Only c gains an input, and only a loses one.
    /// </summary>
    private void UpdateFormulaVariables() {
        _newVariables.Clear();
        _obsoleteVariables.Clear();

        IDesignTimeBlockProperty<DaliSceneSetupList> daliSceneSetups =
            GetProperty(DaliGroupBlock.DaliSceneSetups);

        HashSet<string> newAllVariables =
            DaliSceneSetupList.ValidateFormulasAndExtractVariables(daliSceneSetups?.Value);

        foreach (string intVar in newAllVariables) {
            if (!_allVariables.Contains(intVar)) {
                _newVariables.Add(intVar);
            }
        }

        foreach (string existingVar in _allVariables) {
            if (!newAllVariables.Contains(existingVar)) {
                _obsoleteVariables.Add(existingVar);
            }
        }

        _allVariables = newAllVariables;

        CreateInputs(_obsoleteVariables, _newVariables);
    }

    /// <summary>
    /// Removes every input whose identifier matches an obsolete variable. It then adds one input
    /// per new variable: a double-valued input port with unqueued values, paired with a design-time
    /// property that defaults to 0.0 and is grouped under "Input".
    /// </summary>
    private void CreateInputs(HashSet<string> obsoleteVariables, HashSet<string> newVariables) {
        var removableInputs = new List<IDesignTimeInterchangeableInput>();
        foreach (string obsoleteVariable in obsoleteVariables) {
            for (var i = 0; i < InterchangeableInputs.Count; i++) {
                IDesignTimeInterchangeableInput inputParameter = InterchangeableInputs[i];
                if (inputParameter.Identifier == obsoleteVariable) {
                    removableInputs.Add(inputParameter);
                }
            }
        }

        // remove obsolete variables
        RemoveInterchangeableInputs(removableInputs);

        // add new variables
        var inputAdditions = new List<InterchangeableInputDescriptor>();
        foreach (string newVariable in newVariables) {
            var doublePortDesc = new DoublePortDescriptor(newVariable, newVariable,
                    PortDirection.In, AllowedPortModes.Both, null, 1, 1);
            doublePortDesc.AddAttributes(new PortInputValuesUnqueuedAttribute());
            inputAdditions.Add(new InterchangeableInputDescriptor(doublePortDesc,
                new DoubleBlockPropertyDescriptor(newVariable, newVariable, 0.0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", null,
                    Int64DataType.Instance),
                InterchangeableInputType.Port));
        }

        AddInterchangeableInputs(CreateDesignTimeInterchangableInputs(inputAdditions));
    }
}
