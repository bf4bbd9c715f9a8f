/*
 * Block input slot that holds either a data port or a property as its content and can switch
 * between the two. A switch builds the new content from the input descriptor, carries over the
 * data type and display name, lets the owning block see the change before and after, raises its
 * own events, and only then disconnects a replaced port. Loading from persistence first switches
 * to the stored kind, then loads the port or, after matching the stored value type, the property
 * value.
 */
using System;
using Torverex.Contracts;
using Torverex.Contracts.Internal.EventArgs;
using log4net;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
	public sealed class DesignTimeInterchangeableInput : IDesignTimeInterchangeableInput
	{
		public DesignTimeInterchangeableInput(IDesignTimeBlock owner,
			InterchangeableInputDescriptor descriptor,
			IInterchangeableInputContent content)
		{
			CurrentContent = content;
			InputDescriptor = descriptor;
			Owner = owner;
		}

		/// <summary>
		/// With no content, both names read as empty strings.
		/// </summary>
		public string Identifier => CurrentContent == null
			? string.Empty
			: CurrentContent.Identifier;

		public string Displayname => CurrentContent == null
			? string.Empty
			: CurrentContent.DisplayName;

		public InterchangeableInputDescriptor InputDescriptor { get; }

		public IInterchangeableInputContent CurrentContent { get; private set; }

		public InterchangeableInputType CurrentContentType
		{
			get
			{
				// Any subclass of DesignTimePort counts as a port and everything else as a
				// property; this dereferences CurrentContent, so content must be set.
				return CurrentContent.GetType().IsSubclassOf(typeof(DesignTimePort))
					? InterchangeableInputType.Port
					: InterchangeableInputType.Property;
			}
			set
			{
				var oldValue = CurrentContentType;
				if (value == oldValue)
				{
					return;
				}

				// The old content is kept for the owner notification, both events and the later
				// disconnect.
				var orgContent = CurrentContent;

				((IBlockChangeNotificationTarget)Owner).NotifyInterchangeableInputTypeChanging(this, value);

				if (value == InterchangeableInputType.Port)
				{
					// The new port takes the old property's data type; the port setter ignores it
					// if the port descriptor does not list that type.
					CurrentContent = InputDescriptor.PortDescriptor.CreateDesignTimePort(Owner);
					
					((IDesignTimeDataPort)CurrentContent).CurrentDataType =
						((IDesignTimeBlockProperty)orgContent).CurrentDataType;
				}
				else
				{
					// If the port's type is one the property descriptor lists, a descriptor
					// specialised for that type is built; otherwise the base property descriptor
					// is used.
					var currentDataType = ((IDesignTimeDataPort)orgContent).CurrentDataType;
					var propertyDescriptor = InputDescriptor.PropertyDescriptor;
					for (var i = 0; i < propertyDescriptor.DataTypes.Length; i++)
					{
						var dataType = propertyDescriptor.DataTypes[i];
						if (dataType == currentDataType)
						{
							propertyDescriptor = ((IBlockDataTypeInternal)currentDataType).CreateSuitableDescriptor(
								InputDescriptor.PropertyDescriptor);
							break;
						}
					}
					CurrentContent = propertyDescriptor.CreateDesignTimeInstance(Owner);
				}

				// The user-visible name carries over across the switch.
				CurrentContent.DisplayName = orgContent.DisplayName;

				((IBlockChangeNotificationTarget)Owner).NotifyInterchangeableInputTypeChanged(this, orgContent);

				CurrentContentTypeChanged?.Invoke(this,
					new ValueChangedEventArgs<InterchangeableInputType>(oldValue, value));

				CurrentContentChanged?.Invoke(this,
					new ValueChangedEventArgs<IInterchangeableInputContent>(orgContent, CurrentContent));

				// The old port is disconnected only after the owner notifications and events, so
				// handlers still see its connections.
				if (oldValue == InterchangeableInputType.Port)
				{
					var port = (IDesignTimePort)orgContent;
					port.Disconnect();
				}

				if (Owner.Owner.SilentUpdate)
				{
					return;
				}

				Owner.Owner.IsDirty = true;
			}
		}

		public IDesignTimeBlock Owner { get; }

		public event EventHandler<ValueChangedEventArgs<InterchangeableInputType>>
			CurrentContentTypeChanged;

		public event EventHandler<ValueChangedEventArgs<IInterchangeableInputContent>>
			CurrentContentChanged;


		/// <summary>
		/// Swaps the content without owner notifications, events or the dirty flag, disconnects a
		/// replaced port and returns the old content to the caller.
		/// </summary>
		public IInterchangeableInputContent ChangeContent(IInterchangeableInputContent newContent)
		{
			var oldContent = CurrentContent;
			CurrentContent = newContent;

			if (oldContent is IDesignTimePort port)
			{
				port.Disconnect();
			}

			return oldContent;
		}

		public bool LoadPersistentInput(IPersistentWorkflowInterchangeableInput source, IDesignTimeBlock owner,
			ILog logTarget = null)
		{
			if (logTarget == null)
			{
				logTarget = Owner.Owner.Log;
			}
			var isLoaded = false;
			switch (source.Type)
			{
				case InterchangeableInputType.Port:

					// This goes through the CurrentContentType setter, so owner notifications,
					// events and the dirty flag apply, and it does nothing when the kind already
					// matches.
					CurrentContentType = InterchangeableInputType.Port;

					// A port entry whose nested port is not a data port is left unloaded and the method
					// returns false.
					if (source.Port.Type == PortClass.DataPort)
					{
						var isLoadedSuccessfully = ((IDesignTimePort)CurrentContent)
							.LoadPersistentPort(source.Port, logTarget);
						if (!isLoadedSuccessfully)
						{
							return false;
						}
						isLoaded = true;
					}
					break;
				case InterchangeableInputType.Property:
					CurrentContentType = InterchangeableInputType.Property;


					var currentProperty = source.Property;
					var uidProperty = (IDesignTimeBlockProperty)CurrentContent;
					if (source.Property.DisplayName != null)
					{
						uidProperty.DisplayName = source.Property.DisplayName;
					}
					// A stored value type that differs from the current one must be listed by the
					// descriptor. The property is then rebuilt for that type by direct assignment,
					// which raises no events, and it keeps its display name.
					if (currentProperty.ValueType != uidProperty.CurrentDataType.Name)
					{
						var validValueTypeFound = false;
						if (uidProperty.Descriptor.DataTypes != null)
						{
							for (var i = 0; i < uidProperty.Descriptor.DataTypes.Length; i++)
							{
								if (uidProperty.Descriptor.DataTypes[i].Name == currentProperty.ValueType)
								{
									validValueTypeFound = true;
									var suitableBaseProperty =
										((IBlockDataTypeInternal)uidProperty.Descriptor.DataTypes[i])
										.CreateSuitableDescriptor(uidProperty.Descriptor);
									CurrentContent = suitableBaseProperty.CreateDesignTimeInstance(Owner);
									CurrentContent.DisplayName = uidProperty.DisplayName;
									break;
								}
							}
						}
						if (!validValueTypeFound)
						{
							logTarget.ErrorFormat($"Invalid value type for property '{uidProperty.DisplayName}'" +
								$" from block id: {Owner.Id}. Type was: '{currentProperty.ValueType}'," +
								$" expected Type: '{uidProperty.CurrentDataType.Name}'");
							return false;
						}
					}

					// The property's current data type parses the value, and a failed parse fails
					// the whole load.
					var isValueLoaded = ((IDesignTimeBlockProperty)CurrentContent)
						.LoadPersistentValue(source.Property);

					if (!isValueLoaded)
					{
						return false;
					}

					isLoaded = true;
					break;
				default:
					// Any other stored kind is logged and rejected.
					logTarget.ErrorFormat($"Input has invalid Type: {source.Type}");
					return false;
			}
			return isLoaded;
		}
	}
}
