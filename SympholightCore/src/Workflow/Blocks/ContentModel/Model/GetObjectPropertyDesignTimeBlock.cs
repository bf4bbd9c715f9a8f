/*
 * Design-time block that reads one property of a chosen content object. When the Object property
 * changes, it moves its event subscriptions from the old object's owner to the new one. It also
 * rebuilds the property list (existing IsEventBased and Object properties, plus a Target Property
 * selector filled with the object's runtime properties) and rebuilds the ports. Choosing a target
 * replaces the output data port with one typed for that property. UpdatePorts assembles the ports
 * from the three descriptor fields. Owner events clear Object when the object is removed or
 * released, and refresh the display name on rename.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Base.Data;
using Torverex.Content.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
	internal sealed class GetObjectPropertyDesignTimeBlock : EventTriggeredDesignTimeBlock
	{
		//
		// Core
		//

		#region Constructors

		public GetObjectPropertyDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : 
			base(owner, GetObjectPropertyBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
		{
			// No run event port until IsEventBased is set to true, which is handled at the end of
			// OnPropertyChanged.
			_runInEventPortDescriptor = null;
		}

		#endregion

		#region Protected methods

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Detaches from the owner so it stops calling this destroyed block. Removal with a
			// freshly created delegate works because delegates to the same method and target
			// compare equal.
			if (_contentObject != null)
			{
				_contentObject.Owner.ReleaseSuggested -= new EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<DesignTimeContentObject>>(HandleDesignTimeContentReleaseSuggested);
				_contentObject.Owner.PropertyChanged -= new EventHandler<DesignTimePropertyEventArgs>(HandleDesignTimeContentPropertyChanged);
				_contentObject.Owner.ElementsChanged -= new NotifyCollectionChangedEventHandler(HandleDesignTimeContentElementsChanged);
			}
		}

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			if (property.Descriptor == GetObjectPropertyBlock.PropertyObject)
			{
				// Unsubscribe from the previous object's owner before _contentObject is replaced,
				// or its events would keep reaching this block.
				if (_contentObject != null)
				{
					_contentObject.Owner.ReleaseSuggested -= new EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<DesignTimeContentObject>>(HandleDesignTimeContentReleaseSuggested);
					_contentObject.Owner.PropertyChanged -= new EventHandler<DesignTimePropertyEventArgs>(HandleDesignTimeContentPropertyChanged);
					_contentObject.Owner.ElementsChanged -= new NotifyCollectionChangedEventHandler(HandleDesignTimeContentElementsChanged);
				}

				_contentObject = ((ContentObjectDesignTimeBlockProperty)property).Value;

				if (_contentObject != null)
				{
					_contentObject.Owner.ReleaseSuggested += new EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<DesignTimeContentObject>>(HandleDesignTimeContentReleaseSuggested);
					_contentObject.Owner.PropertyChanged += new EventHandler<DesignTimePropertyEventArgs>(HandleDesignTimeContentPropertyChanged);
					_contentObject.Owner.ElementsChanged += new NotifyCollectionChangedEventHandler(HandleDesignTimeContentElementsChanged);
					TargetDisplayName = _contentObject.ToString();
				}

				// With no object, the target selector and output port are dropped and the property
				// list shrinks to IsEventBased and Object only.
				if (_contentObject == null)
				{
					_targetProperty = null;
					_outputValueDataPortDescriptor = null;

					IDesignTimeBlockProperty[] dt = CreateInitialPropertyList().ToArray();

					SetProperties(dt);

					TargetDisplayName = String.Empty;
				}
				else
				{
					// The previous selection is read before the property list is replaced, so it
					// survives a switch to an object that has a property with the same identifier.
					StringDescriptionPair currentSelection = GetTargetPropertyValue();
					bool currentSelectionFound = false;
					List<StringDescriptionPair> availableValues = new List<StringDescriptionPair>();
					// Only runtime properties are offered. Example: previous selection "X", and
					// the new object has runtime properties "A" and "X"; both are listed, and the
					// output port is the one built for "X".
					for (int i = 0; i < _contentObject.Type.ContentClass.InheritedProperties.Count; i++)
					{
						ContentObjectPropertyDescriptor propertyDescriptor = _contentObject.Type.ContentClass.InheritedProperties[i];
						if (propertyDescriptor.IsRuntimeProperty)
						{
							DataPortDescriptor outputPort = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(propertyDescriptor, PortDirection.Out, AllowedPortModes.Active, "Output Value", GetObjectPropertyBlock.PropertyIdentifierOutputValue);
							if (outputPort != null)
							{
								availableValues.Add(new StringDescriptionPair(propertyDescriptor.Identifier, propertyDescriptor.DisplayName));
								if ((currentSelection != null) && (propertyDescriptor.Identifier == currentSelection.Id))
								{
									outputPort.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
									_outputValueDataPortDescriptor = outputPort;
									currentSelectionFound = true;
								}
							}
						}
					}

					// If the new object has no runtime property matching the old selection (or
					// there was none), the selection, output port and selector are reset, so the
					// block shows an empty choice.
					if (!currentSelectionFound)
					{
						currentSelection = null;
						_outputValueDataPortDescriptor = null;
						_targetProperty = null;
					}

					List<IDesignTimeBlockProperty> availableProperties = CreateInitialPropertyList();
					StringDescriptionPairBlockPropertyDescriptor propDescr = new StringDescriptionPairBlockPropertyDescriptor(GetObjectPropertyBlock.PropertyIdentifierTargetObject, "Target Property",
						currentSelection, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Select the object property to get.", GetObjectPropertyBlock.TargetSettingsCategoryText);
					// A new selector is created on every object change. The cast relies on
					// CreateDesignTimeProperties returning this property class for a
					// StringDescriptionPair descriptor.
					_targetProperty = (ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)CreateDesignTimeProperties(propDescr)[0];
					_targetProperty.SetAvailableValues(availableValues);
					availableProperties.Add(_targetProperty);

					SetProperties(availableProperties);
				}

				UpdatePorts();
			}
			else if (property == _targetProperty)
			{
				DesignTimeContentObject target = GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(GetObjectPropertyBlock.PropertyObject);

				// Fills in a missing selection Id from the display name before the lookup below,
				// which searches by Id.
				UpdateTargetProperty(target, ref _targetProperty);

				// The null-conditional chain gives a null descriptor when there is no object or no
				// selection, and the else branch then removes the output port.
				ContentObjectPropertyDescriptor propDescriptor = target?.Type.ContentClass.GetPropertyDescriptionByIdentifier(_targetProperty.Value?.Id);
				if ((propDescriptor != null) && propDescriptor.IsRuntimeProperty)
				{
					DataPortDescriptor newOutputPort = ContentModelDescriptorConverter.CreateWorkflowPortDescriptor(propDescriptor, PortDirection.Out, AllowedPortModes.Active, "Output Value", GetObjectPropertyBlock.PropertyIdentifierOutputValue);
					if (newOutputPort != null)
					{
						newOutputPort.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
						_outputValueDataPortDescriptor = newOutputPort;
					}
				}
				else
				{
					_outputValueDataPortDescriptor = null;
				}

				UpdatePorts();
			}

			// The base handler runs after this block's own updates; the IsEventBased check below
			// follows it.
			base.OnPropertyChanged(property);

			if (property.Descriptor == EventTriggeredBlock.IsEventBased)
			{
				// Turning event mode on adds the run event port; turning it off removes it.
				_runInEventPortDescriptor = ((IDesignTimeBlockProperty<bool>)property).Value ? EventTriggeredBlock.RunEvent : null;
				UpdatePorts();
			}
		}

		/// <summary>
		/// When a selection has a name but an empty Id, looks up the content-class property by
		/// display name and writes its identifier into that same selection object. Nothing changes
		/// if the name does not match.
		/// </summary>
		private static void UpdateTargetProperty(DesignTimeContentObject contentObject, ref ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> targetProperty)
		{
            StringDescriptionPair sel = targetProperty.Value;
            if (sel != null && string.IsNullOrEmpty(sel.Id))
            {
                ContentObjectPropertyDescriptor contentClassProperty = contentObject?.Type.ContentClass.GetPropertyDescriptionByDisplayName(sel.Name);
                if (contentClassProperty != null)
                {
                    sel.Id = contentClassProperty.Identifier;
                }
            }
        }

		/// <summary>
		/// Linear scan by identifier; returns null when no selector exists yet, for example before
		/// any object was chosen.
		/// </summary>
		private StringDescriptionPair GetTargetPropertyValue()
		{
			foreach (IDesignTimeBlockProperty blockProperty in base.Properties)
			{
				if (blockProperty.Descriptor.Identifier == GetObjectPropertyBlock.PropertyIdentifierTargetObject)
				{
					return ((ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair>)blockProperty).Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first property with the given identifier, or null when absent.
		/// </summary>
		private IDesignTimeBlockProperty GetProperty(string identifier)
		{
			foreach (IDesignTimeBlockProperty blockProperty in base.Properties)
			{
				if (blockProperty.Descriptor.Identifier == identifier)
				{
					return blockProperty;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Keeps the existing IsEventBased and Object properties, in that order, so their values
		/// survive a rebuild; any that is missing is simply left out.
		/// </summary>
		private List<IDesignTimeBlockProperty> CreateInitialPropertyList()
		{
			List<IDesignTimeBlockProperty> availableProperties = new List<IDesignTimeBlockProperty>();

			IDesignTimeBlockProperty dt = GetProperty(EventTriggeredBlock.IsEventBased.Identifier);
			if (dt != null)
			{
				availableProperties.Add(dt);
			}
			
			dt = GetProperty(GetObjectPropertyBlock.PropertyIdentifierObject);
			if (dt != null)
			{
				availableProperties.Add(dt);
			}

			return availableProperties;
		}

		/// <summary>
		/// Replaces the whole port set on every call: the output port first, then the run event
		/// port, each only when its field is set.
		/// </summary>
		private void UpdatePorts()
		{
			List<IPortDescriptor> portDescriptors = new List<IPortDescriptor>();
			if (_outputValueDataPortDescriptor != null)
			{
				portDescriptors.Add(_outputValueDataPortDescriptor);
			}
			if (_runInEventPortDescriptor != null)
			{
				portDescriptors.Add(_runInEventPortDescriptor);
			}

			SetPorts(CreateDesignTimePorts(portDescriptors));
		}

		#endregion

		#region Private helpers

		/// <summary>
		/// Clears the Object property when the owner's collection reports this block's object among
		/// the removed items.
		/// </summary>
		private void HandleDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if ((_contentObject != null) && (e.OldItems != null))
			{
				if (e.OldItems.Contains(_contentObject))
				{
					SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(GetObjectPropertyBlock.PropertyObject, null);
				}
			}
		}

		private void HandleDesignTimeContentPropertyChanged(object sender, DesignTimePropertyEventArgs e)
		{
			if (e.Property != null)
			{
				// Only identifier or display-name changes, and only on this block's own object,
				// refresh TargetDisplayName.
				if ((e.Property == e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyIdentifier)) || (e.Property == e.Property.OwnerObject.GetProperty(BaseContentClass.PropertyDisplayName)))
				{
					if (e.Property.OwnerObject == _contentObject)
					{
						TargetDisplayName = _contentObject.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Clears Object when its owner suggests releasing exactly this block's object; other
		/// objects are ignored.
		/// </summary>
		private void HandleDesignTimeContentReleaseSuggested(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<DesignTimeContentObject> e)
		{
			if (e.Value == _contentObject)
			{
				SetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(GetObjectPropertyBlock.PropertyObject, null);
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// The selected object; its Owner is the source of all three subscribed events.
		/// </summary>
		private DesignTimeContentObject _contentObject;

		/// <summary>
		/// The selector in the current property list, or null when no object is set.
		/// </summary>
		private ValueDescriptionPairDesignTimeBlockProperty<StringDescriptionPair> _targetProperty;
		/// <summary>
		/// Output port for the chosen property, or null when none is chosen or found.
		/// </summary>
		private DataPortDescriptor _outputValueDataPortDescriptor;
		private EventInPortDescriptor _runInEventPortDescriptor;

		#endregion
	}
}
