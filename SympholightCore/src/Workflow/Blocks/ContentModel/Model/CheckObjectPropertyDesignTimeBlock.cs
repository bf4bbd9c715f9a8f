/*
 * Builds the design-time form of the check property block, whose inputs change with the chosen
 * content object and the chosen property of that object. Choosing an object moves the event
 * subscriptions to that object's owner and fills a target property selector with the object's
 * runtime properties. Choosing a target property derives the comparand descriptors and whether the
 * property is numeric. Both paths end in EnsureInterchangableComparand, which rebuilds the block's
 * properties and ports from the constructor's default snapshots plus the current comparand state.
 * Owner events clear the object when it is removed or released, which re-enters the same handler
 * and resets the block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Base.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
  /// <summary>
  /// Represents the design time t-block of the check content object block.<br />
  /// Inherits the <see cref="EventTriggeredDesignTimeBlock"/>
  /// </summary>
  internal sealed class CheckObjectPropertyDesignTimeBlock : EventTriggeredDesignTimeBlock
  {
    /// <summary>
    /// The selected content object, or null. While it is set, this block is subscribed to three
    /// events of its Owner, so every place that replaces it must unsubscribe first.
    /// </summary>
    private DesignTimeContentObject _contentObject;

    /// <summary>
    /// The "Target Property" selector. It is null while no object is chosen, and it is recreated
    /// whenever the object changes, so the reference check in OnPropertyChanged only matches the
    /// current instance.
    /// </summary>
    private ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> _targetProperty;
    /// <summary>
    /// The comparand descriptors for the chosen target property, both using the Comparand
    /// identifier. Either, both or neither may be null, and EnsureInterchangableComparand picks its
    /// layout from that combination.
    /// </summary>
    private BlockPropertyDescriptor _comparandBlockPropertyDescriptor;
    private DataPortDescriptor _comparandDataPortDescriptor;
    /// <summary>
    /// True only when the comparand's data type is numeric; it decides whether the compare operator
    /// property is shown.
    /// </summary>
    private bool _isComparable;

    /// <summary>
    /// Base lists that every rebuild starts from. Rebuilds append the target, operator and
    /// comparand entries to copies of these lists, so the lists themselves never hold those
    /// entries.
    /// </summary>
    private readonly List<IDesignTimePort> _defaultPorts = new List<IDesignTimePort>();
    private readonly List<IDesignTimeBlockProperty> _defaultProperties = new List<IDesignTimeBlockProperty>();

    /// <summary>
    /// Initializes a new instance of <see cref="CheckObjectPropertyDesignTimeBlock"/>.
    /// </summary>
    /// <param name="owner">The design time workflow model which owns the new design time block.</param>
    /// <param name="posX">The x-coordinate of the position of the new design time block in the design time workflow model.</param>
    /// <param name="posY">The y-coordinate of the position of the new design time block in the design time workflow model.</param>
    /// <param name="tabView">The view identifier of the tab view the new block is currently visible on.</param>
    /// <param name="blockId">The block id of the new design time block.</param>
    /// <param name="scheduleMode">The schedule mode of the new design time block.</param>
    /// <param name="scheduleInstance">The schedule instance of the new design time block.</param>
    public CheckObjectPropertyDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
      : base(owner, CheckObjectPropertyBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, CheckObjectPropertyBlock.RunPortDisplayName)
    {
      // Snapshots the ports and properties that exist once the base constructor has run, before
      // any object-dependent entries are added.
      _defaultPorts.AddRange(Ports);
      _defaultProperties.AddRange(Properties);
    }

    /// <summary>
    /// Fired when the current block is permanently destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      // Detaches from the owner of the selected object so its events no longer reach a destroyed
      // block.
      if (_contentObject != null)
      {
        _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
        _contentObject.Owner.PropertyChanged -= HandleDesignTimeContentPropertyChanged;
        _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
      }
    }

    /// <summary>
    /// Fired when the value of a static property of the current block has changed.
    /// </summary>
    /// <param name="property">The changed property.</param>
    protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
    {
      // The Object property matches by descriptor, while the target selector below matches by
      // instance, because the selector is rebuilt with a new descriptor each time.
      if (ReferenceEquals(property.Descriptor, CheckObjectPropertyBlock.PropertyObject))
      {
        // Unsubscribes from the previous owner before replacing the object, so two owners never
        // feed this block at once.
        if (_contentObject != null)
        {
          _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
          _contentObject.Owner.PropertyChanged -= HandleDesignTimeContentPropertyChanged;
          _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
        }

        _contentObject = ((ContentObjectDesignTimeBlockProperty)property).Value;

        if (_contentObject != null)
        {
          _contentObject.Owner.ReleaseSuggested += HandleDesignTimeContentReleaseSuggested;
          _contentObject.Owner.PropertyChanged += HandleDesignTimeContentPropertyChanged;
          _contentObject.Owner.ElementsChanged += HandleDesignTimeContentElementsChanged;

          TargetDisplayName = _contentObject.ToString();
        }

        // With no object, all comparand state is dropped and only the default properties remain.
        if (_contentObject == null)
        {
          _targetProperty = null;
          _comparandBlockPropertyDescriptor = null;
          _comparandDataPortDescriptor = null;
          _isComparable = false;

          IDesignTimeBlockProperty[] properties = _defaultProperties.ToArray();
          SetProperties(properties);
          TargetDisplayName = string.Empty;
        }
        else
        {
          // The previous selection is read before the properties are replaced, so it can become
          // the new selector's default. If the new class has no usable property with that Id, the
          // selection stays but no comparand is set.
          StringDescriptionPair targetPropertyValue = GetTargetPropertyValue();
          _comparandBlockPropertyDescriptor = null;
          _comparandDataPortDescriptor = null;
          _isComparable = false;
          List<StringDescriptionPair> availableProperties = new List<StringDescriptionPair>();
          // Walks the class's inherited properties. Each runtime property that can be expressed as
          // a block property, as a data port, or as both becomes a choice.
          for (int index = 0; index < _contentObject.Type.ContentClass.InheritedProperties.Count; index++)
          {
            ContentObjectPropertyDescriptor propertyDescriptor = _contentObject.Type.ContentClass.InheritedProperties[index];
            // Only runtime properties can be compared when the workflow runs, so design-only
            // properties are not offered.
            if (!propertyDescriptor.IsRuntimeProperty)
              continue;

            // Both converters may return null for types they cannot represent; a property is
            // dropped only when both do.
            BlockPropertyDescriptor blockPropertyDescriptor = ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(propertyDescriptor,
                                                                                                                                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                                                                                                                    CheckObjectPropertyBlock.PropertyIdentifierComparand,
                                                                                                                                    CheckObjectPropertyBlock.PropertyIdentifierComparand);

            DataPortDescriptor dataPortDescriptor = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(propertyDescriptor,
                                                                                                                 PortDirection.In,
                                                                                                                 AllowedPortModes.Both,
                                                                                                                 CheckObjectPropertyBlock.PropertyIdentifierComparand,
                                                                                                                 CheckObjectPropertyBlock.PropertyIdentifierComparand);

            if (blockPropertyDescriptor == null && dataPortDescriptor == null)
              continue;


            availableProperties.Add(new StringDescriptionPair(propertyDescriptor.Identifier, propertyDescriptor.DisplayName));

            // The block property's type is preferred; the port's type is used only when no block
            // property could be made.
            var dataType = blockPropertyDescriptor != null ? blockPropertyDescriptor.Type : dataPortDescriptor.DataType;
            if (targetPropertyValue != null && propertyDescriptor.Identifier == targetPropertyValue.Id)
            {
              _comparandBlockPropertyDescriptor = blockPropertyDescriptor;
              _comparandDataPortDescriptor = dataPortDescriptor;
              // The operator is offered only for numeric types, for example a numeric property
              // gets the operator while a text property is checked for equality only.
              _isComparable = dataType.IsNumericType;
            }
          }

          List<IDesignTimeBlockProperty> newProperties = new List<IDesignTimeBlockProperty>();
          newProperties.AddRange(_defaultProperties);

          StringDescriptionPairBlockPropertyDescriptor targetPropertyDescriptor = new StringDescriptionPairBlockPropertyDescriptor(CheckObjectPropertyBlock.PropertyIdentifierTargetObject,
                                                                                                                                    "Target Property",
                                                                                                                                    targetPropertyValue,
                                                                                                                                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                                                                                                                    "Select the object property to check.",
                                                                                                                                    "Target Settings");

          // CreateDesignTimeProperties returns a list, and this descriptor yields exactly the one
          // selector property.
          _targetProperty = (ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)CreateDesignTimeProperties(targetPropertyDescriptor)[0];
          _targetProperty.SetAvailableValues(availableProperties);
          newProperties.Add(_targetProperty);

          // Installs defaults plus the selector right away; EnsureInterchangableComparand then
          // rebuilds again to add the operator and comparand.
          SetProperties(newProperties);
        }

        EnsureInterchangableComparand();
      }
      else if (ReferenceEquals(property, _targetProperty))
      {
        // Reads the object from the property rather than from _contentObject, and fills in a
        // missing Id from the display name before looking up the property by Id.
        var contentObject = GetPropertyValue(CheckObjectPropertyBlock.PropertyObject);
        UpdateTargetProperty(contentObject, ref _targetProperty);
        // With no object or no selected value, runtimeProperty is null and the else branch clears
        // the comparand.
        var runtimeProperty = contentObject?.Type.ContentClass.GetPropertyDescriptionByIdentifier(_targetProperty.Value?.Id);
        if (runtimeProperty != null && runtimeProperty.IsRuntimeProperty)
        {
          var blockPropertyDescriptor = ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(runtimeProperty,
                                                                                                              WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                                                                                              CheckObjectPropertyBlock.PropertyIdentifierComparand,
                                                                                                              CheckObjectPropertyBlock.PropertyIdentifierComparand);

          var dataPortDescriptor = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(runtimeProperty,
                                                                                                PortDirection.In,
                                                                                                AllowedPortModes.Both,
                                                                                                CheckObjectPropertyBlock.PropertyIdentifierComparand,
                                                                                                CheckObjectPropertyBlock.PropertyIdentifierComparand);

          if (dataPortDescriptor != null || blockPropertyDescriptor != null)
          {
            var dataType = blockPropertyDescriptor != null ? blockPropertyDescriptor.Type : dataPortDescriptor.DataType;
            _comparandBlockPropertyDescriptor = blockPropertyDescriptor;
            _comparandDataPortDescriptor = dataPortDescriptor;
            // Same rule as the object loop: numeric types get the compare operator.
            _isComparable = dataType.IsNumericType;
          }
        }
        else
        {
          _comparandBlockPropertyDescriptor = null;
          _comparandDataPortDescriptor = null;
          _isComparable = false;
        }

        EnsureInterchangableComparand();
      }

      base.OnPropertyChanged(property);

      if (ReferenceEquals(property.Descriptor, EventTriggeredBlock.IsEventBased))
      {
        // Keeps _defaultPorts in step with the run event port, so later SetPorts(_defaultPorts)
        // calls in EnsureInterchangableComparand neither drop it nor bring it back.
        var isEventBased = ((IDesignTimeBlockProperty<bool>)property).Value;
        if (isEventBased)
        {
          // The Exists check stops the port from being added twice when the flag is set to true
          // again.
          if (!_defaultPorts.Exists(x => ReferenceEquals(x.PortDescriptor, EventTriggeredBlock.RunEvent)))
          {
            _defaultPorts.Add(GetPort(EventTriggeredBlock.RunEvent));
          }
        }
        else
        {
          _defaultPorts.RemoveAll(x => ReferenceEquals(x.PortDescriptor, EventTriggeredBlock.RunEvent));
        }
      }
    }

    /// <summary>
    /// Finds the selector by identifier among the current properties and returns its value; it
    /// returns null when no selector exists yet, for example when the first object is chosen.
    /// </summary>
    private StringDescriptionPair GetTargetPropertyValue()
    {
      foreach (var property in Properties)
      {
        if (property.Descriptor.Identifier == CheckObjectPropertyBlock.PropertyIdentifierTargetObject)
        {
          return ((ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)property).Value;
        }
      }

      return null;
    }

    /// <summary>
    /// The owner raises this for changes on any of its objects; only a change to the identifier or
    /// display name of the selected object refreshes the shown target name.
    /// </summary>
    private void HandleDesignTimeContentPropertyChanged(object sender, DesignTimePropertyEventArgs e)
    {
      if (e.Property != null)
      {
        if (ReferenceEquals(e.Property, e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyIdentifier))
          || ReferenceEquals(e.Property, e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyDisplayName)))
        {
          if (ReferenceEquals(e.Property.OwnerObject, _contentObject))
          {
            TargetDisplayName = _contentObject.ToString();
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds properties in this order: defaults, selector, operator if numeric. Ports depend on
    /// the comparand: with both descriptors the comparand becomes an interchangeable input starting
    /// as a port; with only a port, that port is placed before the default ports; with only a
    /// property, it is appended to the properties; with neither, only the default ports remain.
    /// </summary>
    private void EnsureInterchangableComparand()
    {
      List<IDesignTimeBlockProperty> newProperties = new List<IDesignTimeBlockProperty>();
      newProperties.AddRange(_defaultProperties);

      if (_targetProperty != null)
      {
        newProperties.Add(_targetProperty);
      }

      if (_isComparable)
      {
        newProperties.AddRange(CreateDesignTimeProperties(CheckObjectPropertyBlock.PropertyCompareOperator));
      }

      if (_comparandBlockPropertyDescriptor != null && _comparandDataPortDescriptor != null)
      {
        SetPorts(_defaultPorts);
        SetInterchangeableInputs(CreateDesignTimeInterchangableInputs(new InterchangeableInputDescriptor(_comparandDataPortDescriptor, _comparandBlockPropertyDescriptor, InterchangeableInputType.Port)));
      }
      else if (_comparandDataPortDescriptor != null)
      {
        var newPorts = new List<IDesignTimePort>();
        newPorts.AddRange(CreateDesignTimePorts(_comparandDataPortDescriptor));
        newPorts.AddRange(_defaultPorts);
        SetPorts(newPorts);
        SetInterchangeableInputs(new List<IDesignTimeInterchangeableInput>());
      }
      else if (_comparandBlockPropertyDescriptor != null)
      {
        newProperties.AddRange(CreateDesignTimeProperties(_comparandBlockPropertyDescriptor));
        SetPorts(_defaultPorts);
        SetInterchangeableInputs(new List<IDesignTimeInterchangeableInput>());
      }
      else
      {
        SetPorts(_defaultPorts);
        SetInterchangeableInputs(new List<IDesignTimeInterchangeableInput>());
      }

      // Properties are set last because the only-property case adds to newProperties inside the
      // branches above.
      SetProperties(newProperties);
    }

    /// <summary>
    /// When the selected object is among the removed items, clearing the Object property runs
    /// OnPropertyChanged, which unsubscribes and resets the block.
    /// </summary>
    private void HandleDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_contentObject != null &&
          e.OldItems != null &&
          e.OldItems.Contains(_contentObject))
      {
        SetPropertyValue(CheckObjectPropertyBlock.PropertyObject, null);
      }
    }

    /// <summary>
    /// A release request for the selected object clears the block the same way as a removal.
    /// </summary>
    private void HandleDesignTimeContentReleaseSuggested(object sender, ValueEventArgs<DesignTimeContentObject> e)
    {
      if (ReferenceEquals(e.Value, _contentObject))
      {
        SetPropertyValue(CheckObjectPropertyBlock.PropertyObject, null);
      }
    }

    /// <summary>
    /// Repairs selections saved with only a display name: when the Id is null or empty, it looks up
    /// the class property by the selection's Name and writes its Identifier into the existing pair
    /// object. An unknown name leaves the Id empty.
    /// </summary>
    private static void UpdateTargetProperty(DesignTimeContentObject contentObject, ref ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> targetProperty)
    {
      var temp = targetProperty.Value;
      if (temp != null
          && string.IsNullOrEmpty(temp.Id))
      {
        var contentProperty = contentObject?.Type.ContentClass.GetPropertyDescriptionByDisplayName(temp.Name);
        if (contentProperty != null)
        {
          temp.Id = contentProperty.Identifier;
        }
      }
    }
  }
}
