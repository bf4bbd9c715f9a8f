/*
 * Saves each scene in the SceneModel as a PersistentScene holding its name, target group ID,
 * content ID and touched device IDs, and wraps the list in a version-1 PersistentSceneModel.
 * Groups and content are stored only by ID, so the reader must resolve them against already loaded
 * layouts and content.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.SceneModel;

namespace SympholightCore.Arrangement
{
  public sealed class PersistentSceneModelWriter : IPersistentModelWriter
  {
    /// <summary>
    /// The reader accepts only version 1, so this value must stay in step with it.
    /// </summary>
    public const int PersistentModelVersion = 1;

    private readonly SceneModel _sceneModel;

    public PersistentSceneModelWriter(SceneModel sceneModel)
    {
      _sceneModel = sceneModel;
    }

    public IPersistentModel SaveToPersistentModel()
    {
      List<PersistentScene> sceneList = new List<PersistentScene>();
      foreach (Scene scene in _sceneModel.Scenes)
      {
        sceneList.Add(new PersistentScene
        {
          Name = scene.Name,
          Group = scene.TargetGroup.ID,
          Content = scene.ContentScene.ID,
          TouchedDevices = scene.GetTouchedIDs(),
        });
      }
      var sceneModel = new PersistentSceneModel
      {
        Version = PersistentModelVersion,
        Scenes = sceneList,
      };
      return sceneModel;
    }

    public System.Type GetEditableModelType()
    {
      return typeof(SceneModel);
    }

    public System.Type GetPersistentModelType()
    {
      return typeof(PersistentSceneModel);
    }

    public int GetPersistentModelVersion()
    {
      return PersistentModelVersion;
    }
  }
}
