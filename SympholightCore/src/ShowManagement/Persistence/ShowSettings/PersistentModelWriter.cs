using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.ShowManagement.Persistence.ShowSettings
{
    /// <summary>
    /// Stores the show's settings container as a <see cref="PersistentShowSettingsContainer"/>,
    /// ordered by name.
    /// </summary>
    internal class PersistentModelWriter : IPersistentModelWriter
    {
        public const int PersistentModelVersion = PersistentModelReader.PersistentModelVersion;

        private readonly ISettingsContainer _settingsContainer;

        public PersistentModelWriter(ISettingsContainer settingsContainer)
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

        public IPersistentModel SaveToPersistentModel()
        {
            return new PersistentShowSettingsContainer
                   {
                       Version = PersistentModelVersion,
                       Settings = _settingsContainer.ShowSettings
                                                    .OrderBy(s => s.Key, StringComparer.Ordinal)
                                                    .Select(s => new PersistentShowSetting { Name = s.Key, Value = s.Value })
                                                    .ToList()
                   };
        }
    }
}
