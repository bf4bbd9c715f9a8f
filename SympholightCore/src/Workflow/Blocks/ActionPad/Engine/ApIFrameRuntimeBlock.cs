/*
 * Keeps an IFrame content object and its workflow block in sync in both directions. Values from
 * the VisibleIn and UrlIn properties and in ports are pushed into the content object through
 * SetVisible and SetUrl. Changes to the content's URL and visibility come back through the
 * RuntimeContent PropertyChanged subscription and are republished on UrlOut and IsVisibleOut. When
 * a new content object is bound, OnContentObjectChanged re-applies the current inputs to it.
 * RunInternal handles scheduled runs according to which port started the run.
 */
#region using Directives

using System;
using System.Collections.Generic;

using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;

using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

#endregion

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    /// <summary>
    /// Runtime side of an ApIFrameBlock, bound to an ApIFrameImpl content object through the
    /// generic base.
    /// </summary>
    internal sealed class ApIFrameRuntimeBlock : ContentBasedRuntimeBlock<ApIFrameImpl>
	{
		public ApIFrameRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
			                        RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier,
									string targetId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner,
				   notifyInitialized,
				   ApIFrameBlock.Type,
				   runtimeContent,
				   blockId,
				   designTimeBlockIdentifier,
				   scheduleMode, scheduleInstance, targetId)
		{
			// IsVisibleOut starts as true before any property, port or content value is known;
			// later steps overwrite it.
			RuntimeDataPort<bool> isVisibleOut =
				GetPort(ApIFrameBlock.IsVisibleOut);
			if (isVisibleOut != null)
			{
				isVisibleOut.SetValueFromOwner(this, true);
			}

			// The subscription ties this block to the shared RuntimeContent and is undone in
			// OnDestroy; without that, the content would keep this block alive and keep calling
			// into it.
			RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
		}

		protected override void OnDestroy()
		{
			// Guards against RuntimeContent having been cleared before destruction.
			if (RuntimeContent != null)
			{
				RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
			}

			base.OnDestroy();
		}

		protected override void OnPropertyCreated(RuntimeBlockProperty property)
		{
			base.OnPropertyCreated(property);

			// Mirrors the VisibleIn property to IsVisibleOut as soon as it is created, so the
			// output carries the configured value before any run.
			if (property.Descriptor.Identifier ==
			    ApIFrameBlock.VisibleIn.PropertyDescriptor.Identifier)
			{
				// A hard cast: a VisibleIn property that is not bool-typed throws
				// InvalidCastException here.
				RuntimeBlockProperty<bool> typedProperty = (RuntimeBlockProperty<bool>)property;
				RuntimeDataPort outPort =
					GetPort(ApIFrameBlock.IsVisibleOut);
				if (outPort != null)
				{
					outPort.SetValueFromOwner(this, typedProperty.Value);
				}
			}
		}

		protected override void OnPortCreated(RuntimePort port)
		{
			base.OnPortCreated(port);

			// Descriptors are matched by reference; the out port takes the in port's value as it
			// is when the port is created.
			if (port.PortDescriptor == ApIFrameBlock.VisibleIn.PortDescriptor)
			{
				RuntimeDataPort inPort = port as RuntimeDataPort;
				if (inPort != null)
				{
					RuntimeDataPort outPort =
						GetPort(ApIFrameBlock.IsVisibleOut);
					if (outPort != null)
					{
						outPort.SetValueFromOwner(this, inPort.CurrentValue);
					}
				}
			}
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			//set propertyvisibility since the content model is already loaded...
			RuntimeProperty visibleProp =
				RuntimeContentObject?.GetProperty(
					Torverex.Content.ActionPad.Controls.ContentModel.ApRect.PropertyVisible);
			if (visibleProp != null)
			{
				RuntimeDataPort isVisibleOut =
					GetPort(ApIFrameBlock.IsVisibleOut);
				if (isVisibleOut != null)
				{
					isVisibleOut.SetValueFromOwner(this, visibleProp.Value);
				}
			}
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			// Property changes are dropped while no content object exists; OnContentObjectChanged
			// applies the property values once one is bound.
			if (RuntimeContentObject != null)
			{
				if (property.Descriptor.Identifier == ApIFrameBlock.VisibleIn.PropertyDescriptor.Identifier)
				{
					// The type pattern silently ignores a property of an unexpected value type.
					if (property is RuntimeBlockProperty<bool> typedProperty)
					{
						RuntimeContentObject.SetVisible(typedProperty.Value);
					}
				}
				else if (property.Descriptor.Identifier == ApIFrameBlock.UrlIn.PropertyDescriptor.Identifier)
				{
					if (property is RuntimeBlockProperty<string> typedProperty)
					{
						RuntimeContentObject.SetUrl(typedProperty.Value);
					}
				}
			}
		}

		protected override bool RunInternal(object initiator, object initiatorDescriptor,
		                                    RuntimePort remoteInitiator,
		                                    out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			// Null means the block is waiting on nothing; only the VisibleIn branch can fill it.
			waitingForBlocks = null;
			bool success = false;

			// Returns false when no content object is bound, and otherwise true unless the
			// VisibleIn read fails.
			if (RuntimeContentObject != null)
			{
				success = true;
				// A run with no initiator or descriptor succeeds without changing anything.
				if (initiator != null && initiatorDescriptor != null)
				{
					if (initiatorDescriptor == ApIFrameBlock.UrlIn.PortDescriptor)
					{
						RuntimeDataPort<string> urlPort =
							GetPort(ApIFrameBlock.UrlIn.PortDescriptor) as RuntimeDataPort<string>;
						if (urlPort != null)
						{
							RuntimeContentObject.SetUrl(urlPort.CurrentValue);
						}
					}
					else if (initiatorDescriptor == ApIFrameBlock.VisibleIn.PortDescriptor)
					{
						RuntimeDataPort<bool> visiblePort =
							GetPort(ApIFrameBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
						bool newValue;
						// GetValue may list blocks that still have to run in waitingForBlocks;
						// visibility is applied only when the read succeeded and nothing is
						// pending.
						success = visiblePort.GetValue(visiblePort, out newValue, out waitingForBlocks);
						if (success && waitingForBlocks == null)
						{
							RuntimeContentObject.SetVisible(newValue);
						}
					}
					else if (initiatorDescriptor == ApIFrameBlock.IsVisibleOut)
					{
						// Out-port initiators republish the content's current state only while
						// _isRescheduling is set.
						if (_isRescheduling)
						{
							RuntimeDataPort<bool> outPort =
								GetPort(ApIFrameBlock.IsVisibleOut);
							outPort?.SetValueFromOwner(this, RuntimeContentObject.Data.IsVisible);
						}
					}
					else if (initiatorDescriptor == ApIFrameBlock.UrlOut)
					{
						if (_isRescheduling)
						{
							RuntimeDataPort<string> outPort =
								GetPort(ApIFrameBlock.UrlOut);
							outPort?.SetValueFromOwner(this, RuntimeContentObject.Data.Url);
						}
					}
				}
			}
			return success;
		}

		protected override void OnContentObjectChanged(ApIFrameImpl oldObject, ApIFrameImpl newObject)
		{
			base.OnContentObjectChanged(oldObject, newObject);

			// Order matters: URL from connections, then URL property, then visibility from
			// connections, then visibility property, so a later Set call overwrites an earlier one
			// and a property wins over a connected port.
			if (newObject != null)
			{
                if (GetPort(ApIFrameBlock.UrlIn.PortDescriptor) is RuntimeDataPort<string> urlInPort)
                {
                    // Applies each connected string out port's current value in turn, so the last
                    // connection's value is the one left set.
                    foreach (RuntimeConnection connection in urlInPort.Connections)
                    {
                        if (connection.OutPort is RuntimeDataPort<string> typedPort)
                        {
                            newObject.SetUrl(typedPort.CurrentValue);
                        }
                    }
                }

                if (GetPort(ApIFrameBlock.UrlIn.PortDescriptor) is RuntimeDataPort<string> urlPort)
				{
					// Stays true when no string out port is connected. For example, with no
					// connections UrlOut is refreshed from the new object's own URL instead of
					// keeping the previous object's value.
					bool hasANonInitPortConnection = true;
					foreach (RuntimeConnection connection in urlPort.Connections)
					{
						if (connection.OutPort is RuntimeDataPort<string> typedPort)
						{
							newObject.SetUrl(typedPort.CurrentValue);
							hasANonInitPortConnection = false;
							break;
						}
					}

					if (hasANonInitPortConnection)
					{
						RuntimeDataPort urlOutPort =
							GetPort(ApIFrameBlock.UrlOut);
						if (urlOutPort != null)
						{
							urlOutPort.SetValueFromOwner(this, newObject.Data.Url);
						}
					}
				}

				RuntimeBlockProperty<string> urlProperty =
					GetProperty(ApIFrameBlock.UrlIn.PropertyDescriptor) as RuntimeBlockProperty<string>;
				if (urlProperty != null)
				{
					// Runs after the connection loops, so when the property exists its value is
					// the URL the content ends up with.
					newObject.SetUrl(urlProperty.Value);
				}

				if (GetPort(ApIFrameBlock.VisibleIn.PortDescriptor) is RuntimeDataPort<bool> visiblePort) {
                    bool hasANonInitPortConnection = true;
                    
                    foreach (RuntimeConnection connection in visiblePort.Connections) {
                        if (connection.OutPort is RuntimeDataPort<bool> typedPort) {
                            newObject.SetVisible(typedPort.CurrentValue);
                            hasANonInitPortConnection = false;
                            break;
                        }
                    }

                    // Same rule as for the URL: with no bool out port connected, IsVisibleOut
                    // reports the new object's own visibility.
                    if (hasANonInitPortConnection) {
                        RuntimeDataPort isVisibleOutPort = GetPort(ApIFrameBlock.IsVisibleOut);
                        isVisibleOutPort?.SetValueFromOwner(this, newObject.Data.IsVisible);
                    }
                }

				RuntimeBlockProperty<bool> visibleProperty =
					GetProperty(ApIFrameBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
				if (visibleProperty != null)
				{
					newObject.SetVisible(visibleProperty.Value);
				}
			}
		}

		protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
		{
			base.OnPortConnected(connection);

			if (RuntimeContentObject != null)
			{
				// both in ports are init ports, when connected, ensure overriden value for content gets valid
				if (connection.InPort.PortDescriptor == ApIFrameBlock.UrlIn.PortDescriptor)
				{
					// GetCurrentUrl prefers the property value over the port's current value.
					RuntimeContentObject.SetUrl(GetCurrentUrl());
				}
				else if (connection.InPort.PortDescriptor == ApIFrameBlock.VisibleIn.PortDescriptor)
				{
					RuntimeContentObject.SetVisible(GetCurrentVisible());
				}
			}
		}
        
		private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> valueEventArgs)
		{
			ApIFrameImpl content = RuntimeContentObject;
			// The event fires for properties of any object in the shared RuntimeContent, so only
			// changes owned by this block's current content object reach its out ports.
			if (content != null && content == valueEventArgs.Value.OwnerObject)
			{
				if (valueEventArgs.Value.Description == Torverex.Content.ActionPad.Controls.ContentModel.ApIFrame.PropertyUrl)
				{
					RuntimeDataPort outPort =
						GetPort(ApIFrameBlock.UrlOut);
					if (outPort != null)
					{
						RuntimeProperty updatedProp = valueEventArgs.Value;
						outPort.SetValueFromOwner(this, updatedProp.Value);
					}
				}
				else if (valueEventArgs.Value.Description == Torverex.Content.ActionPad.Controls.ContentModel.ApRect.PropertyVisible)
				{
					RuntimeDataPort outPort =
						GetPort(ApIFrameBlock.IsVisibleOut);
					if (outPort != null)
					{
						RuntimeProperty updatedProp = valueEventArgs.Value;
						outPort.SetValueFromOwner(this, updatedProp.Value);
					}
				}
			}
		}

		/// <summary>
		/// Resolves the visibility to apply: the VisibleIn property if it is bool-typed, otherwise
		/// the VisibleIn port's current value, otherwise the default true.
		/// </summary>
		private bool GetCurrentVisible()
		{
			bool val = true; // default
			RuntimeBlockProperty visibleProperty =
				GetProperty(ApIFrameBlock.VisibleIn.PropertyDescriptor);
			if (visibleProperty is RuntimeBlockProperty<bool> typedProperty)
			{
				val = typedProperty.Value;
			}
			else
			{
				RuntimeDataPort<bool> visiblePort =
					GetPort(ApIFrameBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
				if (visiblePort != null)
				{
					val = visiblePort.CurrentValue;
				}
			}

			return val;
		}

		/// <summary>
		/// Resolves the URL in the same order as GetCurrentVisible: the typed property, then the
		/// UrlIn port, then the default.
		/// </summary>
		private string GetCurrentUrl()
		{
			string val = ""; // default
			RuntimeBlockProperty urlProperty =
				GetProperty(ApIFrameBlock.UrlIn.PropertyDescriptor);
			if (urlProperty is RuntimeBlockProperty<string> typedProperty)
			{
				val = typedProperty.Value;
			}
			else
			{
				RuntimeDataPort<string> urlPort =
					GetPort(ApIFrameBlock.UrlIn.PortDescriptor) as RuntimeDataPort<string>;
				if (urlPort != null)
				{
					val = urlPort.CurrentValue;
				}
			}

			return val;
		}
	}
}
