using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Torverex.Base.Collections;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Scripting.Compatibility;
using SceneContentClass = Torverex.Content.Model.Scenes.ContentScene;

namespace SympholightCore.Arrangement
{
	/// <summary>
	/// Represents a scene for a layout.
	/// </summary>
	public sealed class Scene
	{
		#region Fields

		private readonly ISceneInitializer _sceneInitializer;

		private readonly ObservableRangeCollection<IDeviceFunction> _deviceFunctions;

		private bool _deleted;

		private DesignTimeContentObject _contentSceneToEdit;

		#endregion

		#region Internal Initializer

		internal Scene(SceneModel sceneModel, LayoutGroup layoutGroup, DesignTimeContentObject contentScene, ISceneInitializer sceneInitializer, Guid cloneId, HashSet<Guid> touchedDeviceIds = default)
		{
			Model = sceneModel;
			TargetGroup = layoutGroup;
			ContentScene = contentScene;
			_sceneInitializer = sceneInitializer;
			SceneEffectType = _sceneInitializer.EffectType;
			PersistentCloneId = cloneId;

			// Balanced by Release or TryRemove in DeleteScene; every handler attached here is
			// detached there.
			contentScene.AddReference();

			contentScene.Owner.PropertyChanged += HandleContentScenePropertyChanged;
			layoutGroup.GroupItemsListChanged += HandleLayoutGroupItemsListChanged;
			layoutGroup.Layout.LayoutElementsMoved += HandleLayoutElementsTranslated;
			layoutGroup.Layout.LayoutElementsRotated += HandleLayoutElementsTranslated;
			layoutGroup.Layout.LayoutElementsScaled += HandleLayoutElementsTranslated;

			_deviceFunctions = new ObservableRangeCollection<IDeviceFunction>();
			DeviceFunctions = new ReadOnlyObservableCollection<IDeviceFunction>(_deviceFunctions);
			TouchedDevices = new HashSet<IDeviceFunction>();
			// Must run before UpdateFunctionList, which reads TouchedDevices to decide each
			// function's touched state.
			UpdateTouchedSet(touchedDeviceIds);
			UpdateFunctionList(true);
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Gets the backing content scene object.
		/// </summary>
		public DesignTimeContentObject ContentScene { get; }

		/// <summary>
		/// Gets the group this scene has been saved for.
		/// </summary>
		public LayoutGroup TargetGroup { get; }

		/// <summary>
		/// Gets the device functions in the scene.
		/// </summary>
		public ReadOnlyObservableCollection<IDeviceFunction> DeviceFunctions { get; }

		/// <summary>
		/// Gets or sets the device functions that are explicitly in the scene.
		/// </summary>
		public HashSet<IDeviceFunction> TouchedDevices { get; set; }

		/// <summary>
		/// Gets the scene model.
		/// </summary>
		public SceneModel Model { get; }

		/// <summary>
		/// Gets or sets the scene name.
		/// </summary>
		public string Name
		{
			get
			{
				return ContentScene.GetPropertyValue(BaseContentClass.PropertyDisplayName);
			}

			set
			{
				ContentScene.SetPropertyValue(BaseContentClass.PropertyDisplayName, value);
				// Keeps the preview copy's name in step with the saved scene.
				_contentSceneToEdit?.SetPropertyValue(BaseContentClass.PropertyDisplayName, value);
			}
		}

		/// <summary>
		/// Gets the type of scene effect this scene is.
		/// </summary>
		public ContentObjectType SceneEffectType { get; }

		/// <summary>
		/// Gets the cloned scene ID.
		/// </summary>
		public Guid PersistentCloneId { get; }

		/// <summary>
		/// Occurs when the scene gets deleted.
		/// </summary>
		public event EventHandler SceneDeleted;

		/// <summary>
		/// Occurs when the scene has changed the name.
		/// </summary>
		public event EventHandler NameChanged;

		/// <summary>
		/// Occurs when the layout configuration in the group has been changed.
		/// </summary>
		public event EventHandler SceneDevicesChanged;

		/// <summary>
		/// Deletes this scene.
		/// </summary>
		/// <param name="deleteContent">Whether to delete or decrement references on the content.</param>
		public void DeleteScene(bool deleteContent)
		{
			// A second call does nothing, so the content reference is never released twice.
			if (_deleted)
			{
				return;
			}

			_deleted = true;

			if (deleteContent)
			{
				ContentScene.Owner.TryRemove(ContentScene);
			}
			else
			{
				ContentScene.Release();
			}

			ContentScene.Owner.PropertyChanged -= HandleContentScenePropertyChanged;
			TargetGroup.GroupItemsListChanged -= HandleLayoutGroupItemsListChanged;
			TargetGroup.Layout.LayoutElementsMoved -= HandleLayoutElementsTranslated;
			TargetGroup.Layout.LayoutElementsRotated -= HandleLayoutElementsTranslated;
			TargetGroup.Layout.LayoutElementsScaled -= HandleLayoutElementsTranslated;

			// Raised only after all handlers are detached, so listeners see a scene that no longer
			// reacts to layout changes.
			SceneDeleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Replaces the saved content scene with that from the preview.
		/// </summary>
		public void SaveCloneToOriginal()
		{
			if (_contentSceneToEdit != default)
			{
				// Only the Values property is copied; positions and sizes are rebuilt from the
				// layout on each side.
				object newValue = _contentSceneToEdit.FindPropertyByIdentifier("Values").Value;
				ContentScene.FindPropertyByIdentifier("Values").Value = newValue;
			}
		}

		/// <summary>
		/// Replaces the preview content scene with that saved previously.
		/// </summary>
		public void RevertChangesToClone()
		{
			if (_contentSceneToEdit != default)
			{
				object originalValue = ContentScene.FindPropertyByIdentifier("Values").Value;
				_contentSceneToEdit.FindPropertyByIdentifier("Values").Value = originalValue;
			}
		}

		/// <summary>
		/// Gets the IDs of the devices that are explicitly in the scene.
		/// </summary>
		/// <returns>The list of touched device IDs.</returns>
		public List<Guid> GetTouchedIDs()
		{
			HashSet<Guid> touchedSet = new ();

			// Several functions can share one device, so the set collapses them to one ID per
			// device.
			foreach (IDeviceFunction deviceFunction in TouchedDevices)
			{
				touchedSet.Add(deviceFunction.BusInterface.Device.ID);
			}

			return new List<Guid>(touchedSet);
		}

		/// <summary>
		/// Updates the touch set of device IDs.
		/// </summary>
		/// <param name="touchedDeviceIds">The device ID set to update to.</param>
		public void UpdateTouchedSet(HashSet<Guid> touchedDeviceIds)
		{
			List<IDeviceFunction> newFunctionList = new ();
			TargetGroup.Layout.GetFunctionsForItems(TargetGroup.Items, TargetGroup.FunctionClass, newFunctionList);

			// If touchedDeviceIds is not default (i.e. scene loaded from storage) udpate according to ID set.
			if (touchedDeviceIds != default)
			{
				foreach (IDeviceFunction deviceFunction in newFunctionList)
				{
					if (touchedDeviceIds.Contains(deviceFunction.BusInterface.Device.ID))
					{
						TouchedDevices.Add(deviceFunction);
					}
				}
			}

			// If touchedDeviceIds is default (i.e. scene just created in memory), add all current device functions of the group.
			else
			{
				foreach (IDeviceFunction newDeviceFunction in newFunctionList)
				{
					TouchedDevices.Add(newDeviceFunction);
				}
			}
		}

		/// <summary>
		/// Removes the specified touched scene devices.
		/// </summary>
		/// <param name="removedSceneDevices">The scene devices to remove.</param>
		public void RemoveSceneDevices(HashSet<IDeviceFunction> removedSceneDevices)
		{
			// removedSceneDevices is expected to hold only functions already in the list, so that
			// newCount equals the number of survivors.
			int newCount = _deviceFunctions.Count - removedSceneDevices.Count;
			List<IDeviceFunction> newFunctionList = new (newCount);
			int[] oldFunctionIndices = new int[newCount];
			bool[] removedSceneDevicesEffectTouches = new bool[newCount];
			int newFunctionIndex = 0;

			foreach (IDeviceFunction deviceFunction in _deviceFunctions)
			{
				if (!removedSceneDevices.Contains(deviceFunction))
				{
					newFunctionList.Add(deviceFunction);
					// Maps each surviving slot to its old index; for old [A, B, C] with B removed
					// this gives [0, 2].
					oldFunctionIndices[newFunctionIndex] = _deviceFunctions.IndexOf(deviceFunction);
					removedSceneDevicesEffectTouches[newFunctionIndex] = TouchedDevices.Contains(deviceFunction);
					newFunctionIndex++;
				}
			}

			// Old positions and sizes are cleared so the migration does not carry values from the
			// previous layout.
			ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, default(CollectionPropertyValue<Vector3D>));
			ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, default(CollectionPropertyValue<Size3D>));
			_sceneInitializer.MigrateValuesAndFill(ContentScene, oldFunctionIndices, removedSceneDevicesEffectTouches);

			if (_contentSceneToEdit != default)
			{
				_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, default(CollectionPropertyValue<Vector3D>));
				_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, default(CollectionPropertyValue<Size3D>));
				_sceneInitializer.MigrateValuesAndFill(_contentSceneToEdit, oldFunctionIndices, removedSceneDevicesEffectTouches);
			}

