/*
 * Rebuilds scenes in a live SceneModel from a stored PersistentSceneModel. Each stored scene is
 * linked to an existing layout group and a design-time content object by ID.
 * LoadFromPersistentModel accepts only a PersistentSceneModel of version 1 and passes each stored
 * scene to LoadScene. LoadScene resolves the group by searching the layout model and the content
 * through DesignTimeContent. A scene whose group or content cannot be found, or whose content is
 * not a scene kind, is logged and skipped. Scenes therefore load only if the layout model already
 * holds their groups.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.Devices.Arrangement;
using SympholightCore.ShowManagement.Persistence.SceneModel;
using SympholightCore.ShowManagement.Persistence;

namespace SympholightCore.Arrangement
{
  public sealed class PersistentSceneModelReader : IPersistentModelReader
  {
    public const int PersistentModelVersion = 1;

    private readonly SceneModel _sceneModel;
    private readonly LayoutModel _layoutModel;
    private readonly DesignTimeContent _designTimeContent;

    public PersistentSceneModelReader(SceneModel sceneModel, LayoutModel layoutModel, DesignTimeContent designTimeContent)
    {
      _sceneModel = sceneModel;
      _layoutModel = layoutModel;
      _designTimeContent = designTimeContent;
    }

    public bool LoadFromPersistentModel(IPersistentModel persistentModel)
    {
      // A wrong type or version returns false and adds nothing.
      if (!(persistentModel is PersistentSceneModel) || persistentModel.Version != PersistentModelVersion)
        return false;

      PersistentSceneModel sceneModel = (PersistentSceneModel)persistentModel;
      // A null scene list counts as no scenes and still returns true.
      if (sceneModel.Scenes != null)
      {
        foreach (PersistentScene scene in sceneModel.Scenes)
        {
          LoadScene(scene);
        }
      }
      return true;
    }

    public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
    {
      return true;
    }
    #region Scene

    private void LoadScene(PersistentScene persistentScene)
    {
      LayoutGroup group = GetLayoutGroup(persistentScene);
      if (group == null)
      {
        ShowFileManager.Log.ErrorFormat("Unable to find layout group (ID: {0}) for scene {1}", persistentScene.Group, persistentScene.Name);
        return;
      }

      // The content must exist and its class must be a kind of ContentScene. Other content with a
      // matching ID is rejected.
      DesignTimeContentObject contentObject = _designTimeContent.Find(persistentScene.Content);
      if (contentObject == null || !contentObject.Type.ContentClass.IsKindOf(ContentScene.Class))
      {
        ShowFileManager.Log.ErrorFormat("Unable to find content (ID: {0}) for scene {1}", persistentScene.Content, persistentScene.Name);
        return;
      }

      // With no stored touched devices, CreateScene receives null rather than an empty set.
      HashSet<Guid> touchedIDs = null;
      if (persistentScene.TouchedDevices.Count > 0)
      {
        touchedIDs = new HashSet<Guid>(persistentScene.TouchedDevices);
      }

      _sceneModel.AddScene(_sceneModel.CreateScene(group, contentObject, touchedIDs));
    }

    #endregion

    /// <summary>
    /// Returns the first group whose ID matches, searching layouts in order and then groups within
    /// each layout, or null if none matches.
    /// </summary>
    private LayoutGroup GetLayoutGroup(PersistentScene persistentScene)
    {
      LayoutGroup layoutGroup = null;
      for (var i = 0; i < _layoutModel.Layouts.Count; i++)
      {
        Layout layoutElement = _layoutModel.Layouts[i];
        for (var j = 0; j < layoutElement.Groups.Count; j++)
        {
          LayoutGroup group = layoutElement.Groups[j];
          if (persistentScene.Group.Equals(group.ID))
          {
            layoutGroup = group;
            break;
          }
        }

        // The inner break leaves only the group loop; this check stops the layout loop too.
        if (layoutGroup != null)
          break;
      }
      return layoutGroup;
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
