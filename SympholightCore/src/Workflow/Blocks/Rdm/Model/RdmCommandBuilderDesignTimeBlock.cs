/*
 * Builds the design-time form of a block that turns a chosen RDM command template into editable
 * block inputs. The block offers two locked comboboxes: a template library, and a command from
 * that library. A library change refills the command list, and a command change rebuilds the
 * block's interchangeable inputs from the template's items. Each supported item yields one
 * property descriptor and one input port, paired by position in two parallel lists. Combobox items
 * also record their allowed entries in a shared dictionary, which is read again whenever an input
 * switches back to property mode so the restrictions can be reapplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.RdmCommand;
using SympholightCore.Workflow.Blocks.Rdm.PersistentCommand;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    /// <summary>
    /// All library and command lookups go through the template library manager given to the
    /// constructor, and its Libraries collection is read afresh on each library or command change
    /// rather than cached in the block.
    /// </summary>
    internal sealed class RdmCommandBuilderDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmCommandBuilderDesignTimeBlock"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="IDesignTimeWorkflowModel"/> this block belongs to.</param>
        /// <param name="posX">Initial X position of the block (in workflow canvas coordinates).</param>
        /// <param name="posY">Initial Y position of the block (in workflow canvas coordinates).</param>
        /// <param name="tabView">The tab view this block is being placed within.</param>
        /// <param name="blockId">The block id.</param>
        /// <param name="scheduleMode"><see cref="WorkflowScheduleModes"/> to be used by this block.</param>
        /// <param name="scheduleInstance">The schedule instance id to be used by this block.</param>
        /// <param name="templateLibraryManager">The RDM command template library manager.</param>
        public RdmCommandBuilderDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId,
                                          WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IRdmCommandTemplateLibraryManager templateLibraryManager) :
            base(owner, RdmCommandBuilderBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, "Create")
        {
            // The manager must be stored before the library combobox is filled, because filling it
            // enumerates the manager's Libraries.
            _templateLibraryManager = templateLibraryManager;
            // Marks the block as event-based from the moment it is created.
            SetPropertyValue(EventTriggeredBlock.IsEventBased, true);
            // Fills the library list at construction, so a library is selected before any command
            // or template input exists.
            PopulateLibraryEntriesComboBox();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when a block property value has changed.
        /// </summary>
        /// <param name="property">A <see cref="IDesignTimeBlockProperty"/> that provides access to operate on the changed property.</param>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // Only the library and command selections get extra handling; every other property
            // change gets base handling only. The casts expect these two descriptors to be
            // GuidDescriptionPair combobox properties and throw InvalidCastException otherwise.
            if (property.Descriptor == RdmCommandBuilderBlock.PropertyTemplateLibrary)
            {
                HandleTemplateLibraryChanged((ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>)property);
            }
            else if (property.Descriptor == RdmCommandBuilderBlock.PropertyCommandTemplate)
            {
                HandleCommandChanged((ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>)property);
            }
        }

        /// <summary>
        /// Called when the effective type of an interchangeable input has changed and the input's value has been reset.
        /// </summary>
        /// <param name="interchangeableInput">The <see cref="IDesignTimeInterchangeableInput"/>.</param>
        /// <param name="oldContent">The interchangeable input content prior to switching to the default.</param>
        protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
        {
            base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);

            // Only a switch into property mode needs work, because the property that comes back
            // has been reset and has lost its combobox settings.
            if (interchangeableInput.CurrentContentType == InterchangeableInputType.Property)
            {
                var currentProperty = (DesignTimeBlockProperty)interchangeableInput.CurrentContent;
                // Only descriptors built from combobox template items are in the dictionary, so
                // plain fields skip this block and just get their initial value below.
                if (_comboboxPropertyEntryMappings.TryGetValue(interchangeableInput.InputDescriptor.PropertyDescriptor, out var comboboxEntries))
                {
                    currentProperty.CanEditText = false;
                    currentProperty.CanUnsetValue = false;
                    // Index and string combobox lists are kept as ValueDescriptionPair, so each
                    // list is cast to the pair type matching the property before it is set.
                    if (currentProperty is ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair> currentIndexProperty)
                    {
                        currentIndexProperty.SetAvailableValues(comboboxEntries.Cast<IndexDescriptionPair>().ToList());
                    }
                    else if (currentProperty is ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> currentStringProperty)
                    {
                        currentStringProperty.SetAvailableValues(comboboxEntries.Cast<StringDescriptionPair>().ToList());
                    }
                }
                // Every input that switches to property mode is put back to its descriptor's
                // initial value, whether or not it is a combobox.
                currentProperty.SetValue(interchangeableInput.InputDescriptor.PropertyDescriptor.GetInitialValue());
            }
        }

        /// <summary>
        /// Handle changing of RDM command template library. Triggers update of the Command property according to
        /// selected library entry. Also, ensures that a valid library entry is always selected.
        /// </summary>
        /// <param name="libraryProperty">Library combobox property entry.</param>
        private void HandleTemplateLibraryChanged(ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> libraryProperty)
        {
            if (libraryProperty.Value == null)
            {
                // A cleared library selection is replaced by the first available library; First
                // throws InvalidOperationException if the list is empty. This branch does not
                // rebuild the command list.
                libraryProperty.Value = libraryProperty.AvailableValues.First();
            }
            else
            {
                var libraryId = libraryProperty.Value.Id;
                // The library is looked up by id in the manager's current Libraries, so the
                // command list always reflects the manager rather than the stored pair's text.
                var libraryEntry = _templateLibraryManager.Libraries.FirstOrDefault(x => x.Id == libraryId);
                PopulateCommandComboBox(libraryEntry);
            }
        }

        /// <summary>
        /// Handle changing of RDM command template.
        /// </summary>
        /// <param name="commandProperty">Command combobox property entry.</param>
        private void HandleCommandChanged(ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> commandProperty)
        {
            if (commandProperty.Value == null)
            {
                // A cleared command selection is replaced by the first available command, and the
                // method returns without rebuilding the template inputs in this call.
                commandProperty.Value = commandProperty.AvailableValues.First();
                return;
            }
            var commandTemplateId = commandProperty.Value.Id;
            // The library selection is read back here because command ids are only searched within
            // the currently selected library.
            var libraryId = GetPropertyValue<GuidDescriptionPair, GuidDescriptionPair>(RdmCommandBuilderBlock.PropertyTemplateLibrary).Id;
            CreateCommandTemplateProperties(libraryId, commandTemplateId);
        }

        /// <summary>
        /// Set up the block's properties to be a read-only representation of the selected RDM command template.
        /// </summary>
        /// <param name="libraryId">Id of selected template library.</param>
        /// <param name="commandTemplateId">Id of selected RDM command template.</param>
        private void CreateCommandTemplateProperties(Guid libraryId, Guid commandTemplateId)
        {
            // First throws InvalidOperationException when no library has this id.
            var libraryEntry = _templateLibraryManager.Libraries.First(libEntry => libEntry.Id == libraryId);
            var rdmCommandTemplate = libraryEntry?.RdmCommands.FirstOrDefault(cmdTemplate => cmdTemplate.Id == commandTemplateId);
            // Starts empty, so if the template is not found, the final SetInterchangeableInputs
            // call removes all template-derived inputs.
            var inputs = new List<IDesignTimeInterchangeableInput>();

            if (rdmCommandTemplate != null)
            {
                var propertyDescriptors = new List<BlockPropertyDescriptor>();
                var portDescriptors = new List<DataPortDescriptor>();
                // The mappings belong only to the currently selected template, so entries from the
                // previous template are dropped before the new items are processed.
                _comboboxPropertyEntryMappings.Clear();

                foreach (var item in rdmCommandTemplate.RdmItems)
                {
                    // A failed item adds no descriptors, which keeps the property and port lists
                    // the same length and in step. The item is reported and skipped, and the
                    // remaining items are still processed.
                    if (!CreateInterchangeableDescriptors(item, propertyDescriptors, portDescriptors, _comboboxPropertyEntryMappings))
                    {
                        _notifier.Error($"Failed to create RDM command input property or port '{item.DisplayName}' at workflow block '{DisplayName}'.");
                    }
                }

                // The lists are parallel: the i-th property descriptor and the i-th port
                // descriptor come from the same template item. Each pair becomes one
                // interchangeable input that starts in property mode.
                for (var i = 0; i < propertyDescriptors.Count; i++)
                {
                    inputs.AddRange(CreateDesignTimeInterchangableInputs(new InterchangeableInputDescriptor(portDescriptors[i], propertyDescriptors[i], InterchangeableInputType.Property)));

                    // The last input added is taken as the one created for this descriptor pair.
                    var lastInput = inputs.Last();
                    // Combobox settings are only applied when the new input is in property mode
                    // and its descriptor came from a combobox item.
                    if (lastInput.CurrentContentType == InterchangeableInputType.Property &&
                        _comboboxPropertyEntryMappings.TryGetValue(propertyDescriptors[i], out var comboboxValues))
                    {
                        if (lastInput.CurrentContent is DesignTimeBlockProperty currentProperty)
                        {
                            // Combobox properties are locked to their listed entries: no free text
                            // and no unset value.
                            currentProperty.CanEditText = false;
                            currentProperty.CanUnsetValue = false;
                            if (currentProperty is ValueDescriptionPairDesignTimeBlockProperty<IndexDescriptionPair> currentIndexProperty)
                            {
                                currentIndexProperty.SetAvailableValues(comboboxValues.Cast<IndexDescriptionPair>().ToList());
                            }
                            else if (currentProperty is ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> currentStringProperty)
                            {
                                currentStringProperty.SetAvailableValues(comboboxValues.Cast<StringDescriptionPair>().ToList());
                            }
                        }
                    }
                }
            }
            // Replaces the block's whole set of interchangeable inputs with the newly built list.
            SetInterchangeableInputs(inputs);
        }

        /// <summary>
        /// Builds one locked combobox property and its matching input port for a combobox template
        /// item, and records the item's entries under the new descriptor. The display text of each
        /// entry is its DisplayName.
        /// </summary>
        private static void CreateComboboxItemDescriptor<TValueType>(IRdmCommandTemplateItemCombobox<TValueType> combobox,
            List<BlockPropertyDescriptor> propertyDescriptors, List<DataPortDescriptor> portDescriptors,
            Dictionary<BlockPropertyDescriptor, List<ValueDescriptionPair>> comboboxPropertyEntryMappings,
            string identifier, string displayName, string description, string category = null)
            where TValueType : IComparable<TValueType>
        {
            // Sized from the entry count; with no entries, the later First call throws
            // InvalidOperationException.
            var comboboxValues = new List<ValueDescriptionPair>(combobox.RdmEntries.Count);
            ValueDescriptionPair comboboxDefault = null;
            var first = true;
            // Trailing newlines are removed so that the appended entry descriptions start at a
            // predictable spacing.
            description = description.TrimEnd('\n');

            foreach (var entry in combobox.RdmEntries)
            {
                // Entries are cast to the typed interface so that Value has the combobox's value
                // type.
                var typedEntry = (IRdmCommandTemplateItemComboboxEntry<TValueType>)entry;
                // String comboboxes keep their values as strings with the display name as text;
                // all other types are stored as an int index with the display name as text.
                if (typeof(TValueType) == typeof(string))
                {
                    var entryPair = new StringDescriptionPair(typedEntry.Value as string, typedEntry.DisplayName);
                    if (entryPair.Value == combobox.Default as string)
                    {
                        comboboxDefault = entryPair;
                    }

                    comboboxValues.Add(entryPair);
                }
                else
                {
                    // Non-string values are converted to int with Convert.ToInt32, so a value
                    // outside the int range throws OverflowException.
                    var entryPair = new IndexDescriptionPair(Convert.ToInt32(typedEntry.Value), typedEntry.DisplayName);
                    // The default is found by comparing converted values. If several entries
                    // match, the last one wins.
                    if (entryPair.Index == Convert.ToInt32(combobox.Default))
                    {
                        comboboxDefault = entryPair;
                    }

                    comboboxValues.Add(entryPair);
                }

                // Only entries with a description are appended. For example, a description
                // "Mode\n" with entries A ("x"), B (no description) and C ("z") becomes
                // "Mode\n\nA: x\nC: z".
                if (!string.IsNullOrEmpty(entry.Description))
                {
                    description += $"{(first ? "\n\n" : "\n")}{entry.DisplayName}: {entry.Description}";
                    first = false;
                }
            }
            if (comboboxDefault == null)
            {
                // When no entry equals the template default, the first entry becomes the default.
                comboboxDefault = comboboxValues.First();
            }

            BlockPropertyDescriptor comboboxProperty;
            if (typeof(TValueType) == typeof(string))
            {
                comboboxProperty = new StringDescriptionPairBlockPropertyDescriptor(
                    identifier, combobox.DisplayName, comboboxDefault as StringDescriptionPair, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
                // String comboboxes get a string port; all other comboboxes get an Int64 port,
                // even though their values are held as int indexes.
                portDescriptors.Add(new StringPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both, category));
            }
            else
            {
                comboboxProperty = new IndexDescriptionPairBlockPropertyDescriptor(
                    identifier, combobox.DisplayName, comboboxDefault as IndexDescriptionPair, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
                portDescriptors.Add(new Int64PortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both, category));
            }

            propertyDescriptors.Add(comboboxProperty);
            // The indexer overwrites any earlier list stored for the same descriptor.
            comboboxPropertyEntryMappings[comboboxProperty] = comboboxValues;
        }

        /// <summary>
        /// Builds the property and port for a numeric field. A repeated field becomes an int array
        /// with an object port; a single value becomes an Int64 property with an Int64 port.
        /// </summary>
        private static void CreateNumberItemFieldDescriptors<TValueType>(IRdmCommandTemplateItemField<TValueType> item,
            List<BlockPropertyDescriptor> propertyDescriptors, List<DataPortDescriptor> portDescriptors,
            string identifier, string displayName, string description, string category = null)
            where TValueType : IComparable<TValueType>, IComparable
        {
            if (item.Occurrence > 1)
            {
                // Every element starts at the default. For example, Occurrence 3 with Default 5
                // gives [5, 5, 5]. Convert.ToInt32 throws OverflowException for a default above
                // int.MaxValue, such as a large UInt32.
                var defaultList = Enumerable.Repeat(Convert.ToInt32(item.Default), item.Occurrence).ToArray();
                propertyDescriptors.Add(new IntArrayBlockPropertyDescriptor(identifier, displayName, defaultList, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category));
                portDescriptors.Add(new ObjectPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both, category));
            }
            else
            {
                propertyDescriptors.Add(new Int64BlockPropertyDescriptor(
                    identifier, displayName, Convert.ToInt64(item.Default), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category));
                portDescriptors.Add(new Int64PortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both, category));
            }
            // A range attribute is added only when Min and Max differ, so equal bounds leave the
            // value unrestricted.
            if (!item.Min.Equals(item.Max))
            {
                // Last() is the descriptor added just above, so the range applies to this field.
                // For an array property it is the same range set on the array descriptor.
                propertyDescriptors.Last().AddAttributes(new BlockPropertyValueRangeAttribute(Convert.ToInt64(item.Min), Convert.ToInt64(item.Max)));
            }
        }

        /// <summary>
        /// Create dynamic block property descriptors for an RDM command template item. 
        /// </summary>
        /// <param name="commandTemplateItem">RDM command item.</param>
        /// <param name="propertyDescriptors">List to append new block descriptors to.</param>
        /// <param name="portDescriptors">List to append new port descriptors to.</param>
        /// <param name="comboboxPropertyEntryMappings">Dictionary to map combobox property descriptors to combobox values.</param>
        /// <returns>True if operation succeeded. Otherwise false.</returns>
        private static bool CreateInterchangeableDescriptors(IRdmCommandTemplateItem commandTemplateItem, 
                                                             List<BlockPropertyDescriptor> propertyDescriptors,
                                                             List<DataPortDescriptor> portDescriptors,
                                                             Dictionary<BlockPropertyDescriptor, List<ValueDescriptionPair>> comboboxPropertyEntryMappings)
        {
            // Numbering comes from the property count, so skipped items use no number. For
            // example, items bool, unsupported and Int16 get CreateIdentifier("Param", 1) and then
            // CreateIdentifier("Param", 2).
            var identifier = RdmCommandBuilderBlock.CreateIdentifier("Param", propertyDescriptors.Count + 1);
            var displayName = commandTemplateItem.DisplayName;
            var description = commandTemplateItem.Description;
            // Recorded so the final check can tell whether this item added a descriptor.
            var originalPropertyCount = propertyDescriptors.Count;

            switch (commandTemplateItem)
            {
                case RdmCommandTemplateItemBitfield bitfieldTemplateItem:
                    {
                        // Repeated bitfields are not supported; returning false before adding
                        // anything keeps both lists unchanged.
                        if (bitfieldTemplateItem.Occurrence > 1)
                        {
                            return false;
                        }
                        propertyDescriptors.Add(new BitArrayBlockPropertyDescriptor(
                            identifier, displayName, bitfieldTemplateItem.DefaultValueInternal, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description));
                        // A bitfield port carries an object, matching the bit-array property.
                        portDescriptors.Add(new ObjectPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both));
                        break;
                    }
                case RdmCommandTemplateItemBoolField boolFieldTemplateItem:
                    {
                        if (boolFieldTemplateItem.Occurrence > 1)
                        {
                            return false;
                        }
                        propertyDescriptors.Add(new BoolBlockPropertyDescriptor(
                            identifier, displayName, boolFieldTemplateItem.Default, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description));
                        portDescriptors.Add(new BoolPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both));
                        break;
                    }
                case RdmCommandTemplateItemDateTimeField dateTimeFieldTemplateItem:
                    if (dateTimeFieldTemplateItem.Occurrence > 1)
                    {
                        return false;
                    }
                    propertyDescriptors.Add(new DateTimeBlockPropertyDescriptor(identifier, displayName, dateTimeFieldTemplateItem.Default, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description));
                    // Date-time values use an object port, and get a range attribute only when Min
                    // and Max differ, just like numeric fields.
                    portDescriptors.Add(new ObjectPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both));
                    if (!dateTimeFieldTemplateItem.Min.Equals(dateTimeFieldTemplateItem.Max))
                    {
                        propertyDescriptors.Last().AddAttributes(new BlockPropertyValueRangeAttribute(dateTimeFieldTemplateItem.Min, dateTimeFieldTemplateItem.Max));
                    }
                    break;
                case RdmCommandTemplateItemStringField stringFieldTemplateItem:
                    {
                        if (stringFieldTemplateItem.Occurrence > 1)
                        {
                            return false;
                        }
                        propertyDescriptors.Add(new StringBlockPropertyDescriptor(
                            identifier, displayName, stringFieldTemplateItem.Default, WorkflowPropertyAccess.DesignTimeRuntimeReadable, description));
                        portDescriptors.Add(new StringPortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Both));
                        break;
                    }
                // Int16, Int32, UInt16, UInt32, SByte and Byte fields share one numeric path and
                // all become Int64 or int-array properties.
                case RdmCommandTemplateItemInt16Field item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemInt32Field item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemUInt16Field item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                // UInt16 and Byte comboboxes go through the index path of the combobox helper;
                // string comboboxes go through its string path.
                case RdmCommandTemplateItemUInt16Combobox combobox:
                    CreateComboboxItemDescriptor(combobox, propertyDescriptors, portDescriptors, comboboxPropertyEntryMappings, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemUInt32Field item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemSByteField item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemByteField item:
                    CreateNumberItemFieldDescriptors(item, propertyDescriptors, portDescriptors, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemByteCombobox combobox:
                    CreateComboboxItemDescriptor(combobox, propertyDescriptors, portDescriptors, comboboxPropertyEntryMappings, identifier, displayName, description);
                    break;
                case RdmCommandTemplateItemStringCombobox combobox:
                    CreateComboboxItemDescriptor(combobox, propertyDescriptors, portDescriptors, comboboxPropertyEntryMappings, identifier, displayName, description);
                    break;
                default:
                    // Any other item type is not supported and adds nothing.
                    return false;
            }

            // Success requires the property and port lists to still be equal in length and to have
            // grown. This is the pairing that the caller's index loop relies on.
            return propertyDescriptors.Count == portDescriptors.Count &&
                   propertyDescriptors.Count > originalPropertyCount;
        }

        /// <summary>
        /// Fills the combobox for library entries. Also ensures that a valid library entry is always selected.
        /// </summary>
        private void PopulateLibraryEntriesComboBox()
        {
            // One pair per library, holding its id and display name, in the manager's order.
            var libraryValues = new List<GuidDescriptionPair>();
            foreach (var libraryEntry in _templateLibraryManager.Libraries)
            {
                libraryValues.Add(new GuidDescriptionPair(libraryEntry.Id, libraryEntry.DisplayName));
            }

            if (GetProperty(RdmCommandBuilderBlock.PropertyTemplateLibrary) is ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> libraryProperty)
            {
                // The library selection is locked to the listed entries and cannot be cleared.
                libraryProperty.CanUnsetValue = false;
                libraryProperty.CanEditText = false;
                libraryProperty.SetAvailableValues(libraryValues);
                // An existing selection is kept, and a value is chosen only when none is set yet.
                if (libraryProperty.Value == null)
                {
                    // Picks the library with this fixed id when the manager has one, otherwise the
                    // first library; an empty library list makes First throw
                    // InvalidOperationException.
                    libraryProperty.Value = libraryValues.Find(lib => lib.Id == Guid.Parse("{1A205A1C-3976-423F-83A8-C4CD94BF42C5}")) ?? libraryValues.First();
                }
            }
        }

        /// <summary>
        /// Fills the combobox for command template entries of the selected library. Also ensures that a valid command template entry is always selected.
        /// </summary>
        /// <param name="libraryEntry">Selected library entry.</param>
        private void PopulateCommandComboBox(IRdmCommandTemplateLibrary libraryEntry)
        {
            // Lists the commands of the given library in the library's order.
            var commandValues = new List<GuidDescriptionPair>();
            foreach (var commandEntry in libraryEntry.RdmCommands)
            {
                commandValues.Add(new GuidDescriptionPair(commandEntry.Id, commandEntry.DisplayName));
            }

            if (GetProperty(RdmCommandBuilderBlock.PropertyCommandTemplate) is ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> commandProperty)
            {
                commandProperty.CanUnsetValue = false;
                commandProperty.CanEditText = false;
                commandProperty.SetAvailableValues(commandValues);
                // Unlike the library list, the command selection is always reset to the first
                // command of the library, replacing any earlier choice; a library with no commands
                // makes First throw.
                commandProperty.Value = commandValues.First();
            }
        }

        #endregion

        #region Variables

        // Access to the template library manager.
        private readonly IRdmCommandTemplateLibraryManager _templateLibraryManager;

        // Collection of key-value-pairs the allows to find a comboboxes values just by the descriptor
        private readonly Dictionary<BlockPropertyDescriptor, List<ValueDescriptionPair>> _comboboxPropertyEntryMappings = new Dictionary<BlockPropertyDescriptor, List<ValueDescriptionPair>>();

        #endregion
    }
}
