using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ScriptModel;

namespace SympholightCore.Scripting.Model
{
    /// <summary>
    /// Stores the show's scripts (their saved code, not the edited one).
    /// </summary>
    internal sealed class PersistentScriptModelWriter : IPersistentModelWriter
    {
        public const int PersistentModelVersion = 2;

        private readonly ScriptModel _scriptModel;

        public PersistentScriptModelWriter(ScriptModel scriptModel)
        {
            _scriptModel = scriptModel ?? throw new ArgumentNullException(nameof(scriptModel));
        }

        public Type GetEditableModelType()
        {
            return typeof(ScriptModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentScriptModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public IPersistentModel SaveToPersistentModel()
        {
            var persistentModel = new PersistentScriptModel
                                  {
                                      Version = PersistentModelVersion,
                                      Scripts = new List<PersistentScript>()
                                  };
            foreach (Script script in _scriptModel.Scripts)
            {
                persistentModel.Scripts.Add(new PersistentScript { Id = script.Id, Name = script.ClassName, Code = script.Code });
            }
            return persistentModel;
        }
    }
}
