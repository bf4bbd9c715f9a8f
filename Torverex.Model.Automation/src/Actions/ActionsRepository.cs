using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    /// <summary>
    /// The actions repository.
    /// </summary>
    /// <typeparam name="TActionType">The object type which the actions repository handles.</typeparam>
    public abstract class ActionsRepository<TActionType> : DistributedRepository<TActionType>
        where TActionType : MainAction
    {
        /// <summary>
        /// The current version of the actions repository (-instances).
        /// </summary>
        public new const int CurrentVersion = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsRepository{TActionType}"/> class.
        /// </summary>
        /// <param name="instanceRepositoryPool">The pool that stores all instance repositories.</param>
        /// <param name="functionRepositories">
        /// All function repositories of the system. This is required to look up the function repository for the
        /// correct objects.
        /// </param>
        protected ActionsRepository(InstanceRepositoryPool instanceRepositoryPool,
            IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, "AutomationActions", functionRepositories, false, CurrentVersion)
        {
        }

        /// <summary>
        /// Deletes the given action object.
        /// </summary>
        /// <param name="action">The action object that should be deleted.</param>
        /// <returns><c>true</c> if successfully deleted, otherwise <c>false</c>. Could fail, if the optional object has
        /// been changed by a foreign application in the meantime.</returns>
        public virtual bool DeleteAction(TActionType action)
        {
            // Null returns false; for a non-null action true is returned without checking the
            // result of DeleteObject.
            if (action != null)
            {
                DeleteObject(action.Identifier);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the action list ordered by position.
        /// </summary>
        /// <returns>The ordered action list.</returns>
        public virtual IOrderedEnumerable<TActionType> GetActions()
        {
            // Actions with the same position keep their order in the underlying collection, since
            // OrderBy is stable.
            return Objects.OrderBy(action => action.Position);
        }

        /// <summary>
        /// Gets the action for the specified identifier.
        /// </summary>
        /// <param name="identifier">The identifier of the action.</param>
        /// <returns>The action or <c>null</c> when not found.</returns>
        public virtual TActionType GetAction(Guid identifier)
        {
            // Matches on the string form of the Guid, so identifiers must be stored in the default
            // Guid format.
            return Objects.FirstOrDefault(action => action.Identifier == identifier.ToString());
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void ClearActions()
        {
            Clear();
        }

        #region SequenceAction

        /// <summary>
        /// Creates a sequence action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="actionType">The type of the <see cref="SequenceAction"/>.</param>
        /// <param name="sequenceIdentifier">The <see cref="SequenceAction.SequenceIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public SequenceAction CreateSequenceAction(Guid objectId, string name, string description,
            SequenceActionType actionType, Guid sequenceIdentifier, int position = 0)
        {
            // The object type string is written inline here, while the other factories use the
            // ObjectType constant of their class.
            if (CreateObject("SequenceAction", objectId.ToString()) is SequenceAction action)
            {
                action.Name = name;
                action.Description = description;
                // Unlike scheduler events, actions default to position 0, and no renumbering is
                // done, so several actions can share a position.
                action.Position = position;
                action.ActionType = actionType;
                action.SequenceIdentifier = sequenceIdentifier;
                // All properties are committed in one call after they are set, so other replicas
                // receive the fully built action.
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupSceneNumberAction

        /// <summary>
        /// Creates a DALI group scene number action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="sceneNumber">The <see cref="DaliGroupSceneNumberAction.SceneNumber"/> of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupSceneNumberAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupSceneNumberAction CreateDaliGroupSceneNumberAction(Guid objectId, string name,
            string description, int sceneNumber, Guid daliGroupIdentifier, int position = 0)
        {
            // The pattern match returns null when the repository cannot create this type or
            // returns a different one.
            if (CreateObject(DaliGroupSceneNumberAction.ObjectType, objectId.ToString()) is DaliGroupSceneNumberAction
                action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.SceneNumber = sceneNumber;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupOffAction

        /// <summary>
        /// Creates a DALI group off action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupOffAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupOffAction CreateDaliGroupOffAction(Guid objectId, string name,
            string description, Guid daliGroupIdentifier, int position = 0)
        {
            if (CreateObject(DaliGroupOffAction.ObjectType, objectId.ToString()) is DaliGroupOffAction
                action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupOnAction

        /// <summary>
        /// Creates a DALI group on action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupOnAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupOnAction CreateDaliGroupOnAction(Guid objectId, string name,
            string description, Guid daliGroupIdentifier, int position = 0)
        {
            if (CreateObject(DaliGroupOnAction.ObjectType, objectId.ToString()) is DaliGroupOnAction
                action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupBrightnessAction

        /// <summary>
        /// Creates a DALI Group brightness action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="brightlevel">The brightness level.
        /// <see cref="DaliGroupBrightnessAction.BrightLevel"/> of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupBrightnessAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupBrightnessAction CreateDaliGroupBrightnessAction(Guid objectId, string name,
            string description, int brightlevel, Guid daliGroupIdentifier, int position = 0)
        {
            // No range check is made, so any brightness level is stored as given.
            if (CreateObject(DaliGroupBrightnessAction.ObjectType, objectId.ToString()) is
                DaliGroupBrightnessAction action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.BrightLevel = brightlevel;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupColorTemperatureAction

        /// <summary>
        /// Creates a DALI group color temperature action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="temperaturere">The color temperature in Kelvin
        /// <see cref="DaliGroupColorTemperatureAction.Temperature"/> of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupColorTemperatureAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupColorTemperatureAction CreateDaliGroupColorTemperatureAction(Guid objectId, string name,
            string description, int temperaturere, Guid daliGroupIdentifier, int position = 0)
        {
            // The Kelvin value is stored without a range check.
            if (CreateObject(DaliGroupColorTemperatureAction.ObjectType, objectId.ToString()) is
                DaliGroupColorTemperatureAction action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.Temperature = temperaturere;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupColorHslAction

        /// <summary>
        /// Creates a DALI group color HSL action with the given identifier.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="hue">The hue in degree
        /// <see cref="DaliGroupColorHslAction.Hue"/> of the action.</param>
        /// <param name="saturation">The saturation in percent
        /// <see cref="DaliGroupColorHslAction.Saturation"/> of the action.</param>
        /// <param name="luminance">The luminance in percent
        /// <see cref="DaliGroupColorHslAction.Luminance"/> of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupColorHslAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        ///  The created action. <c>null</c> if the action could not be created (e.g. some internal
        /// failure).
        /// </returns>
        public DaliGroupColorHslAction CreateDaliGroupColorHslAction(Guid objectId, string name,
            string description, int hue, int saturation, int luminance, Guid daliGroupIdentifier, int position = 0)
        {
            // Hue, saturation and luminance are stored without range checks.
            if (CreateObject(DaliGroupColorHslAction.ObjectType, objectId.ToString()) is
                DaliGroupColorHslAction action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.Hue = hue;
                action.Saturation = saturation;
                action.Luminance = luminance;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region DaliGroupDaylightHarvestAction

        /// <summary>
        /// Creates a DALI group Daylight harvest action with the given identifier. Can be a ramp switch action or a
        /// target action.
        /// </summary>
        /// <param name="objectId">The custom object identifier.</param>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="targetValue">
        /// The expected <see cref="DaliGroupDaylightHarvestAction.TargetValue"/> of the action.
        /// </param>
        /// <param name="isRamp">The <see cref="DaliGroupDaylightHarvestAction.IsRamp"/> value of the action.</param>
        /// <param name="rampGradient">
        /// The expected <see cref="DaliGroupDaylightHarvestAction.RampGradient"/> of the action.
        /// </param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupDaylightHarvestAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupDaylightHarvestAction CreateDaliGroupDaylightHarvestAction(Guid objectId, string name,
            string description, double targetValue, bool isRamp, double rampGradient, Guid daliGroupIdentifier,
            int position = 0)
        {
            // TargetValue and RampGradient are stored even when IsRamp does not call for them, so
            // consumers must read IsRamp first.
            if (CreateObject(DaliGroupDaylightHarvestAction.ObjectType, objectId.ToString()) is
                DaliGroupDaylightHarvestAction action)
            {
                action.Name = name;
                action.Description = description;
                action.Position = position;
                action.TargetValue = targetValue;
                action.IsRamp = isRamp;
                action.RampGradient = rampGradient;
                action.DaliGroupIdentifier = daliGroupIdentifier;
                action.Commit();

                return action;
            }

            return null;
        }

        #endregion

        #region SequenceAction

        /// <summary>
        /// Creates a sequence action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="actionType">The type of the <see cref="SequenceAction"/>.</param>
        /// <param name="sequenceIdentifier">The <see cref="SequenceAction.SequenceIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public SequenceAction CreateSequenceAction(string name, string description,
            SequenceActionType actionType, Guid sequenceIdentifier, int position = 0)
        {
            // This overload and the ones below differ from the ones above only in generating a
            // fresh Guid as the identifier.
            return CreateSequenceAction(Guid.NewGuid(), name, description, actionType, sequenceIdentifier, position);
        }

        #endregion

        #region DaliGroupSceneNumberAction

        /// <summary>
        /// Creates a DALI group scene number action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="sceneNumber">The <see cref="DaliGroupSceneNumberAction.SceneNumber"/> of the action.</param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupSceneNumberAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupSceneNumberAction CreateDaliGroupSceneNumberAction(string name, string description,
            int sceneNumber, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupSceneNumberAction(Guid.NewGuid(), name, description, sceneNumber, daliGroupIdentifier,
                position);
        }

        #endregion

        #region DaliGroupOffAction

        /// <summary>
        /// Creates a DALI group off action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupOffAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupOffAction CreateDaliGroupOffAction(string name,
            string description, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupOffAction(Guid.NewGuid(), name, description, daliGroupIdentifier, position);
        }

        #endregion

        #region DaliGroupOnAction

        /// <summary>
        /// Creates a DALI group on action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="daliGroupIdentifier">The
        /// <see cref="DaliGroupOnAction.DaliGroupIdentifier"/> of the action.</param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupOnAction CreateDaliGroupOnAction(string name,
            string description, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupOnAction(Guid.NewGuid(), name, description, daliGroupIdentifier, position);
        }

        #endregion

        #region DaliGroupBrightnessAction

        /// <summary>
        /// Creates a DALI group brightness action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="brightlevel">The wanted brightness level.</param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupBrightnessAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupBrightnessAction CreateDaliGroupBrightnessAction(string name,
            string description, int brightlevel, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupBrightnessAction(Guid.NewGuid(), name, description, brightlevel, daliGroupIdentifier,
                position);
        }

        #endregion

        #region DaliGroupColorTemperatureAction

        /// <summary>
        /// Creates a DALI group color temperature action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="temperature">The temperature in Kelvin.</param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupColorTemperatureAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created (e.g. some internal failure).
        /// </returns>
        public DaliGroupColorTemperatureAction CreateDaliGroupColorTemperatureAction(string name,
            string description, int temperature, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupColorTemperatureAction(Guid.NewGuid(), name, description, temperature,
                daliGroupIdentifier, position);
        }

        #endregion

        #region DaliGroupColorHslAction

        /// <summary>
        /// Creates a DALI group color hsl action with a random identifier.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="hue">The hue in degree.</param>
        /// <param name="saturation">The saturation in percent.</param>
        /// <param name="luminance">The luminance in percent.</param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupColorHslAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if some internal failure occur.
        /// </returns>
        public DaliGroupColorHslAction CreateDaliGroupColorHslAction(string name, string description, int hue,
            int saturation, int luminance, Guid daliGroupIdentifier, int position = 0)
        {
            return CreateDaliGroupColorHslAction(Guid.NewGuid(), name, description, hue, saturation, luminance,
                daliGroupIdentifier, position);
        }

        #endregion

        #region DaliGroupDaylightHarvestAction

        /// <summary>
        /// Creates a DALI group Daylight harvest action with a random identifier. Can be a ramp switch action or a
        /// target action.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="targetValue">
        /// The expected <see cref="DaliGroupDaylightHarvestAction.TargetValue"/> of the action.
        /// </param>
        /// <param name="isRamp">The <see cref="DaliGroupDaylightHarvestAction.IsRamp"/> value of the action.</param>
        /// <param name="rampGradient">
        /// The expected <see cref="DaliGroupDaylightHarvestAction.RampGradient"/> of the action.
        /// </param>
        /// <param name="daliGroupIdentifier">
        /// The <see cref="DaliGroupDaylightHarvestAction.DaliGroupIdentifier"/> of the action.
        /// </param>
        /// <param name="position">The desired position in the action list. Lower position are first.</param>
        /// <returns>
        /// The created action. <c>null</c> if the action could not be created.
        /// </returns>
        public DaliGroupDaylightHarvestAction CreateDaliGroupDaylightHarvestAction(string name,
            string description, double targetValue, bool isRamp, double rampGradient, Guid daliGroupIdentifier,
            int position = 0)
        {
            return CreateDaliGroupDaylightHarvestAction(Guid.NewGuid(), name, description, targetValue, isRamp,
                rampGradient, daliGroupIdentifier,
                position);
        }

        #endregion

        /// <summary>
        /// Creates a bare action of the given object type, which defaults to "SequenceAction", with
        /// only name, description and position set, and commits it.
        /// </summary>
        public TActionType CreateMainAction(string name, string description, string objectType = "SequenceAction",
            int position = 0)
        {
            // Null is returned unchanged when the object could not be created.
            TActionType instance = CreateActionInstance(name, description, objectType);

            if (instance != null)
            {
                instance.Position = position;
                // Commits once, after the position is set.
                instance.Commit();
            }

            return instance;
        }

        /// <summary>
        /// Sets name and description without committing, so the caller must commit the instance.
        /// </summary>
        private TActionType CreateActionInstance(string name, string description, string objectType)
        {
            // A fresh Guid string is used as the identifier.
            TActionType instance = CreateObject(objectType, Guid.NewGuid().ToString());

            if (instance != null)
            {
                instance.Name = name;
                instance.Description = description;
            }

            return instance;
        }
    }
}
