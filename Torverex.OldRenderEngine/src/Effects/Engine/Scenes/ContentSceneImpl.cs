/*
 * Holds a scene's per-function values together with the position and size of each function as
 * plain arrays. The arrays are filled from the design-time specification at initialisation and
 * refreshed when the matching runtime property changes. Scene effects read these arrays and
 * subscribe to ScenePropertyChanged, which fires only for position or size updates, not for value
 * updates.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Scenes
{
  internal class ContentSceneImpl<TValueType>: RuntimeContentObject
  {
    public ContentSceneImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
      : base(owner, type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>
    /// Replaced wholesale from the values collection and indexed by function number.
    /// </summary>
    public TValueType[] Values { get; private set; }
    
    public Vector3D[] FunctionPositions { get; private set; }
    
    public Size3D[] FunctionSizes { get; private set; }

    /// <summary>
    /// Raised after FunctionPositions or FunctionSizes is replaced, so listeners can rebuild
    /// anything derived from the geometry.
    /// </summary>
    public event EventHandler ScenePropertyChanged;

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      // Values is matched by its identifier string, while positions and sizes are matched by their
      // property descriptions.
      if (property.Description.Identifier == "Torverex.ContentScene.Values")
      {
        var valueCollection = property.Value as CollectionPropertyValue<TValueType>;
        // A null or differently typed collection leaves the previous array in place, and no event
        // is raised for value changes.
        if (valueCollection != null)
          Values = valueCollection.ToArray();
      }
      else if (property.Description == ContentScene.PropertyFunctionPositions)
      {
        var functionPositionCollection = ((RuntimeProperty<CollectionPropertyValue<Vector3D>>)property).Value;
        // A null collection keeps the previous positions and raises no event.
        if (functionPositionCollection != null)
        {
          FunctionPositions = functionPositionCollection.ToArray();
          OnScenePropertyChanged();
        }
      }
      else if (property.Description == ContentScene.PropertyFunctionSizes)
      {
        var functionSizeCollection = ((RuntimeProperty<CollectionPropertyValue<Size3D>>)property).Value;
        if (functionSizeCollection != null)
        {
          FunctionSizes = functionSizeCollection.ToArray();
          OnScenePropertyChanged();
        }
      }
    }

    protected override void OnInitializing(DesignTimeContentObject spec)
    {
      base.OnInitializing(spec);

      // The values property is looked up by identifier and cast to the collection type for
      // TValueType.
      var valueCollection = ((DesignTimeProperty<CollectionPropertyValue<TValueType>>)spec.FindPropertyByIdentifier("Torverex.ContentScene.Values")).Value;
      if (valueCollection != null)
        Values = valueCollection.ToArray();

      var functionPositionCollection = spec.GetPropertyValue<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>>(ContentScene.PropertyFunctionPositions);
      if (functionPositionCollection != null)
      {
        FunctionPositions = functionPositionCollection.ToArray();
        // Raised during initialisation as well, so any handler already attached sees the initial
        // geometry arrive.
        OnScenePropertyChanged();
      }

      var functionSizeCollection = spec.GetPropertyValue<CollectionPropertyValue<Size3D>, CollectionPropertyValue<Size3D>>(ContentScene.PropertyFunctionSizes);
      if (functionSizeCollection != null)
      {
        FunctionSizes = functionSizeCollection.ToArray();
        OnScenePropertyChanged();
      }
    }

    private void OnScenePropertyChanged()
    {
      ScenePropertyChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
