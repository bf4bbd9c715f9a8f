/*
 * Design-time block properties. The non-generic base keeps the descriptor, an object-typed list of
 * offered values and the change events, while the generic subclass stores the typed value and runs
 * every assignment through one pipeline. That pipeline lets the owning block validate or replace
 * the value, raises the changing and changed events unless the model is in silent update, notifies
 * the block, and marks the model dirty. Persisted values are parsed by the current data type and
 * then assigned through the same setter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Collections;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
	public abstract class DesignTimeBlockProperty : InterchangeableInputContent, IDesignTimeBlockProperty
	{
		/// <summary>
		/// Holds the descriptor's default type; the CurrentDataType setter passes type switches to
		/// the owner instead of writing this field.
		/// </summary>
		private readonly IBlockDataType _currentDataType;
		private readonly IDesignTimeWorkflowModel _model;
		private readonly ObservableRangeCollection<object> _availableValues;
		private bool _canEditText;

		public event EventHandler<DesignTimeBlockPropertyChangingEventArgs> PropertyChanging;
		public event EventHandler<DesignTimeBlockPropertyEventArgs> PropertyChanged;
		public event EventHandler<ValueChangedEventArgs<IBlockDataType>> DataTypeChanged;
		public event EventHandler DisplayValueChanged;

		public bool CanUnsetValue { get; set; } = true;

		protected DesignTimeBlockProperty(BlockPropertyDescriptor propertyDescriptor, IDesignTimeBlock owner)
			: base(owner, propertyDescriptor.Identifier, propertyDescriptor.DisplayName)
		{
			_model = owner.Owner;
			Descriptor = propertyDescriptor;
			_currentDataType = propertyDescriptor.Type;
			_availableValues = new ObservableRangeCollection<object>();
			AvailableValues = new ReadOnlyObservableCollection<object>(_availableValues);
		}

		public BlockPropertyDescriptor Descriptor { get; }

		public object Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		public abstract object GetValue();
		public abstract void SetValue(object value);

		public abstract bool LoadPersistentValue(IPersistentWorkflowProperty source);

		public IBlockDataType CurrentDataType
		{
			get { return _currentDataType; }
			// A requested type not listed in Descriptor.DataTypes is ignored without notice; a
			// listed one goes to Owner.SetPropertyDataType, and DataTypeChanged then reports the
			// previous and the requested type.
			set
			{
				if (value == _currentDataType)
				{
					return;
				}

				foreach (var descriptorDataType in Descriptor.DataTypes)
				{
					if (descriptorDataType != value)
					{
						continue;
					}

					var orgDataType = _currentDataType;
					Owner.SetPropertyDataType(this, value);
					DataTypeChanged?.Invoke(this,
						new ValueChangedEventArgs<IBlockDataType>(orgDataType, value));
					return;
				}
			}
		}

		public abstract string GetTextValue();

		public ReadOnlyObservableCollection<object> AvailableValues { get; }

		public bool AreAvailableValuesUsed { get; private set; }

		public bool CanEditText
		{
			// Free text editing is offered only for string-typed properties that also have an
			// available-values list and have CanEditText switched on.
			get
			{
				return AreAvailableValuesUsed
					&& _canEditText
					&& CurrentDataType == StringDataType.Instance;
			}
			set
			{
				_canEditText = value;
			}
		}

		IBlockDataType[] IDesignTimeDataTypeChangable.AvailableDataTypes
		{
			get
			{
				return Descriptor.DataTypes;
			}
		}

		public void ResetToInitialValue()
		{
			SetValue(Descriptor.GetInitialValue());
		}

		public void NotifyPotentialDisplayValueChanged()
		{
			DisplayValueChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void FirePropertyChanging(object newValue)
		{
			// In silent update mode neither event is raised, although callers still go on to
			// change the value.
			if (_model.SilentUpdate)
			{
				return;
			}
			// OldValue is read from Value, so this must run before the new value is stored.
			PropertyChanging?.Invoke(this,
				new DesignTimeBlockPropertyChangingEventArgs(this, Value, newValue));
		}

		protected void FirePropertyChanged()
		{
			if (_model.SilentUpdate)
			{
				return;
			}
			PropertyChanged?.Invoke(this,
				new DesignTimeBlockPropertyEventArgs(this));
		}

		/// <summary>
		/// Any call, even with an empty list, switches AreAvailableValuesUsed on, and nothing here
		/// switches it back off.
		/// </summary>
		protected void SetAvailableValues(IList<object> availableValues)
		{
			AreAvailableValuesUsed = true;
			_availableValues.ReplaceRange(availableValues);
		}
	}

	/// <summary>
	/// Typed property that stores the value as TDesignTimeValueType and keeps a typed copy of the
	/// available values beside the base's object list.
	/// </summary>
	public abstract class DesignTimeBlockProperty<TDesignTimeValueType> : DesignTimeBlockProperty,
		IDesignTimeBlockProperty<TDesignTimeValueType>
	{
		private readonly ObservableRangeCollection<TDesignTimeValueType> _availableValues;
		private TDesignTimeValueType _value;

		protected DesignTimeBlockProperty(BlockPropertyDescriptor propertyDescriptor,
			IDesignTimeBlock owner, TDesignTimeValueType initialValue)
			: base(propertyDescriptor, owner)
		{
			_availableValues = new ObservableRangeCollection<TDesignTimeValueType>();
			AvailableValues = new ReadOnlyObservableCollection<TDesignTimeValueType>(_availableValues);

			_value = initialValue;
		}

		public TDesignTimeValueType Value
		{
			get { return _value; }
			set
			{
				// Values that the overridable Equals below treats as equal stop here, with no
				// validation, events or dirty flag.
				if (Equals(_value, value))
				{
					return;
				}

				object newValue = value;
				// The owner can veto the change by returning false or rewrite newValue through
				// ref; a request of 12 rewritten to 10 is reported to PropertyChanging as 10 and
				// stored as 10.
				if (!((IBlockChangeNotificationTarget)Owner).ValidateBlockPropertyChanging(this, ref newValue))
				{
					return;
				}

				// The order matters: the hook and the changing event still see the old _value,
				// while the changed hook, the owner notification and the changed event see the new
				// one.
				OnValueChanging();
				FirePropertyChanging(newValue);

				if (!Equals(newValue, value))
				{
					_value = (TDesignTimeValueType)newValue;
				}
				else
				{
					_value = value;
				}

				OnValueChanged();
				((IBlockChangeNotificationTarget)Owner).NotifyBlockPropertyChanged(this);

				FirePropertyChanged();
				// The model is marked dirty even in silent update; only the events are suppressed
				// there.
				Owner.Owner.IsDirty = true;
			}
		}

		/// <summary>
		/// Derived properties can override this to change what counts as an unchanged value in the
		/// setter.
		/// </summary>
		public virtual bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		public new ReadOnlyObservableCollection<TDesignTimeValueType> AvailableValues { get; }

		public sealed override object GetValue()
		{
			return _value;
		}

		public sealed override void SetValue(object value)
		{
			// The cast throws for a value of another type, and for null when TDesignTimeValueType
			// is a value type.
			Value = (TDesignTimeValueType)value;
		}

		public override bool LoadPersistentValue(IPersistentWorkflowProperty source)
		{
			return OnAssignPersistentValue(source);
		}

		public sealed override string GetTextValue()
		{
			// Requires the current data type to implement the design-time interface for this value
			// type, otherwise the cast throws.
			return ((IDesignTimeBlockDataType<TDesignTimeValueType>)CurrentDataType).GetTextValueForDesignTime(_value);
		}

		/// <summary>
		/// Array-typed values are parsed from source.Values and all others from source.Value, with
		/// the descriptor's InitialValue handed to the parser as well. Only a successful parse is
		/// assigned, and through Value, so validation, events and the dirty flag apply to loading
		/// too.
		/// </summary>
		protected virtual bool OnAssignPersistentValue(IPersistentWorkflowProperty source)
		{
			TDesignTimeValueType value;
			var isValueApplied = typeof(TDesignTimeValueType).IsArray
				? ((IDesignTimeBlockArrayDataType<TDesignTimeValueType>)CurrentDataType).ParseTextValuesForDesignTime(source.Values,
					((IDesignTimeBlockPropertyDescriptor<TDesignTimeValueType>)Descriptor).InitialValue, out value)
				: ((IDesignTimeBlockDataType<TDesignTimeValueType>)CurrentDataType).ParseTextValueForDesignTime(
					source.Value,
					((IDesignTimeBlockPropertyDescriptor<TDesignTimeValueType>)Descriptor).InitialValue, out value);

			if (isValueApplied)
			{
				Value = value;
			}

			return isValueApplied;
		}

		protected virtual void OnValueChanging()
		{
		}

		protected virtual void OnValueChanged()
		{
		}

		/// <summary>
		/// Keeps both lists in step: the base gets boxed copies and this class the typed items.
		/// Passing null empties both lists but still marks available values as used.
		/// </summary>
		internal void SetAvailableValues(params IList<TDesignTimeValueType> availableValues)
		{
			if (availableValues != null)
			{
				var valueBoxes = new object[availableValues.Count];
				for (var i = 0; i < availableValues.Count; i++)
				{
					valueBoxes[i] = availableValues[i];
				}
				base.SetAvailableValues(valueBoxes);
				_availableValues.ReplaceRange(availableValues);
			}
			else
			{
				base.SetAvailableValues(new object[0]);
				_availableValues.Clear();
			}
		}
	}

	public sealed class DesignTimeBlockPropertyEventArgs : EventArgs
	{
		public DesignTimeBlockPropertyEventArgs(IDesignTimeBlockProperty property)
		{
			Property = property;
		}

		public IDesignTimeBlockProperty Property { get; }
	}

	public sealed class DesignTimeBlockPropertyChangingEventArgs : EventArgs
	{
		public DesignTimeBlockPropertyChangingEventArgs(IDesignTimeBlockProperty property,
			object oldValue, object newValue)
		{
			Property = property;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public IDesignTimeBlockProperty Property { get; }
		public object OldValue { get; }
		public object NewValue { get; }
	}
}
