/*
 * Keeps the ordered list of scenes and tracks whether that list has changed. Scenes can be created
 * only for the three fader function classes that have an initializer. Creating a scene does not
 * add it; AddScene or InsertScene adds it, subscribes to its SceneDeleted event and marks the
 * model dirty. When a scene raises SceneDeleted, HandleSceneDeleted removes it and unsubscribes.
 * Marking the model dirty stamps LastChange, which also raises the shared
 * EditableModelCommon.LastChange.
 */
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SympholightCore.Arrangement
{
    public sealed class SceneModel : IEditableModel
    {
        /// <summary>
        /// Maps a device function class to the initializer passed into each new scene. Classes
        /// missing from this map cannot get scenes.
        /// </summary>
        private readonly Dictionary<IDeviceFunctionClass, ISceneInitializer> _sceneInitializer;
        private readonly ObservableCollection<Scene> _scenes;
        private bool _isDirty;
        private long _lastChange;

        public SceneModel()
        {
            // Each initializer gets an effect type and two values of its colour or intensity type.
            _sceneInitializer = new Dictionary<IDeviceFunctionClass, ISceneInitializer>
                                {
                                    {
                                        RgbFaderFuncSpec.Class,
                                        new SceneInitializer<ProPhotoColor>(SceneEffectTypes.ColorType, new ProPhotoColor(0, 0, 0, 1f), new ProPhotoColor(0, 0, 0, 0))
                                    },
                                    {
                                        IntensityFaderFuncSpec.Class,
                                        new SceneInitializer<HdrIntensity>(SceneEffectTypes.IntensityType, new HdrIntensity(0, 1), new HdrIntensity(0, 0))
                                    },
                                    {
                                        RgbwFaderFuncSpec.Class,
                                        new SceneInitializer<RgbwColor>(SceneEffectTypes.RgbwType, new RgbwColor(0, 0, 0, 0, 1), new RgbwColor(0, 0, 0, 0, 0))
                                    }
                                };
            _scenes = new ObservableCollection<Scene>();
            // A read-only view over _scenes, so callers see every change but must use AddScene or
            // InsertScene to add scenes.
            Scenes = new ReadOnlyObservableCollection<Scene>(_scenes);
        }

        public ReadOnlyObservableCollection<Scene> Scenes { get; }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                // Only setting true stamps the time; setting false keeps the last stamp.
                if (value)
                    LastChange = HighResolutionCounter.ClockMicroseconds;
                var change = _isDirty != value;
                _isDirty = value;
                // Raised only on a real change, so marking an already dirty model dirty raises no
                // event.
                if (change)
                    IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public long LastChange
        {
            get => _lastChange;
            set
            {
                _lastChange = value;
                // The shared value only moves forward. Setting 100 when it holds 250 leaves it at
                // 250.
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        public bool ModifiedDuringLoad { get; set; }

        public event EventHandler IsDirtyChanged;

        public void Reset()
        {
            // Subscribers are dropped first, so neither the deletions nor the reset flag notify
            // them. The flag is cleared through the field to avoid raising the event.
            IsDirtyChanged = null;
            Clear();
            _isDirty = false;
        }

        public void Clear()
        {
            // Works on a snapshot so scenes can leave _scenes while the loop runs without breaking
            // the iteration.
            var scenes = new Scene[_scenes.Count];
            _scenes.CopyTo(scenes, 0);
            for (var i = 0; i < scenes.Length; i++)
            {
                var scene = scenes[i];
                scene.DeleteScene(true);
            }
        }

        public bool CanCreateScene(IDeviceFunctionClass deviceFunctionClass)
        {
            return _sceneInitializer.ContainsKey(deviceFunctionClass);
        }

        /// <summary>
        /// Returns null when the group's function class has no initializer. The new scene gets a
        /// fresh random ID.
        /// </summary>
        public Scene CreateScene(LayoutGroup layoutGroup, DesignTimeContentObject contentScene, HashSet<Guid> touchedDevices = null)
        {
            if (!_sceneInitializer.TryGetValue(layoutGroup.FunctionClass, out var initializer))
                return null;

            var scene = new Scene(this, layoutGroup, contentScene, initializer, Guid.NewGuid(), touchedDevices);
            return scene;
        }

        /// <summary>
        /// Same as the overload above, but uses the given cloneId instead of a new ID.
        /// </summary>
        public Scene CreateScene(LayoutGroup layoutGroup, DesignTimeContentObject contentScene, Guid cloneId, HashSet<Guid> touchedDevices = null)
        {
            if (!_sceneInitializer.TryGetValue(layoutGroup.FunctionClass, out var initializer))
                return null;

            var scene = new Scene(this, layoutGroup, contentScene, initializer, cloneId, touchedDevices);
            return scene;
        }

        public void AddScene(Scene scene)
        {
            if (scene == null)
                throw new ArgumentNullException(nameof(scene));
            // A scene already present is ignored, so it is never subscribed twice and the model is
            // not marked dirty.
            if (!_scenes.Contains(scene))
            {
                _scenes.Add(scene);
                scene.SceneDeleted += HandleSceneDeleted;
                IsDirty = true;
            }
        }

        public void InsertScene(int index, Scene scene)
        {
            if (scene == null)
                throw new ArgumentNullException(nameof(scene));
            if (!_scenes.Contains(scene))
            {
                // The index follows Collection.Insert rules; a value outside 0..Count throws.
                _scenes.Insert(index, scene);
                scene.SceneDeleted += HandleSceneDeleted;
                IsDirty = true;
            }
        }

        public Scene GetScene(Guid sceneId)
        {
            // Matches on the content scene's ID and returns the first match, or null if none
            // matches.
            return Scenes.FirstOrDefault(scene => scene.ContentScene.ID.Equals(sceneId));
        }

        private void HandleSceneDeleted(object sender, EventArgs e)
        {
            if (sender is Scene scene)
            {
                var index = _scenes.IndexOf(scene);
                // Scenes not in the collection are ignored, so a repeated delete event changes
                // nothing.
                if (index > -1)
                {
                    _scenes.RemoveAt(index);
                    scene.SceneDeleted -= HandleSceneDeleted;
                    IsDirty = true;
                }
            }
        }


        /// <summary>
        /// Scans all scenes in order and returns a new list, which is empty when no scene targets
        /// the group.
        /// </summary>
        public List<Scene> GetScenesForGroup(Guid layoutGroupID)
        {
            var scenes = new List<Scene>();

            foreach (var scene in Scenes)
            {
                if (scene.TargetGroup.ID.Equals(layoutGroupID))
                {
                    scenes.Add(scene);
                }
            }

            return scenes;
        }
    }
}
