/*
 * Turns the editable design-time workflow model into persistent data objects, either for the whole
 * model or for one template's tab. Every entry point follows the same pattern: blocks are saved
 * first through SavePersistentBlock, which also collects each port's connections into a shared
 * set. That set is then saved once per connection, and signal flags are saved last. The small
 * static helpers for tabs, properties, ports, inputs, connections and signal flags are public.
 * Each takes one design-time object and returns a new persistent object, and the helpers build on
 * each other, so a block save pulls in its property, port and input saves.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using Torverex.Content;

namespace SympholightCore.Workflow.Model
{
  public sealed class PersistentModelWriter : IPersistentModelWriter
  {
    /// <summary>
    /// Written as Version on full models and as TargetWorkflowModelVersion on templates, so both
    /// kinds of output carry the same model version number.
    /// </summary>
    public const int PersistentModelVersion = 13;
    private const int PersistentWorkflowTemplateVersion = 0;

    /// <summary>
    /// The only instance state; SaveToPersistentModel reads it, while every static helper works
    /// only on its arguments.
    /// </summary>
    private readonly IDesignTimeWorkflowModel _designTimeWorkflowModel;

    public PersistentModelWriter(IDesignTimeWorkflowModel designTimeWorkflowModel)
    {
      _designTimeWorkflowModel = designTimeWorkflowModel;
    }

    /// <summary>
    /// These three accessors describe the model pairing and version without touching the wrapped
    /// model.
    /// </summary>
    public Type GetEditableModelType()
    {
      return typeof(DesignTimeWorkflowModel);
    }

    public Type GetPersistentModelType()
    {
      return typeof(PersistentWorkflowModel);
    }

    public int GetPersistentModelVersion()
    {
      return PersistentModelVersion;
    }

    /// <summary>
    /// Output order is tabs, then blocks, then connections, then signal flags; connections can only
    /// be written after every block has been visited, because the blocks are what fill the
    /// connection set.
    /// </summary>
    public IPersistentModel SaveToPersistentModel()
    {

      PersistentWorkflowModel targetModel = new PersistentWorkflowModel
      {
        Version = PersistentModelVersion,
        Tabs = new List<PersistentWorkflowTab>(),
        Blocks = new List<PersistentWorkflowBlock>(),
        Connections = new List<PersistentWorkflowConnection>(),
        SignalFlags = new List<PersistentWorkflowSignalFlag>()
      };

      foreach (IWorkflowTabModel tab in _designTimeWorkflowModel.TabList)
      {
        targetModel.Tabs.Add(SavePersistentTab(tab));
      }

      // A set rather than a list: a connection between two blocks is reached from both its ports,
      // and the set keeps it to a single saved entry.
      HashSet<IDesignTimeConnection> connections = new HashSet<IDesignTimeConnection>();
      foreach (IDesignTimeBlock block in _designTimeWorkflowModel.Blocks)
      {
        targetModel.Blocks.Add(SavePersistentBlock(block, connections));
      }

      foreach (IDesignTimeConnection connection in connections)
      {
        targetModel.Connections.Add(SavePersistentConnection(connection));
      }

      foreach (ISignalFlag signalFlag in _designTimeWorkflowModel.SignalFlags)
      {
        targetModel.SignalFlags.Add(SavePersistentSignalFlag(signalFlag));
      }

      return targetModel;
    }

    /// <summary>
    /// Only the tab's identifier and name are kept; blocks record their own tab through TabView.
    /// </summary>
    public static PersistentWorkflowTab SavePersistentTab(IWorkflowTabModel source)
    {
      PersistentWorkflowTab persistentWorkflowTab = new PersistentWorkflowTab
      {
        Id = source.TabIdentifier,
        Name = source.TabName
      };

      return persistentWorkflowTab;
    }

    /// <summary>
    /// Builds a template from a template tab: the template block itself, then every other block
    /// shown on that tab, all connections found on those blocks' ports, and every signal flag of
    /// the owning model.
    /// </summary>
    public static PersistentWorkflowTemplate SavePersistentTemplate(WorkflowTemplateModel source)
    {
      PersistentWorkflowTemplate targetModel = new PersistentWorkflowTemplate
      {
        TabId = source.TabIdentifier,
        TemplateId = source.TemplateBlock.TemplateId,
        TemplateBlockId = source.TemplateBlock.Id,
        Name = source.TabName,
        Category = "User Defined Templates",
        Version = source.TemplateBlock.Version,
        PersistentWorkflowTemplateVersion = PersistentWorkflowTemplateVersion,
        TargetWorkflowModelVersion = PersistentModelVersion,

        Blocks = new List<PersistentWorkflowBlock>(),
        Connections = new List<PersistentWorkflowConnection>(),
        SignalFlags = new List<PersistentWorkflowSignalFlag>()
      };

      HashSet<IDesignTimeConnection> connections = new HashSet<IDesignTimeConnection>();

      // The template block is added first, so it is always the first entry in Blocks.
      targetModel.Blocks.Add(SavePersistentBlock(source.TemplateBlock, connections));

      for (int i = 0; i < source.TemplateBlock.Owner.Blocks.Count; i++)
      {
        IDesignTimeBlock block = source.TemplateBlock.Owner.Blocks[i];

        // The Id check skips the template block, which was already added above, in case it also
        // reports this tab.
        if ((block.ShowTab == source.TabIdentifier) && (block.Id != source.TemplateBlock.Id))
        {
          targetModel.Blocks.Add(SavePersistentBlock(block, connections));
        }
      }

      foreach (IDesignTimeConnection connection in connections)
      {
        targetModel.Connections.Add(SavePersistentConnection(connection));
      }

      // Signal flags are not filtered here; all flags of the owning model are copied into the
      // template.
      for (int i = 0; i < source.TemplateBlock.Owner.SignalFlags.Count; i++)
      {
        ISignalFlag signalFlag = source.TemplateBlock.Owner.SignalFlags[i];
        targetModel.SignalFlags.Add(SavePersistentSignalFlag(signalFlag));
      }

      return targetModel;
    }

    /// <summary>
    /// Looks up the block by id and returns null when no block is found or the block found is not a
    /// TemplateDesignTimeBlock, so callers must handle a null result.
    /// </summary>
    public static PersistentWorkflowTemplate SavePersistentTemplate(IDesignTimeWorkflowModel model, Guid templateBlockId)
    {
      TemplateDesignTimeBlock source = model.FindBlockByBlockId(templateBlockId) as TemplateDesignTimeBlock;

      PersistentWorkflowTemplate targetModel = null;
      if (source != null)
      {
        targetModel = new PersistentWorkflowTemplate
        {
          TabId = source.ShowTab,
          TemplateId = source.TemplateId,
          TemplateBlockId = source.Id,
          Name = source.DisplayName,
          Category = "User Defined Templates",
          Version = source.Version,
          PersistentWorkflowTemplateVersion = PersistentWorkflowTemplateVersion,
          TargetWorkflowModelVersion = PersistentModelVersion,

          Blocks = new List<PersistentWorkflowBlock>(),
          Connections = new List<PersistentWorkflowConnection>(),
          SignalFlags = new List<PersistentWorkflowSignalFlag>()
        };

        HashSet<IDesignTimeConnection> connections = new HashSet<IDesignTimeConnection>();

        targetModel.Blocks.Add(SavePersistentBlock(source, connections));

        for (int i = 0; i < source.Owner.Blocks.Count; i++)
        {
          IDesignTimeBlock block = source.Owner.Blocks[i];

          // Blocks belong to the template when their ShowTab equals the template block's own Id,
          // excluding the template block itself.
          if ((block.ShowTab == source.Id) && (block.Id != source.Id))
          {
            targetModel.Blocks.Add(SavePersistentBlock(block, connections));
          }
        }

        foreach (IDesignTimeConnection connection in connections)
        {
          // Connections that touch the template block at either end are dropped, while connections
          // among the tab's inner blocks are kept.
          if ((connection.InPort.Owner.Id != templateBlockId) && (connection.OutPort.Owner.Id != templateBlockId))
          {
            targetModel.Connections.Add(SavePersistentConnection(connection));
          }
        }

        for (int i = 0; i < source.Owner.SignalFlags.Count; i++)
        {
          ISignalFlag signalFlag = source.Owner.SignalFlags[i];
          
          // A flag counts only when it has an owning port whose block is shown on the template's
          // tab; a flag without an owning port gets Guid.Empty and is skipped.
          var owningBlockTabId = (signalFlag?.OwningPort != null) ? signalFlag.OwningPort.Owner.ShowTab : Guid.Empty;
          if ((owningBlockTabId != Guid.Empty) && (owningBlockTabId == source.Id))
          {
            targetModel.SignalFlags.Add(SavePersistentSignalFlag(signalFlag));
          }
        }
      }

      return targetModel;
    }

    /// <summary>
    /// Saves one block and, as a side effect, adds every connection of its ports and port-type
    /// interchangeable inputs to the caller's set. DisplayName is stored as null when it equals the
    /// block type's default name, so only renamed blocks carry a name.
    /// </summary>
    public static PersistentWorkflowBlock SavePersistentBlock(IDesignTimeBlock source, HashSet<IDesignTimeConnection> connections)
    {
      PersistentWorkflowBlock targetModel = new PersistentWorkflowBlock
      {
        InterchangeableInputs = new List<PersistentWorkflowInterchangeableInput>(),
        Ports = new List<PersistentWorkflowPort>(),
        Properties = new List<PersistentWorkflowProperty>(),

        Id = source.Id,
        Type = source.Identifier,
        DisplayName = source.DisplayName.Equals(source.Type.DisplayName) ? null : source.DisplayName,

        PosX = source.X,
        PosY = source.Y,
        TabView = source.ShowTab,

        TargetId = source.TargetId,
        ScheduleMode = source.ScheduleMode,
        ScheduleInstance = source.CollaborationInstance
      };

      // Only template blocks record a template id and version; the version is stored as text
      // through ToString.
      TemplateDesignTimeBlock templateBlock = source as TemplateDesignTimeBlock;
      if (templateBlock != null)
      {
        targetModel.TemplateId = templateBlock.TemplateId;
        targetModel.TemplateVersion = templateBlock.Version.ToString();
      }

      for (int i = 0; i < source.Properties.Count; i++)
      {
        // Properties marked with the not-serializable attribute are left out of the saved block.
        if (!(source.Properties[i].Descriptor.HasAttribute(BlockPropertyPropertyNotSerializableAttribute.AttributeID)))
        {
          PersistentWorkflowProperty persistentProperty = SavePersistentProperty(source.Properties[i]);
          // The block gets a chance to replace the text value in place, through the ref argument,
          // before the property is added.
          source.OverrideSavedPropertyValue(source.Properties[i], ref persistentProperty.Value);
          targetModel.Properties.Add(persistentProperty);
        }
      }

      for (int i = 0; i < source.Ports.Count; i++)
      {
        IDesignTimePort port = source.Ports[i];

        PersistentWorkflowPort newTargetModel = SavePersistentPort(port);
        // For template blocks, a port whose saved display name came out empty or null, for example
        // because it matched the descriptor default, gets the port's current display name written
        // back.
        if (templateBlock != null && string.IsNullOrWhiteSpace(newTargetModel.DisplayName))
        {
          newTargetModel.DisplayName = port.DisplayName;
        }

        targetModel.Ports.Add(newTargetModel);

        // Gathered from the port's own connection list; duplicates across blocks are absorbed by
        // the HashSet.
        for (int j = 0; j < port.Connections.Count; j++)
        {
          connections.Add(port.Connections[j]);
        }
      }

      for (int i = 0; i < source.InterchangeableInputs.Count; i++)
      {
        IDesignTimeInterchangeableInput inputs = source.InterchangeableInputs[i];

        targetModel.InterchangeableInputs.Add(SavePersistentInput(inputs));

        // An input currently holding a port contributes that port's connections as well; an input
        // holding a property has none to add.
        if (inputs.CurrentContentType == InterchangeableInputType.Port)
        {
          IDesignTimePort port = (IDesignTimePort)inputs.CurrentContent;

          for (int j = 0; j < port.Connections.Count; j++)
          {
            connections.Add(port.Connections[j]);
          }
        }
      }

      return targetModel;
    }

    /// <summary>
    /// Array values are saved element by element into Values as strings; anything else is saved as
    /// a single text value from GetTextValue. DisplayName follows the same null-when-default rule
    /// as blocks.
    /// </summary>
    public static PersistentWorkflowProperty SavePersistentProperty(IDesignTimeBlockProperty source)
    {
      if ((source.Value != null) && source.Value.GetType().IsArray)
      {
        PersistentWorkflowProperty targetModel = new PersistentWorkflowProperty
        {
          Identifier = source.Identifier,
          DisplayName = source.DisplayName.Equals(source.Descriptor.DisplayName) ? null : source.DisplayName,
          Values = new List<string>(),
          ValueType = source.CurrentDataType.Name
        };

        // The array is enumerated through the non-generic IEnumerable, so the same code handles
        // any element type, each element turned into text with ToString.
        foreach (object value in (System.Collections.IEnumerable)source.Value)
        {
          targetModel.Values.Add(value.ToString());
        }

        return targetModel;
      }
      else
      {
        PersistentWorkflowProperty targetModel = new PersistentWorkflowProperty
        {
          Identifier = source.Identifier,
          DisplayName = source.DisplayName.Equals(source.Descriptor.DisplayName) ? null : source.DisplayName,
          Value = source.GetTextValue(),
          ValueType = source.CurrentDataType.Name
        };

        return targetModel;
      }
    }

    /// <summary>
    /// Mode starts as Passive and stays so for ports that are not data ports; those also get no
    /// ValueType.
    /// </summary>
    public static PersistentWorkflowPort SavePersistentPort(IDesignTimePort source)
    {
      PersistentWorkflowPort newTargetModel = new PersistentWorkflowPort
      {
        Identifier = source.Identifier,
        DisplayName = source.DisplayName.Equals(source.PortDescriptor.DisplayName) ? null : source.DisplayName,
        Direction = source.PortDescriptor.Direction,
        Type = source.PortDescriptor.PortClass,
        Mode = PortMode.Passive
      };

      // Data ports overwrite the default mode with their current mode and record their current
      // data type's name.
      IDesignTimeDataPort dataPort = source as IDesignTimeDataPort;
      if (dataPort != null)
      {
        newTargetModel.Mode = dataPort.CurrentPortMode;
        newTargetModel.ValueType = dataPort.CurrentDataType.Name;
      }

      var attributes = source.Attributes;
      // Attributes and SignalFlags stay null when the port has none, rather than being set to an
      // empty list; null attribute entries are skipped, so the list can end up shorter than its
      // initial capacity.
      if (attributes.Count > 0)
      {
        newTargetModel.Attributes = new List<PersistentWorkflowModelAttribute>(attributes.Count);
        foreach (var attribute in attributes)
        {
          if (attribute != null)
          {
            var persistentModelAttribute = new PersistentWorkflowModelAttribute
            {
              Name = attribute.Name,
              Value = attribute.ValueText
            };

            newTargetModel.Attributes.Add(persistentModelAttribute);
          }
        }

      }

      // Only the flag ids are stored on the port; the flags themselves are saved separately
      // through SavePersistentSignalFlag.
      if (source.SignalFlags.Count > 0)
      {
        newTargetModel.SignalFlags = new List<Guid>(source.SignalFlags.Count);
        for (int i = 0; i < source.SignalFlags.Count; i++)
        {
          newTargetModel.SignalFlags.Add(source.SignalFlags[i]);
        }
      }

      return newTargetModel;
    }

    /// <summary>
    /// The saved content matches CurrentContentType: a port for Port, and otherwise the content
    /// cast to a block property.
    /// </summary>
    public static PersistentWorkflowInterchangeableInput SavePersistentInput(IDesignTimeInterchangeableInput source)
    {
      PersistentWorkflowInterchangeableInput targetModel = new PersistentWorkflowInterchangeableInput
      {
        Type = source.CurrentContentType,
      };

      if (source.CurrentContentType == InterchangeableInputType.Port)
      {
        targetModel.Port = SavePersistentPort((IDesignTimePort)source.CurrentContent);
      }
      else
      {
        targetModel.Property = SavePersistentProperty((IDesignTimeBlockProperty)source.CurrentContent);
      }

      return targetModel;
    }

    /// <summary>
    /// Ends are identified by block id plus port descriptor identifier, and SignalFlagIdSpecified
    /// is true exactly when the flag id is not Guid.Empty.
    /// </summary>
    public static PersistentWorkflowConnection SavePersistentConnection(IDesignTimeConnection source)
    {
      PersistentWorkflowConnection targetModel = new PersistentWorkflowConnection
      {
        InBlockId = source.InPort.Owner.Id,
        InPortIdentifier = source.InPort.PortDescriptor.Identifier,
        OutBlockId = source.OutPort.Owner.Id,
        OutPortIdentifier = source.OutPort.PortDescriptor.Identifier,
        SignalFlagId = source.SignalFlagId,
        SignalFlagIdSpecified = source.SignalFlagId != Guid.Empty,
      };

      // Color is saved only for connections without a signal flag, and only when it differs from
      // the default connection color; otherwise it stays null.
      if (!targetModel.SignalFlagIdSpecified)
      {
        targetModel.Color = source.Color.Equals(DesignTimeConnection.DefaultColor) ? null : source.Color.ToHtmlString();
      }

      return targetModel;
    }

    /// <summary>
    /// Color is stored as an HTML color string, or null when it equals SignalFlag.DefaultColor.
    /// </summary>
    public static PersistentWorkflowSignalFlag SavePersistentSignalFlag(ISignalFlag source)
    {
      PersistentWorkflowSignalFlag targetModel = new PersistentWorkflowSignalFlag
      {
        Id = source.Id,
        Name = source.Name,
        Color = source.Color != SignalFlag.DefaultColor ? source.Color.ToHtmlString() : null
      };

      return targetModel;
    }
  }
}
