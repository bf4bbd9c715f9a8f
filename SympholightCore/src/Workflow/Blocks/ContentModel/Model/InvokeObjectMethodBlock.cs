/*
 * Describes a workflow block that calls a method on a content object, and builds its design-time
 * form. The static class holds the fixed parts: an object property and a "Call" event port. The
 * design-time block listens to the chosen object's owner. Whenever the object changes, it rebuilds
 * a "Target Method" property that lists the inherited methods whose arguments can all be turned
 * into descriptors. Selecting a method fills two parallel lists, and
 * EnsureParameterPortsAndProperties turns them into the block's inputs, ports and properties.
 */
using Torverex.Content.Model;
using Torverex.Contracts;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
  using System;
  using System.Collections.Generic;
  using Torverex.Contracts.Internal.Common;
  using SympholightCore.Workflow.Model;
  using SympholightCore.Workflow.Model.DataTypes;
  using SympholightCore.Workflow.Model.Descriptors;

  /// <summary>
  /// Shared, fixed description of the block type, read by both the design-time block and its
  /// factory.
  /// </summary>
  internal static class InvokeObjectMethodBlock
  {
    /// <summary>
    /// Identifier of the "Target Method" string property that the design-time block creates itself
    /// once an object is set.
    /// </summary>
    public const string PropertyIdentifierTargetMethod = "TargetMethod";
    public const string PortIdentifierReturnValue = "ReturnValue";

    public static readonly IBlockType Type;
    public static readonly ContentObjectBlockPropertyDescriptor PropertyObject;
    public static readonly EventInPortDescriptor PortInvokeMethod;

    /// <summary>
    /// Static fields are assigned in this order because Type's arrays capture PortInvokeMethod and
    /// PropertyObject at construction; building Type first would put nulls into them.
    /// </summary>
    static InvokeObjectMethodBlock()
    {
      PropertyObject =
        new ContentObjectBlockPropertyDescriptor(
          "Object", "Object", ContentObjectDataTypeProvider.UnfilteredType,
          WorkflowPropertyAccess.DesignTimeRuntimeReadable,
          "The object to call the method at.", "Target Settings");
      // The port's Postfix is later set to the selected method name and cleared when no method is
      // selected.
      PortInvokeMethod = new EventInPortDescriptor("InvokeMethod", "Call", null);
      // Type lists only the object property and the call port; method-specific properties and
      // ports are added per block instance at design time.
      Type =
        new BlockType(
          "InvokeObjectMethod", "Call Method", false,
          new IPortDescriptor[] { PortInvokeMethod },
          new BlockPropertyDescriptor[] { PropertyObject }, null);
    }
  }

  /// <summary>
  /// Keeps Properties[0] as the object property, Properties[1] as the target method when one
  /// exists, and Ports[0] as the call port; the rebuilding code below relies on these positions.
  /// </summary>
  internal sealed class InvokeObjectMethodDesignTimeBlock : DesignTimeBlock
  {
    public InvokeObjectMethodDesignTimeBlock(
      IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode,
      Guid scheduleInstance) :
      base(owner, InvokeObjectMethodBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
    {
    }

    /// <summary>
    /// Detaches from the current object's owner so the destroyed block stops reacting to its
    /// release, property and element events.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();
      if (_contentObject != null)
      {
        _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
        _contentObject.Owner.PropertyChanged -=
          HandleDesignTimeContentPropertyChanged;
        _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
      }
    }

    /// <summary>
    /// Two cases: a new object rebuilds the method list, and a new method selection rebuilds the
    /// parameter descriptors. Both end by materialising the descriptors.
    /// </summary>
    protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
    {
      if (property.Descriptor == InvokeObjectMethodBlock.PropertyObject)
      {
        // The old owner's handlers are removed before the field is replaced; otherwise they would
        // stay attached, and reselecting the same owner would subscribe twice.
        if (_contentObject != null)
        {
          _contentObject.Owner.ReleaseSuggested -= HandleDesignTimeContentReleaseSuggested;
          _contentObject.Owner.PropertyChanged -=
            HandleDesignTimeContentPropertyChanged;
          _contentObject.Owner.ElementsChanged -= HandleDesignTimeContentElementsChanged;
        }
        _contentObject = ((ContentObjectDesignTimeBlockProperty)property).Value;
        // Cleared first; it is set again only if the previously selected method is still found on
        // the new object.
        GetPort(InvokeObjectMethodBlock.PortInvokeMethod).Postfix = string.Empty;
        if (_contentObject != null)
        {
          _contentObject.Owner.ReleaseSuggested += HandleDesignTimeContentReleaseSuggested;
          _contentObject.Owner.PropertyChanged +=
            HandleDesignTimeContentPropertyChanged;
          _contentObject.Owner.ElementsChanged += HandleDesignTimeContentElementsChanged;
          TargetDisplayName = _contentObject.ToString();
        }
        // Without an object there is nothing to call, so the block drops the target method
        // property and keeps only the object property.
        if (_contentObject == null)
        {
          _targetMethod = null;
          _parameterBlockPropertyDescriptors.Clear();
          _parameterDataPortDescriptors.Clear();
          SetProperties(new IDesignTimeBlockProperty[] { Properties[0] });
          TargetDisplayName = string.Empty;
        }
        else
        {
          _parameterBlockPropertyDescriptors.Clear();
          _parameterDataPortDescriptors.Clear();
          // The previous selection is kept as the new property's default. For example, if "Open"
          // was selected and the new object's class also has a convertible "Open", the postfix and
          // parameters for "Open" are restored at once. Otherwise the name remains, but no
          // parameters are built.
          string oldTargetMethodName = null;
          if (Properties.Count > 1)
          {
            oldTargetMethodName = ((StringDesignTimeBlockProperty)Properties[1]).Value;
          }
          List<string> methodNames = new List<string>();
          List<BlockPropertyDescriptor> allProperties = new List<BlockPropertyDescriptor>();
          List<DataPortDescriptor> allPorts = new List<DataPortDescriptor>();
          // allProperties and allPorts are scratch lists, cleared for each method, so a method's
          // descriptors are copied only when it matches the old selection.
          for (int i = 0; i < _contentObject.Type.ContentClass.InheritedMethods.Count; i++)
          {
            ContentObjectMethodDescriptor method = _contentObject.Type.ContentClass.InheritedMethods[i];
            bool complete = true;
            allProperties.Clear();
            allPorts.Clear();
            for (int j = 0; j < method.Arguments.Count; j++)
            {
              ContentObjectMethodArgument arg = method.Arguments[j];
              // One argument that cannot be converted excludes the whole method from the
              // selectable names.
              if (
                !CreateInterchangableDescriptors(
                  allProperties, allPorts, arg.Type, arg.Name, arg.Direction, arg.Description))
              {
                complete = false;
                break;
              }
            }
            if (complete)
            {
              methodNames.Add(method.Name);
              // Parameters are copied only for the method matching the old selection; this branch
              // also adds the return value, like selecting a method below.
              if (method.Name == oldTargetMethodName)
              {
                GetPort(InvokeObjectMethodBlock.PortInvokeMethod).Postfix = method.Name;
                _parameterBlockPropertyDescriptors.AddRange(allProperties);
                _parameterDataPortDescriptors.AddRange(allPorts);
                if (method.ReturnType != null)
                {
                  CreateInterchangableDescriptors(
                    _parameterBlockPropertyDescriptors, _parameterDataPortDescriptors, method.ReturnType,
                    "ReturnValue", ContentObjectMethodArgumentDirection.Out, "Return Value");
                }
              }
            }
          }

          // A fresh target method property is created for each object change, so its available
          // values always reflect the current object's class.
          List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty> { Properties[0] };
          StringBlockPropertyDescriptor methodProperty =
            new StringBlockPropertyDescriptor(
              InvokeObjectMethodBlock.PropertyIdentifierTargetMethod,
              "Target Method", oldTargetMethodName,
              WorkflowPropertyAccess.DesignTimeRuntimeReadable,
              "Select the object method to call.", "Target Settings", Array.Empty<IBlockDataType>());
          _targetMethod =
            (StringDesignTimeBlockProperty)
            CreateDesignTimeProperties(new BlockPropertyDescriptor[] { methodProperty })[0];
          // Limits the choices to the methods that passed the argument check above.
          _targetMethod.SetAvailableValues(methodNames);
          properties.Add(_targetMethod);
          SetProperties(properties);
        }
        // Turns whatever descriptors were collected, possibly none, into actual ports and
        // properties.
        EnsureParameterPortsAndProperties();
      }
      else if (property == _targetMethod)
      {
        // The object is read back through the property value here, not through _contentObject.
        DesignTimeContentObject contentObject =
          GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(
            InvokeObjectMethodBlock.PropertyObject);
        // Null when no object is set or when the class has no method with the selected name; the
        // else branch then only clears the postfix.
        ContentObjectMethodDescriptor method =
          (contentObject != null)
            ? contentObject.Type.ContentClass.GetMethodDescriptionByName(_targetMethod.Value)
            : null;
        _parameterBlockPropertyDescriptors.Clear();
        _parameterDataPortDescriptors.Clear();
        if (method != null)
        {
          GetPort(InvokeObjectMethodBlock.PortInvokeMethod).Postfix = method.Name;
          for (int j = 0; j < method.Arguments.Count; j++)
          {
            ContentObjectMethodArgument arg = method.Arguments[j];
            // A failing argument clears every argument descriptor and stops the loop. The
            // return-value port below is still added, because that check does not depend on the
            // loop.
            if (
              !CreateInterchangableDescriptors(
                _parameterBlockPropertyDescriptors, _parameterDataPortDescriptors, arg.Type, arg.Name,
                arg.Direction, arg.Description))
            {
              _parameterBlockPropertyDescriptors.Clear();
              _parameterDataPortDescriptors.Clear();
              break;
            }
          }

          if (method.ReturnType != null)
          {
            CreateInterchangableDescriptors(
              _parameterBlockPropertyDescriptors, _parameterDataPortDescriptors, method.ReturnType,
              "ReturnValue", ContentObjectMethodArgumentDirection.Out, "Return Value");
          }
        }
        else
        {
          GetPort(InvokeObjectMethodBlock.PortInvokeMethod).Postfix = string.Empty;
        }
        EnsureParameterPortsAndProperties();
      }
    }

    /// <summary>
    /// Appends to both lists in lockstep, so index i in one matches index i in the other, and a
    /// null entry marks the missing side. In adds a property and an in port under the argument
    /// name. Out adds null and an out port named name+"Out". InOut adds both of those entries. For
    /// example, InOut "count" gives (property "count", port "count") followed by (null, port
    /// "countOut"). Returns false, appending nothing, when no descriptor could be built or the
    /// direction is unknown.
    /// </summary>
    private static bool CreateInterchangableDescriptors(
      List<BlockPropertyDescriptor> propertyDescriptors, List<DataPortDescriptor> portDescriptors,
      ContentObjectPropertyType sourceType, string sourceName, ContentObjectMethodArgumentDirection direction,
      string description)
    {
      BlockPropertyDescriptor propertyDescriptor;
      DataPortDescriptor portDescriptor;
      switch (direction)
      {
        case ContentObjectMethodArgumentDirection.In:
          propertyDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(
              sourceType, sourceName, sourceName, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description,
              "Parameter " + sourceName);
          portDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(
              sourceType, sourceName, sourceName, PortDirection.In, AllowedPortModes.Active,
              "Parameter " + sourceName);
          // For In, one descriptor alone is enough; the null half is still appended and handled by
          // EnsureParameterPortsAndProperties.
          if (propertyDescriptor == null && portDescriptor == null)
          {
            return false;
          }
          propertyDescriptors.Add(propertyDescriptor);
          portDescriptors.Add(portDescriptor);
          break;
        case ContentObjectMethodArgumentDirection.Out:
          portDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(
              sourceType, sourceName + "Out", sourceName,
              PortDirection.Out, AllowedPortModes.Active, "Parameter " + sourceName);
          if (portDescriptor == null)
          {
            return false;
          }
          propertyDescriptors.Add(null);
          portDescriptors.Add(portDescriptor);
          break;
        case ContentObjectMethodArgumentDirection.InOut:
          propertyDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowBlockPropertyDescriptor(
              sourceType, sourceName, sourceName + " In", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
              description, "In Parameter " + sourceName);
          portDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(
              sourceType, sourceName, sourceName + " In", PortDirection.In, AllowedPortModes.Active,
              "In Parameter " + sourceName);
          DataPortDescriptor portOutDescriptor =
            ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(
              sourceType, sourceName + "Out",
              sourceName + " Out", PortDirection.Out, AllowedPortModes.Active, "Out Parameter " + sourceName);
          if (propertyDescriptor == null && portDescriptor == null && portOutDescriptor == null)
          {
            return false;
          }
          propertyDescriptors.Add(propertyDescriptor);
          portDescriptors.Add(portDescriptor);
          propertyDescriptors.Add(null);
          portDescriptors.Add(portOutDescriptor);
          break;
        default:
          return false;
      }
      return true;
    }

    /// <summary>
    /// Rebuilds the block's dynamic parts from scratch on each call. The object property and call
    /// port are always kept, followed by the target method if present. Each descriptor pair then
    /// becomes an interchangeable input when both sides exist, a plain port when only the port
    /// exists, or a plain property when only the property exists. A pair with both sides null
    /// produces nothing.
    /// </summary>
    private void EnsureParameterPortsAndProperties()
    {
      List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty> { Properties[0] };
      List<IDesignTimePort> ports = new List<IDesignTimePort> { Ports[0] };
      List<IDesignTimeInterchangeableInput> interchangeableInputs = new List<IDesignTimeInterchangeableInput>();

      if (_targetMethod != null)
      {
        properties.Add(_targetMethod);
      }

      // The lists normally have equal length because entries are appended in pairs; if they ever
      // differ, no parameter inputs are built at all.
      if (_parameterBlockPropertyDescriptors.Count == _parameterDataPortDescriptors.Count)
      {
        for (int i = 0; i < _parameterBlockPropertyDescriptors.Count; i++)
        {
          BlockPropertyDescriptor propertyDescriptor = _parameterBlockPropertyDescriptors[i];
          DataPortDescriptor portDescriptor = _parameterDataPortDescriptors[i];
          if (propertyDescriptor != null && portDescriptor != null)
          {
            interchangeableInputs.AddRange(
              CreateDesignTimeInterchangableInputs(
                new InterchangeableInputDescriptor[]
                {
                  new InterchangeableInputDescriptor(portDescriptor, propertyDescriptor,
                    InterchangeableInputType.Property)
                }));
          }
          else if (portDescriptor != null)
          {
            ports.AddRange(CreateDesignTimePorts(new IPortDescriptor[] { portDescriptor }));
          }
          else if (propertyDescriptor != null)
          {
            properties.AddRange(CreateDesignTimeProperties(new BlockPropertyDescriptor[] { propertyDescriptor }));
          }
        }
      }

      SetInterchangeableInputs(interchangeableInputs);
      SetPorts(ports);
      SetProperties(properties);
    }

    /// <summary>
    /// Clears the object property when the current object is removed from its owner's element
    /// collection.
    /// </summary>
    private void HandleDesignTimeContentElementsChanged(
      object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (_contentObject != null && e.OldItems != null && e.OldItems.Contains(_contentObject))
      {
        SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(
          InvokeObjectMethodBlock.PropertyObject, null);
      }
    }

    /// <summary>
    /// Clears the object property when the owner suggests releasing this particular object.
    /// </summary>
    private void HandleDesignTimeContentReleaseSuggested(
      object sender, ValueEventArgs<DesignTimeContentObject> e)
    {
      if (e.Value == _contentObject)
      {
        SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(
          InvokeObjectMethodBlock.PropertyObject, null);
      }
    }

    /// <summary>
    /// The owner raises this for all its objects, so only identifier or display-name changes on the
    /// current object refresh the shown target name.
    /// </summary>
    private void HandleDesignTimeContentPropertyChanged(
      object sender, DesignTimePropertyEventArgs e)
    {
      if (e.Property != null)
      {
        if (e.Property ==
            e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyIdentifier) ||
            e.Property ==
            e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyDisplayName))
        {
          if (e.Property.OwnerObject == _contentObject)
          {
            TargetDisplayName = _contentObject.ToString();
          }
        }
      }
    }
    /// <summary>
    /// The object whose owner is currently subscribed; it is kept separately so the handlers can be
    /// removed from the right owner.
    /// </summary>
    private DesignTimeContentObject _contentObject;
    /// <summary>
    /// Null while no object is set.
    /// </summary>
    private StringDesignTimeBlockProperty _targetMethod;
    /// <summary>
    /// Parallel to _parameterDataPortDescriptors and filled only through
    /// CreateInterchangableDescriptors, which keeps the two lists the same length.
    /// </summary>
    private readonly List<BlockPropertyDescriptor> _parameterBlockPropertyDescriptors =
      new List<BlockPropertyDescriptor>();
    private readonly List<DataPortDescriptor> _parameterDataPortDescriptors = new List<DataPortDescriptor>();
  }

	/// <summary>
	/// Creates design-time blocks of this type; every instance comes from the shared Instance
	/// field.
	/// </summary>
	internal sealed class InvokeObjectMethodDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private InvokeObjectMethodDesignTimeBlockFactory() :
			base(InvokeObjectMethodBlock.Type, _hierarchyElement)
		{
		}
		public override bool CreatesInstanceBasedBlocks
		{
			get
			{
				return false;
			}
		}
		internal override IDesignTimeBlock CreateDesignTimeBlock(
			IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance)
		{
			return
				new InvokeObjectMethodDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}
		/// <summary>
		/// Declared after the constructor but initialised before Instance, because static
		/// initializers run in textual order, so the base call receives a non-null element.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement =
			new HierarchyElement(
				"Object", "Call Method", 120, 8, string.Empty, "Use this block to call a function of an object.", true, true, false);
		public static InvokeObjectMethodDesignTimeBlockFactory Instance = new InvokeObjectMethodDesignTimeBlockFactory();
	}
}
