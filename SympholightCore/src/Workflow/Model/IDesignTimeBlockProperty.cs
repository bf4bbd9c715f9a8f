namespace SympholightCore.Workflow.Model
{
    using System;
    using System.Collections.ObjectModel;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// Describes a property of a workflow block.
    /// </summary>
    public interface IDesignTimeBlockProperty : IInterchangeableInputContent, IDesignTimeDataTypeChangable
    {
        /// <summary>
        /// Occurs when the value of this property is about to change.
        /// </summary>
        event EventHandler<DesignTimeBlockPropertyChangingEventArgs> PropertyChanging;

        /// <summary>
        /// Occurs when the value of this property has been changed.
        /// </summary>
        event EventHandler<DesignTimeBlockPropertyEventArgs> PropertyChanged;

        /// <summary>
        /// Occurs when the display value of this property has potentially changed.
        /// </summary>
        event EventHandler DisplayValueChanged;

        /// <summary>
        /// Gets the descriptor that was used to create this property.
        /// </summary>
        BlockPropertyDescriptor Descriptor { get; }

        /// <summary>
        /// The value of this property.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// A list that contains all possible values for this property, or null if there is no list.
        /// </summary>
        /// <seealso cref="IDesignTimeBlockProperty.Value"/>
        ReadOnlyObservableCollection<object> AvailableValues { get; }

        /// <summary>
        /// Indicates whether the <see cref="AvailableValues"/> list is used.
        /// </summary>
        bool AreAvailableValuesUsed { get; }

        /// <summary>
        /// Indicates whether the value of this property can be unset.
        /// </summary>
        bool CanUnsetValue { get; set; }

        /// <summary>
        /// Allows the value to be typed as free text, not only picked from AvailableValues.
        /// </summary>
        bool CanEditText { get; set; }

        /// <summary>
        /// Gets the value of this property.
        /// </summary>
        /// <returns>The value of this property.</returns>
        object GetValue();

        /// <summary>
        /// Sets the value of this property.
        /// </summary>
        /// <param name="value">The new value.</param>
        void SetValue(object value);

        /// <summary>
        /// Sets the value of this property using the given <see cref="IPersistentWorkflowProperty"/>.
        /// </summary>
        /// <param name="source">The persistent data that contains the value.</param>
        bool LoadPersistentValue(IPersistentWorkflowProperty source);

        /// <summary>
        /// Returns the value of this property as text.
        /// </summary>
        /// <returns>The text value of this property.</returns>
        string GetTextValue();

        /// <summary>
        /// Resets the value of this property to its initial value.
        /// </summary>
        void ResetToInitialValue();

        /// <summary>
        /// Raises DisplayValueChanged even when Value itself is unchanged, for example when the
        /// text form depends on other state.
        /// </summary>
        void NotifyPotentialDisplayValueChanged();
    }

    /// <summary>
    /// A strongly typed <see cref="IDesignTimeBlockProperty"/>.
    /// </summary>
    /// <typeparam name="TDesignTimeValueType">The type of the <see cref="IDesignTimeBlockProperty.Value"/> field.</typeparam>
    public interface IDesignTimeBlockProperty<TDesignTimeValueType> : IDesignTimeBlockProperty
    {
        /// <summary>
        /// The value of this property.
        /// </summary>
        new TDesignTimeValueType Value { get; set; }

        /// <summary>
        /// A list that contains all possible values for this property, or null if there is no list. <see cref="IDesignTimeBlockProperty.AvailableValues"/>.
        /// </summary>
        new ReadOnlyObservableCollection<TDesignTimeValueType> AvailableValues { get; }

        /// <summary>
        /// Compares two values of this property's type, which the text form alone cannot do.
        /// </summary>
        bool Equals(object objA, object objB);
    }
}
