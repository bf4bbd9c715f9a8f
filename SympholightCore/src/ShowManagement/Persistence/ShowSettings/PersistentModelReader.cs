using System;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ShowSettings
{
    /// <summary>
    /// Fills the show's settings container from a <see cref="PersistentShowSettingsContainer"/>.
    /// </summary>
    internal class PersistentModelReader : IPersistentModelReader
    {
        public const int PersistentModelVersion = 1;

        private readonly ISettingsContainer _settingsContainer;

        public PersistentModelReader(ISettingsContainer settingsContainer)
        {
            _settingsContainer = settingsContainer ?? throw new ArgumentNullException(nameof(settingsContainer));
        }

        public Type GetEditableModelType()
        {
            return _settingsContainer.GetType();
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentShowSettingsContainer);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var settingsModel = persistentModel as PersistentShowSettingsContainer;
            if (settingsModel == null || settingsModel.Version != PersistentModelVersion)
                return false;

            // Settings without a name are skipped.
            foreach (PersistentShowSetting setting in settingsModel.Settings ?? new System.Collections.Generic.List<PersistentShowSetting>())
            {
                if (!string.IsNullOrEmpty(setting.Name))
                {
                    _settingsContainer.SaveSetting(setting.Name, setting.Value ?? string.Empty);
                }
            }
            return true;
        }

        /// <summary>
        /// Settings of the model are added to or replace those of the container.
        /// </summary>
        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            return LoadFromPersistentModel(persistentModel);
        }
    }
}
