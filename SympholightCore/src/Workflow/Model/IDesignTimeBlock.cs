/*
 * Models a block inside a design-time workflow model, typed by an IBlockType. It exposes naming,
 * target and scheduling state, canvas position, and validity and calculation flags, most settable
 * ones with a matching change event. Read-only lists hold the block's ports, properties and
 * interchangeable inputs. A block is filled from persisted data, and its members are looked up by
 * descriptor or by identifier string.
 */
namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Torverex.Contracts.Internal.EventArgs;
    using log4net;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Persistence;

    public interface IDesignTimeBlock
    {
        event EventHandler<ValueChangedEventArgs<bool>> CalculationFailedChanged;
        event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;
        event EventHandler<ValueChangedEventArgs<WorkflowScheduleModes>> ScheduleModeChanged;
        event EventHandler<ValueChangedEventArgs<string>> IdentifierChanged;
        event EventHandler<ValueChangedEventArgs<string>> TargetIdChanged;
        event EventHandler<ValueChangedEventArgs<string>> HardwareIdChanged;
        event EventHandler<ValueChangedEventArgs<string>> TargetDisplayNameChanged;
        event EventHandler<ValueChangedEventArgs<Guid>> CollaborationInstanceChanged;
        event EventHandler<ValueChangedEventArgs<bool>> IsValidChanged;
        event EventHandler<ValueChangedEventArgs<bool>> IsTargetValidChanged;

        event EventHandler<ValueChangedEventArgs<double>> BlockPositionXChanged;
        event EventHandler<ValueChangedEventArgs<double>> BlockPositionYChanged;

        /// <summary>
        /// These three collection events use the standard NotifyCollectionChanged arguments for the
        /// Ports, Properties and InterchangeableInputs lists.
        /// </summary>
        event NotifyCollectionChangedEventHandler PortsChanged;
        event NotifyCollectionChangedEventHandler PropertiesChanged;
        event NotifyCollectionChangedEventHandler InterchangeableInputsChanged;

        event EventHandler<ValueChangedEventArgs<bool>> UpdateTransactionChanged;

        string TargetDisplayName { get; set; }

        WorkflowScheduleModes ScheduleMode { get; set; }

        Guid CollaborationInstance { get; set; }

        string DisplayName { get; set; }

        string Identifier { get; set; }

        string TargetId { get; set; }

        string HardwareId { get; set; }

        /// <summary>
        ///     True, if the block is valid, false otherwise.
        /// </summary>
        bool IsValid { get; }

        bool IsTargetValid { get; set; }

        double ConnectorNameMinWidth { get; }

        double X { get; set; }
        double Y { get; set; }

        /// <summary>
        /// Id is a read-only Guid, separate from the settable string Identifier.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The workflow model that holds this block.
        /// </summary>
        IDesignTimeWorkflowModel Owner { get; }

        IBlockType Type { get; }
        ReadOnlyCollection<IDesignTimePort> Ports { get; }
        ReadOnlyCollection<IDesignTimeBlockProperty> Properties { get; }
        ReadOnlyCollection<IDesignTimeInterchangeableInput> InterchangeableInputs { get; }

        /// <summary>
        /// Kept as a plain object; the internal data type interface takes such a token when copying
        /// a design-time property value to runtime.
        /// </summary>
        object SecurityToken { get; }
        Guid ShowTab { get; set; }

        bool IsLoading { get; }

        bool CalculationFailed { get; set; }

        void BeginUpdate();
        void EndUpdate();

        /// <summary>
        /// The property itself also exposes CurrentDataType and AvailableDataTypes through
        /// IDesignTimeDataTypeChangable.
        /// </summary>
        void SetPropertyDataType(IDesignTimeBlockProperty property, DataTypes.IBlockDataType newDataType);

        /// <summary>
        /// Reads the persisted shape described by IPersistentWorkflowBlock; the logger defaults to
        /// null and withoutTargetId to false, and the result reports success.
        /// </summary>
        bool LoadPersistentBlock(IPersistentWorkflowBlock source, ILog logTarget = null, bool withoutTargetId = false);

        IDesignTimeBlockProperty GetProperty(BlockPropertyDescriptor descriptor);

        /// <summary>
        /// Typed overload: the descriptor's generic design-time type fixes the property's value
        /// type, so no cast from object is needed.
        /// </summary>
        IDesignTimeBlockProperty<TDesignTimeValueType> GetProperty<TDesignTimeValueType, TRuntimeValueType>(
            BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor);

        TDesignTimeValueType
            GetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(
                BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor);

        void SetPropertyValue<TDesignTimeValueType, TRuntimeValueType>(
            BlockPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> descriptor, TDesignTimeValueType value);

        IDesignTimePort FindPortByIdentifier(string identifier);

        /// <summary>
        /// Same lookup, also reporting an index through portIndex.
        /// </summary>
        IDesignTimePort FindPortByIdentifier(string identifier, out int portIndex);

        /// <summary>
        /// Reports two indexes because a property can also sit as the content of an interchangeable
        /// input, since IDesignTimeBlockProperty extends IInterchangeableInputContent.
        /// </summary>
        IDesignTimeBlockProperty FindPropertyByIdentifier(string identifier, out int foundPropertyIndex, out int foundInterchangeableIndex);

        IDesignTimeBlockProperty FindPropertyByIdentifier(string identifier);

        IDesignTimeInterchangeableInput FindInputByIdentifier(string identifier);

        IDesignTimeInterchangeableInput FindInputByIdentifier(string identifier, out int index);

        IDesignTimePort GetPort(IPortDescriptor descriptor);

        IDesignTimeInterchangeableInput GetInput(InterchangeableInputDescriptor descriptor);

        /// <summary>
        /// The saved text is passed by ref, so an implementation can replace the caller's string in
        /// place.
        /// </summary>
        void OverrideSavedPropertyValue(IDesignTimeBlockProperty property, ref string savedValue);

        void OnParentModelLoaded();
    }
}