			// Reads the group's items rather than _deviceFunctions, and ReplaceRange runs last so
			// the list changes only after the content already matches it.
			UpdateNormalizedSceneRect();
			_deviceFunctions.ReplaceRange(newFunctionList);
		}

		/// <summary>
		/// Recreates this scene with the new functions set.
		/// </summary>
		/// <param name="touchedDevices">The new function devices to use.</param>
		public void RecreateScene(List<Guid> touchedDevices)
		{
			// Replaces the current touched set, then forces a migration so the content matches
			// the new set.
			TouchedDevices.Clear();
			UpdateTouchedSet(new HashSet<Guid>(touchedDevices));
			UpdateFunctionList(false);
		}

		/// <summary>
		/// Gets the editable clone.
		/// </summary>
		/// <param name="previewContent">The preview content to get the clone from.</param>
		public DesignTimeContentObject GetCloneForEdit(DesignTimeContent previewContent)
		{
			// A clone already present in the preview content under PersistentCloneId is reused as
			// is.
			DesignTimeContentObject retVal = previewContent.Find(PersistentCloneId);

			if (retVal == default)
			{
				// First edit clones the saved scene; later edits clone the previous edit copy, so
				// unsaved changes carry over into the new preview.
				if (_contentSceneToEdit == default)
				{
					// Maps the source ID to PersistentCloneId so the later Find by that ID can
					// locate this clone.
					Dictionary<Guid, Guid> persistentCloneIdMap = new ()
					{
						{ ContentScene.ID, PersistentCloneId },
					};

					retVal = previewContent.CreateDeepClone(ContentScene, out var _, persistentCloneIdMap);
				}
				else
				{
					Dictionary<Guid, Guid> persistentCloneIdMap = new ()
					{
						{ PersistentCloneId, PersistentCloneId },
					};
					retVal = previewContent.CreateDeepClone(_contentSceneToEdit, out var _, persistentCloneIdMap);
				}

				_contentSceneToEdit = retVal;
			}

			return retVal;
		}

		#endregion

		#region Internal Members

		internal void UpdateFunctionList(bool forceExistingContent)
		{
			List<IDeviceFunction> newFunctionList = new ();
			TargetGroup.Layout.GetFunctionsForItems(TargetGroup.Items, TargetGroup.FunctionClass, newFunctionList);
			// Passing false always migrates; true keeps stored content unless it holds too few
			// entries for the current functions.
			bool migrationRequired = !forceExistingContent || !_sceneInitializer.HasSufficientContent(ContentScene, newFunctionList.Count);

			if (migrationRequired)
			{
				int[] oldFunctionIndices = new int[newFunctionList.Count];
				bool[] newFunctionDevicesEffectsTouchedStates = new bool[newFunctionList.Count];

				for (int index = 0; index < newFunctionList.Count; index++)
				{
					IDeviceFunction deviceFunction = newFunctionList[index];

					// IndexOf runs against the list from before ReplaceRange, so each slot holds
					// the function's old index, or -1 for a function new to the scene.
					oldFunctionIndices[index] = _deviceFunctions.IndexOf(deviceFunction);
					newFunctionDevicesEffectsTouchedStates[index] = TouchedDevices.Contains(deviceFunction);
				}

				// Make sure any old layout position/size values are removed before migrating.
				ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, default(CollectionPropertyValue<Vector3D>));
				ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, default(CollectionPropertyValue<Size3D>));
				_sceneInitializer.MigrateValuesAndFill(ContentScene, oldFunctionIndices, newFunctionDevicesEffectsTouchedStates);

				if (_contentSceneToEdit != default)
				{
					_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, default(CollectionPropertyValue<Vector3D>));
					_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, default(CollectionPropertyValue<Size3D>));
					_sceneInitializer.MigrateValuesAndFill(_contentSceneToEdit, oldFunctionIndices, newFunctionDevicesEffectsTouchedStates);
				}

				UpdateNormalizedSceneRect();
			}

			// Even without a migration, missing positions or sizes are rebuilt. In 3D layouts
			// nothing fills them, so this check passes on every call.
			if (ContentScene.GetPropertyValue(SceneContentClass.PropertyFunctionPositions) == default
				|| ContentScene.GetPropertyValue(SceneContentClass.PropertyFunctionSizes) == default)
			{
				UpdateNormalizedSceneRect();
			}

			_deviceFunctions.ReplaceRange(newFunctionList);
		}

		#endregion

		#region Private Helpers

		private void HandleContentScenePropertyChanged(object sender, DesignTimePropertyEventArgs e)
		{
			EventHandler nameChanged = NameChanged;

			// The owner reports changes to every object it holds, so only this scene's display
			// name counts.
			if (nameChanged != default
				&& e.Property.OwnerObject == ContentScene
				&& e.Property.Description == BaseContentClass.PropertyDisplayName)
			{
				nameChanged(this, EventArgs.Empty);
			}
		}

		private void HandleLayoutGroupItemsListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
					{
						foreach (int itemRemoved in e.OldItems)
						{
							// The removed entries are item indices; their functions are looked up
							// before UpdateFunctionList rebuilds the list, while the layout still
							// maps them.
							List<IDeviceFunction> functionsInItem = TargetGroup.Layout.FunctionsByItem[itemRemoved];

							// Update Touched IDs too.
							foreach (IDeviceFunction functionInItem in functionsInItem)
							{
								TouchedDevices.Remove(functionInItem);
							}
						}
					}

					// Falls through so removals also rebuild the function list and raise
					// SceneDevicesChanged.
					goto default;

				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Reset:
				default:
					UpdateFunctionList(false);

					SceneDevicesChanged?.Invoke(this, EventArgs.Empty);

					break;
			}
		}

		private void HandleLayoutElementsTranslated(object sender, LayoutElementsChangedEventArgs e)
		{
			// Passing false forces a migration, which renormalizes positions and sizes against the
			// new geometry.
			UpdateFunctionList(false);
		}

		private void UpdateNormalizedSceneRect()
		{
			int dimensions = TargetGroup.Layout.Dimensions;

			// Only flat layouts get normalized positions and sizes; other dimensions leave them
			// unset.
			if(dimensions == 2)
			{
				UpdateNormalizedSceneRect2D();
			}
		}

		private void UpdateNormalizedSceneRect2D()
		{
			Rect2D rect = TargetGroup.Layout.GetFullBoundingBox2D(TargetGroup.Items);

			double leftLocation = rect.Left;
			double bottomLocation = rect.Bottom;
			// A zero-width or zero-height box gives a factor of 0, so every coordinate on that
			// axis collapses to 0 instead of dividing by zero. With Left 10 and Width 50, X 35
			// maps to (35 - 10) * 0.02 = 0.5.
			double scaleFactorX = Math.Abs(rect.Width) > double.Epsilon ? 1 / rect.Width : 0;
			double scaleFactorY = Math.Abs(rect.Height) > double.Epsilon ? 1 / rect.Height : 0;

			if (TargetGroup.Layout.Dimensions != 2)
			{
				return;
			}

			List<Vector3D> vectors = new List<Vector3D>();
			List<Size3D> functionSizes = new List<Size3D>();

			foreach (var itemIndex in TargetGroup.Items)
			{
				var functions = new List<IDeviceFunction>();
				var positionList = new List<Vector2D>();

				// Negative item indices get neither positions nor sizes.
				if (itemIndex >= 0)
				{
					TargetGroup.Layout.GetFunctionsForItems(new List<int> { itemIndex }, TargetGroup.FunctionClass, functions);
					TargetGroup.Layout.GetFunctionPositions2D(new List<int> { itemIndex }, TargetGroup.FunctionClass, positionList);

					for (int i = 0; i < positionList.Count; i++)
					{
						// Assumes both layout queries return the functions and positions of one
						// item in the same order.
						IDeviceFunction function = functions[i];
						var deviceType = function.BusInterface.Device.Type;
						var position = positionList[i];
						vectors.Add(new Vector3D((position.X - leftLocation) * scaleFactorX, (position.Y - bottomLocation) * scaleFactorY, 0));
						var layoutDescriptor = deviceType.LayoutDescriptor;
						if (layoutDescriptor == default)
						{
							functionSizes.Add(new Size3D());
						}
						else
						{
							if (itemIndex < TargetGroup.Layout.Elements.Count)
							{
								// Size is the device's function size scaled into the normalized
								// box and by the element's own scale.
								functionSizes.Add(new Size3D(layoutDescriptor.FunctionSizeX * scaleFactorX * TargetGroup.Layout.Elements[itemIndex].ScaleX,
									layoutDescriptor.FunctionSizeY * scaleFactorY * TargetGroup.Layout.Elements[itemIndex].ScaleY,
									0));
							}
						}
					}
				}
			}

			ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, new CollectionPropertyValue<Vector3D>(vectors));
			ContentScene.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, new CollectionPropertyValue<Size3D>(functionSizes));

			if (_contentSceneToEdit != default)
			{
				_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionPositions, new CollectionPropertyValue<Vector3D>(vectors));
				_contentSceneToEdit.SetPropertyValue(SceneContentClass.PropertyFunctionSizes, new CollectionPropertyValue<Size3D>(functionSizes));
			}
		}

		#endregion
	}
}
