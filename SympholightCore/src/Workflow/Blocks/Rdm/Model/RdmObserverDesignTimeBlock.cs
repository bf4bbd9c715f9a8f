using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
	/// <summary>
	/// A <see cref="DesignTimeBlock"/> for the <see cref="RdmObserverBlock"/>.
	/// </summary>
	internal sealed class RdmObserverDesignTimeBlock : DesignTimeBlock
	{
		/// <summary>
		/// The types of a <see cref="IDeviceFunctionClass"/> that are supported by the <see cref="RdmObserverBlock"/>.
		/// </summary>
		private static readonly HashSet<DeviceFunctionClass> _supportedLayoutClassTypes = new HashSet<DeviceFunctionClass>
		{
			IntensityFaderFuncSpec.Class,
			RgbFaderFuncSpec.Class
		};

		/// <summary>
		/// The <see cref="RdmObserverBlockUpdaterManager"/> that is attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;

		/// <summary>
		/// The <see cref="SympholightRdmManager"/> that is attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private readonly SympholightRdmManager _rdmManager;

		/// <summary>
		/// The <see cref="LayoutModel"/> that is attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private readonly LayoutModel _layoutModel;

		/// <summary>
		/// The <see cref="ISynchronizationTarget"/> that is attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private readonly ISynchronizationTarget _synchronizationTarget;

		/// <summary>
		/// The <see cref="RdmObserverBlockUpdater"/> that is attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private RdmObserverBlockUpdater _blockUpdater;

		/// <summary>
		/// The dynamic block properties.
		/// </summary>
		/// <remarks>
		/// <example>
		/// Example:
		/// <code language="cs">
		/// var foo = this._dynamicBlockProperties[0][0];
		/// </code>
		/// </example>
		/// </remarks>
		private readonly List<List<IDesignTimeBlockProperty>> _dynamicBlockProperties;

		/// <summary>
		/// The static block properties.
		/// </summary>
		/// <remarks>
		/// First <see cref="IDesignTimeBlockProperty"/> of the <see cref="RdmObserverBlock"/>.
		/// </remarks>
		private readonly List<IDesignTimeBlockProperty> _staticBlockProperties;

		/// <summary>
		/// The dynamic block ports.
		/// </summary>
		/// <remarks>
		/// <example>
		/// Example:
		/// <code language="cs">
		/// var foo = this._blockPorts[0][0];
		/// </code>
		/// </example>
		/// </remarks>
		private readonly List<List<IDesignTimePort>> _blockPorts;

		/// <summary>
		/// A <see cref="HashSet{T}"/> of <see cref="RdmIdentifier"/>s that can be selected for this <see cref="RdmObserverDesignTimeBlock"/>'s <see cref="RdmObserverBlock.PropertyTargetOfBlock"/>.
		/// </summary>
		private readonly HashSet<RdmIdentifier> _observedRdmIdentifiers = new HashSet<RdmIdentifier>();

		/// <summary>
		/// Initializes a new instance of the <see cref="RdmObserverDesignTimeBlock"/> class.
		/// </summary>
		/// <param name="owner">
		/// The <see cref="IDesignTimeWorkflowModel"/> that will own this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </param>
		/// <param name="posX">
		/// See <see cref="Block.Left"/>.
		/// </param>
		/// <param name="posY">
		/// See <see cref="Block.Top"/>.
		/// </param>
		/// <param name="tabView">
		/// See <see cref="Block.TabView"/>.
		/// </param>
		/// <param name="blockId">
		/// See <see cref="Block.ID"/>.
		/// </param>
		/// <param name="scheduleMode">
		/// See <see cref="Block.ScheduleMode"/>.
		/// </param>
		/// <param name="scheduleInstance">
		/// See <see cref="Block.ScheduleInstance"/>.
		/// </param>
		/// <param name="blockUpdaterManager">
		/// See <see cref="_blockUpdaterManager"/>.
		/// </param>
		/// <param name="rdmManager">
		/// See <see cref="_rdmManager"/>.
		/// </param>
		/// <param name="layoutModel">
		/// See <see cref="_layoutModel"/>.
		/// </param>
		/// <param name="synchronizationTarget">
		/// See <see cref="_synchronizationTarget"/>.
		/// </param>
		public RdmObserverDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, RdmObserverBlockUpdaterManager blockUpdaterManager, SympholightRdmManager rdmManager, LayoutModel layoutModel, ISynchronizationTarget synchronizationTarget) : base(owner, RdmObserverBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
		{
			this._blockUpdaterManager = blockUpdaterManager;
			this._rdmManager = rdmManager;
			this._layoutModel = layoutModel;
			this._synchronizationTarget = synchronizationTarget;

			this._dynamicBlockProperties = new List<List<IDesignTimeBlockProperty>>();
			// Snapshot of the base properties taken before any dynamic or target-specific property
			// is added; GetAllProperties always rebuilds the full list from this snapshot first,
			// so it must hold only the fixed properties.
			this._staticBlockProperties = new List<IDesignTimeBlockProperty>(this.Properties.ToList());
			this._blockPorts = new List<List<IDesignTimePort>>();

			// Every subscription made here has a matching unsubscription in OnDestroy; adding a
			// new one without removing it there keeps this block alive through the source's event
			// list.
			this.ModelManager.RunTimeModel.TopologyElementChanged += this.HandleRdmTopologyElementChanged;
            this._rdmManager.RdmDeviceDiscoveryEvent += this.HandleRdmDeviceDiscovered;
			this._layoutModel.LayoutGroupsListChanged += this.HandleLayoutModelLayoutGroupsListChanged;
            _layoutModel.LayoutsListChanged += this.HandleLayoutModelLayoutsChanged;

			// Ensure all properties that depend on the value of another property are in a valid state
			RdmObserverBlockTarget target = this.GetPropertyValue<RdmObserverBlockTarget, RdmObserverBlockTarget>(RdmObserverBlock.PropertyTargetOfBlock);
			this.HandleTargetOfBlockPropertyChanged(target);
			this.HandleNumberOfParametersPropertyChanged((int)this.GetPropertyValue<long, long>(RdmObserverBlock.PropertyNumberOfParameters));
            // Registers name-change handlers on layouts that already exist; later additions are
            // picked up through the Layouts CollectionChanged handler subscribed above.
            RegisterLayoutEvents(_layoutModel.Layouts);
		}

		#region Properties

		/// <summary>
		/// Gets the <see cref="RdmModelManager"/> attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		public RdmModelManager ModelManager
		{
			get { return this._rdmManager.ModelManager; }
		}

		/// <summary>
		/// Gets a read-only <see cref="ReadOnlyCollection{T}"/> of all <see cref="RdmIdentifier"/>s that are observed by this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		public ReadOnlyCollection<RdmIdentifier> ObservedRdmDevicesReadOnly
		{
			get
			{
				// The set is rewritten from the updater's collection-changed handler, so readers
				// get a copied list taken under the same lock rather than the live set.
				lock (this._observedRdmIdentifiers)
				{
					return this._observedRdmIdentifiers.ToList().AsReadOnly();
				}
			}
		}

		#endregion Properties

		#region Overrides

		/// <see cref="DesignTimeBlock.OnPropertyChanged"/>
		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			// Both pairs stay null unless the layout or layout-group property changed, so the
			// updater check at the end runs only for those two properties.
			ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutProperty = null;
			ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutGroupProperty = null;
			if (property.Descriptor == RdmObserverBlock.PropertyNumberOfParameters)
			{
				this.HandleNumberOfParametersPropertyChanged(((IDesignTimeBlockProperty<long>) property).Value);
			}
			else if (property.Descriptor == RdmObserverBlock.PropertyTargetOfBlock)
			{
				this.HandleTargetOfBlockPropertyChanged(((IDesignTimeBlockProperty<RdmObserverBlockTarget>) property).Value);
			}
			else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfSingleDevice)
			{
				this.HandleDeviceIdentifierPropertyChanged(property);
			}
			else if (property.Descriptor.Identifier.Contains("IdParameter "))
			{
				this.HandleParameterIdentifierPropertyChanged(property);
			}
			else if (property.Descriptor.Identifier.Contains("MinCondition ") || property.Descriptor.Identifier.Contains("MaxCondition "))
			{
				this.HandleConditionPropertyChanged(property);
			}
			else if (property.Descriptor.Identifier.Contains("ParameterText "))
			{
				int id = RdmObserverBlock.GetIdFromIdentifier(property.Descriptor.Identifier);
				this.RenameDynamicPortsAndProperties(id, property.Value.ToString());
			}
			else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfLayout)
			{
				layoutProperty = property as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
				layoutGroupProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
				if (layoutProperty != null)
				{
					this.HandleCurrentLayoutPropertyChanged(layoutProperty.Value.Id);
				}
			}
			else if (property.Descriptor == RdmObserverBlock.PropertyIdentifierOfLayoutGroup)
			{
				layoutGroupProperty = property as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
				layoutProperty =
					this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
			}
			// A changed layout or group recreates the updater only when the resolved group differs
			// from the one it watches; an unchanged group keeps the existing updater.
			if (layoutProperty != null && layoutGroupProperty != null)
			{
				Layout layout = this._layoutModel.GetLayout(layoutProperty.Value.Id);
				// A group id not found in the selected layout resolves to null, which destroys any
				// updater and creates none.
				LayoutGroup group = layout != null ? layout.Groups.FirstOrDefault(g => layoutGroupProperty.Value.Id.Equals(g.ID)) : null;
				if (this._blockUpdater != null)
				{
					bool unregister = this._blockUpdater.CurrentGroup != group;
					if (unregister)
					{
						this.DestroyBlockUpdater();
					}
				}

				if (this._blockUpdater == null && group != null)
				{
					this.CreateBlockUpdater(group);
				}
			}
		}

		/// <see cref="DesignTimeBlock.OnPropertyIsChanging"/>
		protected override bool OnPropertyIsChanging(IDesignTimeBlockProperty property, ref object newValue)
		{
			if (!base.OnPropertyIsChanging(property, ref newValue))
			{
				return false;
			}

			// Negative counts are refused here before they are stored;
			// HandleNumberOfParametersPropertyChanged also clamps to zero as a second guard.
			if (property.Descriptor == RdmObserverBlock.PropertyNumberOfParameters && (long) newValue < 0)
			{
				throw new ArgumentException("Number Of Parameters value needs to be at least zero.");
			}

			return true;
		}

		/// <see cref="DesignTimeBlock.OnDestroy"/>
		protected override void OnDestroy()
		{
			// The base runs first, so _isDestroyed is already set when any queued synchronized
			// populate call runs, and those calls then return early.
			base.OnDestroy();

			this.ModelManager.RunTimeModel.TopologyElementChanged -= this.HandleRdmTopologyElementChanged;
            this._rdmManager.RdmDeviceDiscoveryEvent -= this.HandleRdmDeviceDiscovered;
			this._layoutModel.LayoutGroupsListChanged -= this.HandleLayoutModelLayoutGroupsListChanged;
            this._layoutModel.LayoutsListChanged -= this.HandleLayoutModelLayoutsChanged;
            // Uses the current Layouts collection, so layouts removed earlier must already have
            // been unregistered by the Remove branch of the collection handler.
            UnregisterLayoutEvents(_layoutModel.Layouts);

			// Destroyed last so the identifier handler is detached and the observed set cleared
			// after the event sources above stop firing.
			this.DestroyBlockUpdater();
		}

		#endregion Overrides

		#region Private Methods

		/// <summary>
		/// Creates an <see cref="RdmObserverBlockUpdater"/> for this <see cref="RdmObserverDesignTimeBlock"/> using the <see cref="_blockUpdaterManager"/>. Then calls <see cref="RdmObserverBlockUpdater.Prepare"/> on the <paramref name="layoutGroup"/>.
		/// </summary>
		/// <param name="layoutGroup">
		/// The <see cref="LayoutGroup"/> to register.
		/// </param>
		private void CreateBlockUpdater(LayoutGroup layoutGroup)
		{
			// The manager may hand back null through the out parameter; only a non-null updater
			// gets the handler and Prepare.
			this._blockUpdaterManager.Register(layoutGroup, out this._blockUpdater);
			if (this._blockUpdater != null)
			{
				// Subscribed before Prepare so identifiers added while preparing already reach the
				// observed set.
				((INotifyCollectionChanged)this._blockUpdater.Identifiers).CollectionChanged += this.HandleObservedRdmIdentifiersChanged;
				this._blockUpdater.Prepare();
			}
		}

		/// <summary>
		/// Destroys the <see cref="RdmObserverBlockUpdater"/> attached to this <see cref="RdmObserverDesignTimeBlock"/>.
		/// </summary>
		private void DestroyBlockUpdater()
		{
			if (this._blockUpdater != null)
			{
				((INotifyCollectionChanged)this._blockUpdater.Identifiers).CollectionChanged -= this.HandleObservedRdmIdentifiersChanged;
				// Passed by ref so the manager can null the field; afterwards a new updater is
				// created on the next group selection.
				this._blockUpdaterManager.Unregister(ref this._blockUpdater);
				lock (this._observedRdmIdentifiers)
				{
					this._observedRdmIdentifiers.Clear();
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="DesignTimeBlock.PropertyChanged"/> event for the <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>' <see cref="IDesignTimeBlockProperty"/>.
		/// </summary>
		/// <param name="property">
		/// The <see cref="IDesignTimeBlockProperty"/> that was changed.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated for all of the child <see cref="IDesignTimeBlockProperty"/>s that are prefixed with the <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleDeviceIdentifierPropertyChanged(IDesignTimeBlockProperty property)
		{
			for (int i = 0; i < this.Properties.Count; i++)
			{
				// Only editable parameter-id properties get new choices; the device value is
				// parsed once per such property and an unparsable value leaves the current choices
				// unchanged.
				if (this.Properties[i].CanEditText && this.Properties[i].Descriptor.Identifier.Contains("IdParameter "))
				{
					StringDesignTimeBlockProperty prop = this.Properties[i] as StringDesignTimeBlockProperty;
					if (prop != null)
					{
						StringDesignTimeBlockProperty stringProperty = property as StringDesignTimeBlockProperty;
						RdmDeviceIdWrapper wrapper;
						if (stringProperty != null && RdmDeviceIdWrapper.TryParse(stringProperty.Value, out wrapper))
						{
							prop.SetAvailableValues(RdmObserverBlock.GetAvailableParameterStrings(this.ModelManager, new List<RdmIdentifier> {wrapper.RdmIdentifier}));
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="DesignTimeBlock.PropertyChanged"/> event for <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>' <see cref="IDesignTimeBlockProperty"/>s.
		/// </summary>
		/// <param name="property">
		/// The <see cref="IDesignTimeBlockProperty"/> that was changed.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfAttributeId"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are set to new <see cref="string"/> <see cref="IDesignTimeBlockProperty.AvailableValues"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterText"/>
		/// </term>
		/// <description>
		/// The <see cref="IStringDesignTimeBlockProperty.Value"/> is updated to the <see cref="RdmParameterIdWrapper.DisplayName"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleParameterIdentifierPropertyChanged(IDesignTimeBlockProperty property)
		{
			int id = RdmObserverBlock.GetIdFromIdentifier(property.Descriptor.Identifier);
			// The id comes from the identifier suffix; ids past the current port rows are ignored,
			// which also drops a suffix that could not be parsed if it yields a negative or large
			// value.
			if (id <= this._blockPorts.Count - 1)
			{
				EnumDesignTimeBlockProperty<RdmObserverBlockTarget> targetProp = this.GetProperty<RdmObserverBlockTarget, RdmObserverBlockTarget>(RdmObserverBlock.PropertyTargetOfBlock) as EnumDesignTimeBlockProperty<RdmObserverBlockTarget>;
				StringDesignTimeBlockProperty parameterIdProp = this.FindPropertyByIdentifier($"IdParameter {id}") as StringDesignTimeBlockProperty;
				StringDesignTimeBlockProperty attributeProp = this.FindPropertyByIdentifier($"IdAttribute {id}") as StringDesignTimeBlockProperty;
				// A null target property falls to default and changes nothing.
				switch (targetProp?.Value)
				{
					case RdmObserverBlockTarget.SingleDevice:
						StringDesignTimeBlockProperty identifierProperty = this.GetProperty<string, string>(RdmObserverBlock.PropertyIdentifierOfSingleDevice) as StringDesignTimeBlockProperty;
						if (identifierProperty != null && parameterIdProp != null)
						{
							attributeProp?.SetAvailableValues(RdmObserverBlock.GetAvailableAttributeStrings(this.ModelManager, parameterIdProp.Value, identifierProperty.Value));
							// The display text is set once per port in the row, which is three
							// times for the same value; the result is the same as setting it once.
							for (int i = 0; i < this._blockPorts[id].Count; i++)
							{
								RdmParameterIdWrapper rdmWrapper;
								if (RdmParameterIdWrapper.TryParse(property.Value.ToString(), out rdmWrapper))
								{
									StringDesignTimeBlockProperty parameterTextProperty = this.FindPropertyByIdentifier($"ParameterText {id}") as StringDesignTimeBlockProperty;
									if (parameterTextProperty != null)
									{
										parameterTextProperty.Value = rdmWrapper.DisplayName;
									}
								}
							}
						}

						break;

					case RdmObserverBlockTarget.LayoutGroup:
						if (parameterIdProp != null)
						{
							// In layout-group mode the attribute choices come from every device
							// the updater currently observes, not from a single device.
							attributeProp?.SetAvailableValues(RdmObserverBlock.GetAvailableAttributeStrings(this.ModelManager, this.ObservedRdmDevicesReadOnly, parameterIdProp.Value));
							for (int i = 0; i < this._blockPorts[id].Count; i++)
							{
								RdmParameterIdWrapper rdmWrapper;
								if (RdmParameterIdWrapper.TryParse(property.Value.ToString(), out rdmWrapper))
								{
									StringDesignTimeBlockProperty parameterTextProperty = this.FindPropertyByIdentifier($"ParameterText {id}") as StringDesignTimeBlockProperty;
									if (parameterTextProperty != null)
									{
										parameterTextProperty.Value = rdmWrapper.DisplayName;
									}
								}
							}
						}

						break;

					default:
						return;
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="DesignTimeBlock.PropertyChanged"/> event for <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMinCondition"/>' and <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMaxCondition"/>' <see cref="IDesignTimeBlockProperty"/>s.
		/// </summary>
		/// <param name="property">
		/// The <see cref="IDesignTimeBlockProperty"/> that was changed.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMinCondition"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty"/>'s port's visibility is updated based on the new value. This can possibly change the <see cref="IDesignTimeBlockProperty.Value"/> if it is greater than the <see cref="IDesignTimeBlockProperty.Value"/> of <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMaxCondition"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMaxCondition"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty"/>'s port's visibility is updated based on the new value. This can possibly change the <see cref="IDesignTimeBlockProperty.Value"/> if it is less than the <see cref="IDesignTimeBlockProperty.Value"/> of <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMinCondition"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleConditionPropertyChanged(IDesignTimeBlockProperty property)
		{
			int id = RdmObserverBlock.GetIdFromIdentifier(property.Descriptor.Identifier);
			NullableDoubleDesignTimeBlockProperty minProp = this.FindPropertyByIdentifier($"MinCondition {id}") as NullableDoubleDesignTimeBlockProperty;
			NullableDoubleDesignTimeBlockProperty maxProp = this.FindPropertyByIdentifier($"MaxCondition {id}") as NullableDoubleDesignTimeBlockProperty;
			if (minProp != null && maxProp != null)
			{
				// isMin selects the underflow port; a set minimum shows Underflow n and a set
				// maximum shows Overflow n, while clearing either hides its port.
				bool isMin = property == minProp;
				this.ChangeConditionPortVisibility(((NullableDoubleDesignTimeBlockProperty) property).Value.HasValue, isMin, id);
				if (minProp.Value.HasValue)
				{
					if (maxProp.Value.HasValue)
					{
						// When min exceeds max the two values are swapped, e.g. min 80 and max 20
						// become min 20 and max 80; equal values are left as they are.
						if (minProp.Value.Value > maxProp.Value.Value)
						{
							double newMinValue = Math.Min(minProp.Value.Value, maxProp.Value.Value);
							double newMaxValue = Math.Max(minProp.Value.Value, maxProp.Value.Value);
							// SetValue on these properties is expected to change the value without
							// raising another condition change here; otherwise the swap would
							// re-enter this handler.
							minProp.SetValue(newMinValue);
							maxProp.SetValue(newMaxValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="LayoutModel.Layouts"/><see cref="ObservableCollection{T}.CollectionChanged"/> event for the <see cref="_layoutModel"/>.
		/// </summary>
		/// <param name="sender">
		/// The sender of this event.
		/// </param>
		/// <param name="e">
		/// The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
		/// </param>
		private void HandleLayoutModelLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool handle = false;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					handle = true;
					// Only Add and Remove are handled; Replace, Move and Reset leave handlers and
					// choice lists as they are.
					this.RegisterLayoutEvents(e.NewItems.Cast<Layout>());
					break;

				case NotifyCollectionChangedAction.Remove:
					handle = true;
                    IList<Layout> removedLayouts = e.OldItems.Cast<Layout>().ToList();
                    UnregisterLayoutEvents(removedLayouts);
					ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutBlockProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
					if (layoutBlockProperty != null)
					{
                        // Clearing the selection when its layout disappears keeps the property
                        // from pointing at a removed layout.
                        bool removedLayoutSelected = removedLayouts.FirstOrDefault(layout => layoutBlockProperty.Value.Id.Equals(layout.ID)) != null;
						if (removedLayoutSelected)
                        {                            
							layoutBlockProperty.Value = RdmObserverBlock.EmptyLayoutGuidPair;
						}
					}

					break;
			}

			if (handle)
			{
				// Collection events may arrive off the UI thread, so the choice lists are rebuilt
				// through the synchronization target.
				this._synchronizationTarget.ExecuteSynchronized(this.PopulateTargetComboboxes);
			}
		}

		/// <summary>
		/// Handles the <see cref="Layout.NameChanged"/> event for <see cref="Layout"/>s.
		/// </summary>
        /// <param name="sender">The <see cref="Layout"/> sender.</param>
		/// <param name="e">The <see cref="ValueChangedEventArgs{T}"/> event data containing the new <see cref="string"/> name of the <see cref="Layout"/>.</param>
		private void HandleLayoutNameChanged(object sender, ValueChangedEventArgs<string> e)
		{
            Layout layout = sender as Layout;
	        if (layout != null)
	        {
	            ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutBlockProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
                if (layoutBlockProperty != null)
                {
                    // The matching pair is renamed in place, so the displayed name follows the
                    // layout without rebuilding the choice list.
                    GuidDescriptionPair guidDescriptorPair = layoutBlockProperty.AvailableValues.FirstOrDefault(x => layout.ID.Equals(x.Id));
                    if (guidDescriptorPair != null)
                    {
                        guidDescriptorPair.Name = e.NewValue;
                    }
                }
	        }
		}

        /// <summary>
        /// Handles the <see cref="LayoutGroup.NameChanged"/> event for <see cref="LayoutGroup"/>s.
        /// </summary>
        /// <param name="sender">The <see cref="LayoutGroup"/> sender.</param>
        /// <param name="e">The <see cref="ValueChangedEventArgs{T}"/> event data containing the new <see cref="string"/> name of the <see cref="LayoutGroup"/>.</param>
        private void HandleLayoutGroupNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            var group = sender as LayoutGroup;
            // Only groups of a supported function class appear in the group list, so other groups
            // are skipped.
            if (group != null && RdmObserverBlock.SupportedLayoutGroupDeviceFunctionClasses.Contains(group.FunctionClass))
            {
                var layoutGroupBlockProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
                var pair = layoutGroupBlockProperty?.AvailableValues.FirstOrDefault(desc => desc.Id.Equals(group.ID));
                if (pair != null)
                {
                    pair.Name = e.NewValue;
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="LayoutModel.LayoutGroupsListChanged"/> event for the <see cref="_layoutModel"/>.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandleLayoutModelLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool handle = false;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					handle = true;
					this.RegisterLayoutGroupsEvents(e.NewItems.Cast<LayoutGroup>());
					break;

				case NotifyCollectionChangedAction.Remove:
					handle = true;
                    IList<LayoutGroup> removedGroups = e.OldItems.Cast<LayoutGroup>().ToList();
					this.UnregisterLayoutGroupsEvents(removedGroups);
					ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutGroupIdentifierBlockProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
					if (layoutGroupIdentifierBlockProperty != null)
					{
                        // A removed group clears the selection only if it is both of a supported
                        // class and the selected one.
                        bool removedGroupSelected = removedGroups.FirstOrDefault(group => RdmObserverBlock.SupportedLayoutGroupDeviceFunctionClasses.Contains(group.FunctionClass) && layoutGroupIdentifierBlockProperty.Value.Id.Equals(group.ID)) != null;
						if (removedGroupSelected)
						{
							layoutGroupIdentifierBlockProperty.Value = RdmObserverBlock.EmptyLayoutGuidPair;
						}
					}

					break;
			}

			if (handle)
			{
				this._synchronizationTarget.ExecuteSynchronized(this.PopulateLayoutGroupCombobox);
			}
		}

		/// <summary>
		/// Handles the <see cref="DesignTimeBlock.PropertyChanged"/> event for the <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PropertyTargetOfBlock"/>' <see cref="IDesignTimeBlockProperty"/>.
		/// </summary>
		/// <param name="targetOfBlock">
		/// The <see cref="RdmObserverBlockTarget"/> new value of <see cref="RdmObserverBlock.PropertyTargetOfBlock"/>.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>
		/// </term>
		/// <description>
		/// This <see cref="IDesignTimeBlockProperty"/> is added or removed from the <see cref="DesignTimeBlock.Properties"/> list based on the <paramref name="targetOfBlock"/> value.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfLayoutGroup"/>
		/// </term>
		/// <description>
		/// This <see cref="IDesignTimeBlockProperty"/> is added or removed from the <see cref="DesignTimeBlock.Properties"/> list based on the <paramref name="targetOfBlock"/> value.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// the dynamic block properties
		/// </term>
		/// <description>
		/// This method creates or destroys the dynamic <see cref="IDesignTimeBlockProperty"/>s used for <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterText"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfAttributeId"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMinCondition"/>', and <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMaxCondition"/>'. This also has an effect on the value of <see cref="IStringDesignTimeBlockProperty.AvailableValues"/> for these <see cref="IDesignTimeBlockProperty"/>s.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleTargetOfBlockPropertyChanged(RdmObserverBlockTarget targetOfBlock)
		{
			Int64DesignTimeBlockProperty propNumParams = this.GetProperty<long, long>(RdmObserverBlock.PropertyNumberOfParameters) as Int64DesignTimeBlockProperty;
			int numParams = 1;
			if (propNumParams != null)
			{
				// The count property is absent from Properties while the list is being rebuilt, so
				// the value falls back to the static snapshot and then to 1.
				numParams = (int)propNumParams.Value;
			}
			else
			{
				Int64DesignTimeBlockProperty staticTypedProp = _staticBlockProperties.Find(x => x.Descriptor == RdmObserverBlock.PropertyNumberOfParameters) as Int64DesignTimeBlockProperty;
				if (staticTypedProp != null)
				{
					numParams = (int)staticTypedProp.Value;
				}
			}

			// All dynamic properties are recreated for the new target, so any previous
			// per-parameter settings are discarded.
			this._dynamicBlockProperties.Clear();
			if (targetOfBlock != RdmObserverBlockTarget.LayoutGroup)
			{
				this.DestroyBlockUpdater();
			}

			switch (targetOfBlock)
			{
				case RdmObserverBlockTarget.LayoutGroup:

					for (int i = 0; i < numParams; i++)
					{
						this._dynamicBlockProperties.Add(new List<IDesignTimeBlockProperty>
						{
							RdmObserverBlock.CreatePropertyParameterText(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmParameter(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmAttribute(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertySourceOfValue(i, this),
							RdmObserverBlock.CreatePropertyMinCondition(i, this),
							RdmObserverBlock.CreatePropertyMaxCondition(i, this)
						});

						// Ports are kept across target changes; only their display names are reset
						// to the default per-index names.
						if (i < this._blockPorts.Count)
						{
							for (int j = 0; j < this._blockPorts[i].Count; j++)
							{
								this._blockPorts[i][j].DisplayName = RdmObserverBlock.CreatePortDisplayName(RdmObserverBlock.GetIdFromIdentifier(this._blockPorts[i][j].Identifier));
							}
						}
					}

					this.SetProperties(this.GetAllProperties());
					ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
					if (layoutProperty != null)
					{
						// Selects the first layout choice; this assumes the list built in
						// GetAllProperties is not empty.
						layoutProperty.Value = layoutProperty.AvailableValues[0];
					}

					break;

				case RdmObserverBlockTarget.Any:
					for (int i = 0; i < numParams; i++)
					{
						this._dynamicBlockProperties.Add(new List<IDesignTimeBlockProperty>
						{
							RdmObserverBlock.CreatePropertyParameterText(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmParameter(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmAttribute(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertySourceOfValue(i, this),
							RdmObserverBlock.CreatePropertyMinCondition(i, this),
							RdmObserverBlock.CreatePropertyMaxCondition(i, this)
						});

						if (i < this._blockPorts.Count)
						{
							for (int j = 0; j < this._blockPorts[i].Count; j++)
							{
								this._blockPorts[i][j].DisplayName = RdmObserverBlock.CreatePortDisplayName(RdmObserverBlock.GetIdFromIdentifier(this._blockPorts[i][j].Identifier));
							}
						}
					}

					this.SetProperties(this.GetAllProperties());
					break;

				case RdmObserverBlockTarget.SingleDevice:
					for (int i = 0; i < numParams; i++)
					{
						this._dynamicBlockProperties.Add(new List<IDesignTimeBlockProperty>
						{
							RdmObserverBlock.CreatePropertyParameterText(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmParameter(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyRdmAttribute(i, this, this.ModelManager),
							RdmObserverBlock.CreatePropertyMinCondition(i, this),
							RdmObserverBlock.CreatePropertyMaxCondition(i, this)
						});

						if (i < this._blockPorts.Count)
						{
							for (int j = 0; j < this._blockPorts[i].Count; j++)
							{
								this._blockPorts[i][j].DisplayName = RdmObserverBlock.CreatePortDisplayName(RdmObserverBlock.GetIdFromIdentifier(this._blockPorts[i][j].Identifier));
							}
						}
					}

					this.SetProperties(this.GetAllProperties());
					break;
			}

			// Called again so ports and rows match numParams, which also covers ports not yet
			// created at construction.
			this.HandleNumberOfParametersPropertyChanged(numParams);
		}

		/// <summary>
		/// Handles a <see cref="PropertyChanged"/> when the <see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/> <see cref="IDesignTimeBlockProperty"/>'s <see cref="IDesignTimeBlockProperty.Value"/> is changed.
		/// </summary>
		/// <param name="layoutId">
		/// The <see cref="Guid"/> of the <see cref="Layout"/> which was selected.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfLayoutGroup"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated based on the new <see cref="Layout"/> specified by the <paramref name="layoutId"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleCurrentLayoutPropertyChanged(Guid layoutId)
		{
			ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutGroupIdentifierBlockProperty =
				this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
			if (layoutGroupIdentifierBlockProperty != null)
			{
				GuidDescriptionPair selectedPair = RdmObserverBlock.EmptyLayoutGuidPair;
				// An empty layout id leaves the group choices untouched and selects the empty
				// pair.
				if (layoutId != Guid.Empty)
				{
					Layout layout = this._layoutModel.GetLayout(layoutId);
					layoutGroupIdentifierBlockProperty.SetAvailableValues(RdmObserverBlock.GetAvailableLayoutGroups(layout));
					// The first group of a supported class becomes the selection; a layout with
					// none selects the empty pair.
					LayoutGroup firstGroup = layout?.Groups.FirstOrDefault(group => RdmObserverBlock.SupportedLayoutGroupDeviceFunctionClasses.Contains(group.FunctionClass));
					if (firstGroup != null)
                    {
                        selectedPair = new GuidDescriptionPair(firstGroup.ID, firstGroup.Name);
					}
				}

				// Setting this value raises the group change, which resolves the group and creates
				// or replaces the updater.
				layoutGroupIdentifierBlockProperty.Value = selectedPair;
			}

		}

		/// <summary>
		/// Handles a <see cref="PropertyChanged"/> for the <see cref="RdmObserverBlock.PropertyNumberOfParameters"/> <see cref="IDesignTimeBlockProperty"/>'s <see cref="IDesignTimeBlockProperty.Value"/>.
		/// </summary>
		/// <param name="numberOfParameters">
		/// The new value of <see cref="RdmObserverBlock.PropertyNumberOfParameters"/>.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="DesignTimeBlock"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// the dynamic block ports
		/// </term>
		/// <description>
		/// This method creates or destroys the dynamic <see cref="IDesignTimePort"/>s used for <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfUnderflow"/>', <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfValue"/>', and <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfOverflow"/>'.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// the dynamic block properties
		/// </term>
		/// <description>
		/// This method creates or destroys the dynamic <see cref="IDesignTimeBlockProperty"/>s used for <see cref="RdmObserverBlock"/>.'<see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterText"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfAttributeId"/>', <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMinCondition"/>', and <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfMaxCondition"/>' that aren't static constants. This also has an effect on the value of <see cref="IStringDesignTimeBlockProperty.AvailableValues"/> for these <see cref="IDesignTimeBlockProperty"/>s.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleNumberOfParametersPropertyChanged(long numberOfParameters)
		{
			// Ports and property rows are kept in step with this count, each row index i matching
			// port index i.
			if (numberOfParameters < 0)
			{
				numberOfParameters = 0;
			}

			//Handle Ports.
			if (this._blockPorts.Count > numberOfParameters)
			{
				long amt = this._blockPorts.Count - numberOfParameters;
				long start = this._blockPorts.Count - amt;
				// Rows are removed from the end, so remaining indices stay equal to the ids in
				// their identifiers; for 5 rows and a count of 2 this removes indices 4, 3 and 2.
				for (int i = this._blockPorts.Count - 1; i >= start; i--)
				{
					RemovePorts(this._blockPorts[i]);
					this._blockPorts.RemoveAt(i);
				}
			}
			else if (this._blockPorts.Count < numberOfParameters)
			{
				long amt = numberOfParameters - this._blockPorts.Count;
				long start = this._blockPorts.Count;
				// New rows get ids continuing from the current count, e.g. going from 2 to 4
				// creates ports with ids 2 and 3.
				for (int i = this._blockPorts.Count; i < start + amt; i++)
				{
					this._blockPorts.Add(new List<IDesignTimePort>
					{
						RdmObserverBlock.CreateValuePort(i, this),
						RdmObserverBlock.CreateUnderflowPort(i, this),
						RdmObserverBlock.CreateOverflowPort(i, this)
					});

					AddPorts(this._blockPorts[i]);
				}
			}

			//Handle Properties.
			if (this._dynamicBlockProperties.Count > numberOfParameters)
			{
				long amt = this._dynamicBlockProperties.Count - numberOfParameters;
				long start = this._dynamicBlockProperties.Count - amt;
				for (int i = this._dynamicBlockProperties.Count - 1; i >= start; i--)
				{
					this._dynamicBlockProperties.RemoveAt(i);
				}

				this.SetProperties(this.GetAllProperties());
			}
			else if (this._dynamicBlockProperties.Count < numberOfParameters)
			{
				long amt = numberOfParameters - this._dynamicBlockProperties.Count;
				long start = this._dynamicBlockProperties.Count;
				RdmObserverBlockTarget targetOfBlock = this.GetPropertyValue<RdmObserverBlockTarget, RdmObserverBlockTarget>(RdmObserverBlock.PropertyTargetOfBlock);
				for (int i = this._dynamicBlockProperties.Count; i < start + amt; i++)
				{
					switch (targetOfBlock)
					{
						case RdmObserverBlockTarget.Any:
						case RdmObserverBlockTarget.LayoutGroup:
							this._dynamicBlockProperties.Add(new List<IDesignTimeBlockProperty>
							{
								RdmObserverBlock.CreatePropertyParameterText(i, this, this.ModelManager),
								RdmObserverBlock.CreatePropertyRdmParameter(i, this, this.ModelManager, this.ObservedRdmDevicesReadOnly.ToList()),
								RdmObserverBlock.CreatePropertyRdmAttribute(i, this, this.ModelManager),
								RdmObserverBlock.CreatePropertySourceOfValue(i, this),
								RdmObserverBlock.CreatePropertyMinCondition(i, this),
								RdmObserverBlock.CreatePropertyMaxCondition(i, this)
							});
							// continue skips the single-device row built below the switch; an
							// unknown target adds no row.
							continue;

						case RdmObserverBlockTarget.SingleDevice:
							//Don't continue, we handle something different below.
							break;

						default:
							continue;
					}

					StringDesignTimeBlockProperty identifierProperty = this.GetProperty<string, string>(RdmObserverBlock.PropertyIdentifierOfSingleDevice) as StringDesignTimeBlockProperty;
					List<RdmIdentifier> identifierList = null;
					RdmDeviceIdWrapper wrapper;
					// An unparsable device value leaves the list null, giving a parameter property
					// without device-based choices.
					if (identifierProperty != null && RdmDeviceIdWrapper.TryParse(identifierProperty.Value, out wrapper))
					{
						identifierList = new List<RdmIdentifier> {wrapper.RdmIdentifier};
					}

					this._dynamicBlockProperties.Add(new List<IDesignTimeBlockProperty>
					{
						RdmObserverBlock.CreatePropertyParameterText(i, this, this.ModelManager),
						RdmObserverBlock.CreatePropertyRdmParameter(i, this, this.ModelManager, identifierList),
						RdmObserverBlock.CreatePropertyRdmAttribute(i, this, this.ModelManager),
						RdmObserverBlock.CreatePropertyMinCondition(i, this),
						RdmObserverBlock.CreatePropertyMaxCondition(i, this)
					});
				}

				this.SetProperties(this.GetAllProperties());
			}
		}

		/// <summary>
		/// Handles the <see cref="RdmModelManager.TopologyElementChanged"/> event for the <see cref="RdmModelTopology.RunTimeModel"/>.
		/// </summary>
		/// <param name="sender">
		/// The sender of this event.
		/// </param>
		/// <param name="args">
		/// The <see cref="RdmModelTopologyElementChangedEventArgs"/> instance containing the event data.
		/// </param>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>
		/// </term>
		/// <description>
		/// This method calls <see cref="PopulateTargetComboboxes"/> depending on the <paramref name="args"/>' <see cref="RdmModelEventArgs{T}.EventType"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void HandleRdmTopologyElementChanged(object sender, RdmModelTopologyElementChangedEventArgs args)
		{
			// Only added elements refresh the lists; removals and other changes leave them
			// unchanged.
			if (args.EventType == RdmModelEventType.Added)
			{
				this._synchronizationTarget.ExecuteSynchronized(this.PopulateTargetComboboxes);
			}

		}

        /// <summary>
        /// Handles the <see cref="SympholightRdmManager.RdmDeviceDiscoveryEvent"/> event for the <see cref="RdmObserverBlock"/>.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The <see cref="RdmDeviceDiscoveryEventArgs"/> instance containing the event data.
        /// </param>
        /// <remarks>
        /// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
        /// <list type="bullet">
        /// <item>
        /// <term>
        /// <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>
        /// </term>
        /// <description>
        /// This method calls <see cref="PopulateTargetComboboxes"/> when the RDM device discovery has completed.
        /// </description>
        /// </item>
        /// </list>
        /// </remarks>
        private void HandleRdmDeviceDiscovered(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                this._synchronizationTarget.ExecuteSynchronized(this.PopulateTargetComboboxes);
            }
        }

        /// <summary>
        /// Handles the <see cref="INotifyCollectionChanged.CollectionChanged"/> event for the <see cref="RdmObserverBlockUpdater.Identifiers"/> collection.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void HandleObservedRdmIdentifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock (this._observedRdmIdentifiers)
			{
				this._observedRdmIdentifiers.Clear();
				// Rebuilt in full from the updater's collection on every change, so the set never
				// holds identifiers the updater no longer reports.
				this._observedRdmIdentifiers.UnionWith(this._blockUpdater.Identifiers);
			}
			this._synchronizationTarget.ExecuteSynchronized(this.UpdateLayoutGroupParameterList);
		}

		/// <summary>
		/// Updates the available parameter strings for the <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>' <see cref="IDesignTimeBlockProperty"/>s.
		/// </summary>
		private void UpdateLayoutGroupParameterList()
		{
			HashSet<string> possibleParameters = new HashSet<string>();
			foreach (RdmIdentifier identifier in this.ObservedRdmDevicesReadOnly)
			{
				ICollection<RdmTopologyElement> elements = this.ModelManager.RunTimeModel.FindTopologyElements(identifier);
				foreach (RdmTopologyElement element in elements)
				{
					// Disconnected elements add no parameters to the list.
					if (element.IsConnected)
					{
						List<RdmParameterId> supportedParameterIdSet = RdmModelHelper.GetSupportedParameterList(element, true, false);
						for (int i = 0; i < supportedParameterIdSet.Count; i++)
						{
							// The id is printed byte-reversed in the text, so the hexadecimal
							// shown differs from the stored ushort's byte order.
							ushort intId = (ushort) supportedParameterIdSet[i];
							string identifierString = RdmStaticDefs.GetIdentifierByPid(supportedParameterIdSet[i]);
							if (supportedParameterIdSet[i].IsWellKnownRdmParameterId())
							{
								// Prefix identifiers expand into one entry per matching element,
								// with the element's own id appended after a colon.
								if (RdmStaticDefs.IsPrefixIdentifier(identifierString))
								{
									List<RdmElement> prefixElements = element.GetElementsByPrefix(identifierString);
									foreach (RdmElement prefixElement in prefixElements)
									{
										possibleParameters.Add($"{prefixElement.Identifier} (0x{ByteOrderExtension.ReverseBytes(intId):X4}:{RdmObserverBlock.GetIdFromIdentifier(prefixElement.Identifier)})");
									}
								}
								else
								{
									possibleParameters.Add($"{identifierString} (0x{ByteOrderExtension.ReverseBytes(intId):X4})");
								}
							}
							else
							{
								// Parameters without a well-known id need a description element;
								// without one they are left out of the list.
								RdmElement paramDescriptionElement = element.GetElement($"{"ParameterDescription"} {intId:X4}");
								if (paramDescriptionElement != null)
								{
									RdmAttribute<string> paramDescription = paramDescriptionElement.GetAttribute("Description") as RdmAttribute<string>;
									// A missing description attribute leaves only the id part
									// after a leading space.
									possibleParameters.Add($"{paramDescription?.Value} (0x{ByteOrderExtension.ReverseBytes(intId):X4})");
								}
							}
						}
					}
				}
			}

			int numParams = (int)this.GetProperty<long, long>(RdmObserverBlock.PropertyNumberOfParameters).Value;
			for (int i = 0; i < numParams; i++)
			{
				StringDesignTimeBlockProperty prop =
					this.FindPropertyByIdentifier("IdParameter " + i.ToString()) as StringDesignTimeBlockProperty;
				// The same choices are applied to every parameter row; the HashSet keeps an id
				// reported by several devices to a single entry.
				prop?.SetAvailableValues(possibleParameters.ToList());
			}
		}

		/// <summary>
		/// Changes the visibility state for a <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfOverflow"/> or a <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfUnderflow"/> <see cref="INamableFrameworkElement"/> as appropriate.
		/// </summary>
		/// <param name="visible">
		/// The visible state to change the Port to.
		/// </param>
		/// <param name="underflow">
		/// A value indicating whether to act upon an <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfUnderflow"/> or an <see cref="RdmObserverBlock.PrefixBlockPortIdentifierOfOverflow"/>.
		/// </param>
		/// <param name="index">
		/// The index of the <see cref="INamableFrameworkElement"/> to change.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if the <paramref name="index"/> is equal to -1.
		/// </exception>
		private void ChangeConditionPortVisibility(bool visible, bool underflow, int index)
		{
			// -1 signals an identifier whose id could not be read; other out-of-range values
			// simply find no port and do nothing.
			if (index == -1)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}

			string portStr = $"{(underflow ? "Underflow " : "Overflow ")}{index}";
			IDesignTimePort portFrameWorkElement = this.FindPortByIdentifier(portStr);
			if (portFrameWorkElement != null)
			{
				PortHiddenAttribute hiddenAttr = (PortHiddenAttribute) portFrameWorkElement.GetAttribute(PortHiddenAttribute.AttributeID);
				// The cast assumes every found port carries a hidden attribute.
				hiddenAttr.Hidden = !visible;
			}
		}

		/// <summary>
		/// Renames all dynamic ports and properties to the specified <paramref name="name"/>.
		/// </summary>
		/// <param name="id">
		/// The id of the dynamic ports/properties to update.
		/// </param>
		/// <param name="name">
		/// The name to be changed to.
		/// </param>
		private void RenameDynamicPortsAndProperties(int id, string name)
		{
			if (this._blockPorts.Count > id)
			{
				for (int j = 0; j < this._blockPorts[id].Count; j++)
				{
					//This doesn't assume the first Parameter is ParameterText.
					string identifierPostfix = this._blockPorts[id][j].Identifier.Split(' ')[0];
					this._blockPorts[id][j].DisplayName = $"{name} {identifierPostfix} {id + 1}";
				}
			}

			if (this._dynamicBlockProperties.Count > id)
			{
				for (int i = 0; i < this._dynamicBlockProperties[id].Count; i++)
				{
					//This doesn't assume the first Property is ParameterText.
					string identifierPostfix = this._dynamicBlockProperties[id][i].Identifier.Split(' ')[0];
					this._dynamicBlockProperties[id][i].DisplayName = $"{name} {identifierPostfix} {id + 1}";
				}
			}
		}

		/// <summary>
		/// Populates the <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>, <see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/>, and <see cref="RdmObserverBlock.PropertyIdentifierOfLayoutGroup"/> available <see cref="IDesignTimeBlockProperty"/>s.
		/// </summary>
		/// <remarks>
		/// This method can alter the values of the following <see cref="IDesignTimeBlockProperty"/>s:
		/// <list type="bullet">
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfSingleDevice"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated for the <see cref="RdmObserverBlockTarget.SingleDevice"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfLayoutGroup"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated for the <see cref="RdmObserverBlockTarget.LayoutGroup"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// <see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated for the <see cref="RdmObserverBlockTarget.LayoutGroup"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <term>
		/// the <see cref="IDesignTimeBlockProperty.AvailableValues"/> for all of the child <see cref="IDesignTimeBlockProperty"/>s that are prefixed with the <see cref="RdmObserverBlock.PrefixBlockPropertyIdentifierOfParameterId"/>
		/// </term>
		/// <description>
		/// The <see cref="IDesignTimeBlockProperty.AvailableValues"/> are populated for the <see cref="RdmObserverBlockTarget.SingleDevice"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		private void PopulateTargetComboboxes()
		{
			// Runs through the synchronization target and may be queued before the block was
			// destroyed, so it must check again here.
			if (this._isDestroyed)
			{
				return;
			}

			IDesignTimeBlockProperty<RdmObserverBlockTarget> targetOfBlockProperty = this.GetProperty<RdmObserverBlockTarget, RdmObserverBlockTarget>(RdmObserverBlock.PropertyTargetOfBlock);
			if (targetOfBlockProperty != null)
			{
				StringDesignTimeBlockProperty identifierPropertyTyped;
				ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutBlockProperty;
				switch (targetOfBlockProperty.Value)
				{
					case RdmObserverBlockTarget.SingleDevice:

						identifierPropertyTyped = this.GetProperty<string, string>(RdmObserverBlock.PropertyIdentifierOfSingleDevice) as StringDesignTimeBlockProperty;
						if (identifierPropertyTyped != null)
						{
							identifierPropertyTyped.SetAvailableValues(RdmBlockHelper.GetAvailableDeviceStrings(this.ModelManager));

							for (int i = 0; i < this.Properties.Count; i++)
							{
								if (this.Properties[i].CanEditText)
								{
									if (this.Properties[i].Descriptor.Identifier.Contains("IdParameter "))
									{
										//Bad hack, to set the available values for the RdmParameterIds.
										//When changing the Combobox to "Single Device" as the target, there needs to be some way to inform the properties to set the Available values.
										//The 'HandleDeviceIdentifierPropertyChanged' method is not called since the 'PropertyTargetOfBlock' property changes before the 'PropertyIdentifierOfSingleDevice' property.
										RdmDeviceIdWrapper wrapper;
										// Refills parameter choices for the selected device, since
										// switching the target does not raise a device-identifier
										// change.
										if (RdmDeviceIdWrapper.TryParse(identifierPropertyTyped.Value, out wrapper))
										{
											StringDesignTimeBlockProperty propertyTyped = this.Properties[i] as StringDesignTimeBlockProperty;
											propertyTyped?.SetAvailableValues(RdmObserverBlock.GetAvailableParameterStrings(this.ModelManager, new List<RdmIdentifier> {wrapper.RdmIdentifier}));
										}
									}
									else if (this.Properties[i].Descriptor.Identifier.Contains("IdAttribute "))
									{
										//Bad hack, to set the available values for the RdmAttributes.
										//When changing the Combobox to "Single Device" as the target, there needs to be some way to inform the properties to set the Available values.
										//The UpdateLayoutGroupParameterList method is not called since the 'PropertyTargetOfBlock' property changes before the 'PropertyIdentifierOfSingleDevice' property.
										StringDesignTimeBlockProperty propertyTyped = this.Properties[i] as StringDesignTimeBlockProperty;
										// Each attribute row takes its choices from the parameter
										// in the row with the same id.
										int propId = RdmObserverBlock.GetIdFromIdentifier(propertyTyped?.Descriptor?.Identifier);
										if (propId >= 0)
										{
											StringDesignTimeBlockProperty paramIdProperty = this.FindPropertyByIdentifier("IdParameter " + propId) as StringDesignTimeBlockProperty;
											propertyTyped?.SetAvailableValues(RdmObserverBlock.GetAvailableAttributeStrings(this.ModelManager, paramIdProperty?.Value, identifierPropertyTyped.Value));
										}
									}
								}
							}
						}

						break;

					case RdmObserverBlockTarget.LayoutGroup:
						layoutBlockProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
						layoutBlockProperty?.SetAvailableValues(RdmObserverBlock.GetAvailableLayouts(this._layoutModel));
						// The layout choices are set first so the group list is built from the
						// current layout selection.
						this.PopulateLayoutGroupCombobox();
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Populates the <see cref="RdmObserverBlock.PropertyIdentifierOfLayoutGroup"/> available <see cref="IDesignTimeBlockProperty"/>.
		/// </summary>
		private void PopulateLayoutGroupCombobox()
		{
			if (this._isDestroyed)
			{
				return;
			}

			ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
			Layout layout = this.GetSelectedLayoutFromLayoutProperty(layoutProperty);
			ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutGroupProperty = this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
			layoutGroupProperty?.SetAvailableValues(RdmObserverBlock.GetAvailableLayoutGroups(layout));
		}

		/// <summary>
		/// Get all of the <see cref="IDesignTimeBlockProperty"/> instances in a <see cref="List{T}"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="List{T}"/> of <see cref="IDesignTimeBlockProperty"/> instances.
		/// </returns>
		private List<IDesignTimeBlockProperty> GetAllProperties()
		{
			List<IDesignTimeBlockProperty> retList = new List<IDesignTimeBlockProperty>();
			retList.AddRange(this._staticBlockProperties);

			// Once destroyed only the static snapshot is returned, so no property is created for a
			// block that is being torn down.
			if (this._isDestroyed)
			{
				return retList;
			}

			IDesignTimeBlockProperty<RdmObserverBlockTarget> targetOfBlockProperty = this.GetProperty<RdmObserverBlockTarget, RdmObserverBlockTarget>(RdmObserverBlock.PropertyTargetOfBlock);
			if (targetOfBlockProperty != null)
			{
				switch (targetOfBlockProperty.Value)
				{
					case RdmObserverBlockTarget.SingleDevice:
						// The existing property is reused so its value survives a rebuild; a new
						// instance is created only when it is not in the list yet.
						StringDesignTimeBlockProperty identifierProperty = (this.GetProperty<string, string>(RdmObserverBlock.PropertyIdentifierOfSingleDevice) as StringDesignTimeBlockProperty) ?? RdmObserverBlock.PropertyIdentifierOfSingleDevice.CreateDesignTimeInstance(this) as StringDesignTimeBlockProperty;
						if (identifierProperty != null)
						{
							identifierProperty.CanEditText = true;
							identifierProperty.CanUnsetValue = false;
							identifierProperty.SetAvailableValues(RdmBlockHelper.GetAvailableDeviceStrings(this.ModelManager));
							retList.Add(identifierProperty);
						}

						break;

					case RdmObserverBlockTarget.LayoutGroup:
						ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutProperty =
							(this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayout) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>) ??
							RdmObserverBlock.PropertyIdentifierOfLayout.CreateDesignTimeInstance(this) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;

						if (layoutProperty != null)
						{
							layoutProperty.CanUnsetValue = false;
							layoutProperty.SetAvailableValues(RdmObserverBlock.GetAvailableLayouts(this._layoutModel));
							retList.Add(layoutProperty);
						}

						ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutGroupProperty = (this.GetProperty<GuidDescriptionPair, GuidDescriptionPair>(RdmObserverBlock.PropertyIdentifierOfLayoutGroup) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>) ?? RdmObserverBlock.PropertyIdentifierOfLayoutGroup.CreateDesignTimeInstance(this) as ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair>;
						if (layoutGroupProperty != null)
						{
							layoutGroupProperty.CanUnsetValue = false;
							// Group choices follow the layout currently selected, so they must be
							// set after the layout property is resolved.
							layoutGroupProperty.SetAvailableValues(RdmObserverBlock.GetAvailableLayoutGroups(this.GetSelectedLayoutFromLayoutProperty(layoutProperty)));
							retList.Add(layoutGroupProperty);
						}

						break;
				}

				// Dynamic rows are appended last and in index order, so they follow the static and
				// target-specific properties.
				for (int i = 0; i < this._dynamicBlockProperties.Count; i++)
				{
					retList.AddRange(this._dynamicBlockProperties[i]);
				}
			}

			return retList;
		}

		/// <summary>
		/// Register events for the specified <see cref="Layout"/>s and their <see cref="LayoutGroup"/>s.
		/// </summary>
		/// <param name="layouts">The <see cref="Layout"/>s to register.</param>
		private void RegisterLayoutEvents(IEnumerable<Layout> layouts)
		{
			foreach (Layout layout in layouts)
			{
                layout.NameChanged += this.HandleLayoutNameChanged;
				RegisterLayoutGroupsEvents(layout.Groups);
			}
		}

        /// <summary>
        /// Unregister events for the specified <see cref="Layout"/>s and their <see cref="LayoutGroup"/>s.
        /// </summary>
        /// <param name="layouts">The <see cref="Layout"/>s to unregister.</param>
        private void UnregisterLayoutEvents(IEnumerable<Layout> layouts)
        {
            foreach (Layout layout in layouts)
            {
                layout.NameChanged -= HandleLayoutNameChanged;
                UnregisterLayoutGroupsEvents(layout.Groups);
            }
        }

		/// <summary>
		/// Unregister events for the specified <see cref="LayoutGroup"/>s.
		/// </summary>
		/// <param name="groups">The <see cref="LayoutGroup"/>s to unregister.</param>
		private void UnregisterLayoutGroupsEvents(IEnumerable<LayoutGroup> groups)
		{
			foreach (LayoutGroup group in groups)
			{
				// Only supported classes are ever subscribed, and unsubscribing uses the same
				// filter.
				if (_supportedLayoutClassTypes.Contains(group.FunctionClass))
				{
					group.NameChanged -= this.HandleLayoutGroupNameChanged;
				}
			}
		}
        
		/// <summary>
		/// Register events for the specified <see cref="LayoutGroup"/>s.
		/// </summary>
		/// <param name="groups">The <see cref="LayoutGroup"/>s to register.</param>
		private void RegisterLayoutGroupsEvents(IEnumerable<LayoutGroup> groups)
		{
			foreach (LayoutGroup group in groups)
			{
				if (_supportedLayoutClassTypes.Contains(group.FunctionClass))
				{
					group.NameChanged += this.HandleLayoutGroupNameChanged;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Layout"/> referenced by the <see cref="ValueDescriptionPairDesignTimeBlockProperty{T}"/>.<see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/> <see cref="IDesignTimeBlockProperty"/>, if any.
		/// </summary>
		/// <param name="layoutBlockProperty">
		/// The <see cref="ValueDescriptionPairDesignTimeBlockProperty{TValueType}"/> of type <see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/>.
		/// </param>
		/// <returns>
		/// The <see cref="Layout"/> referenced by the <see cref="ValueDescriptionPairDesignTimeBlockProperty{T}"/>.<see cref="RdmObserverBlock.PropertyIdentifierOfLayout"/> <see cref="IDesignTimeBlockProperty"/>, if any, otherwise null.
		/// </returns>
		private Layout GetSelectedLayoutFromLayoutProperty(ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> layoutBlockProperty)
		{
			Layout selectedLayout = null;
			if (layoutBlockProperty != null)
			{
				selectedLayout = this._layoutModel.GetLayout(layoutBlockProperty.Value.Id);
			}

			return selectedLayout;
		}

		#endregion Private Methods
	}
}
