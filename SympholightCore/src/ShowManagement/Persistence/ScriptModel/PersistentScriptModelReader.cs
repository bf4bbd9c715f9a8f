using System;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Scripting.Model;

namespace SympholightCore.ShowManagement.Persistence.ScriptModel
{
    /// <summary>
    /// Fills the show's <see cref="Scripting.Model.ScriptModel"/> from a <see cref="PersistentScriptModel"/>.
    /// </summary>
    internal sealed class PersistentScriptModelReader : IPersistentModelReader
    {
        public const int PersistentModelVersion = 2;

        private readonly Scripting.Model.ScriptModel _scriptModel;

        public PersistentScriptModelReader(Scripting.Model.ScriptModel scriptModel)
        {
            _scriptModel = scriptModel ?? throw new ArgumentNullException(nameof(scriptModel));
        }

        public Type GetEditableModelType()
        {
            return typeof(Scripting.Model.ScriptModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentScriptModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var scriptModel = persistentModel as PersistentScriptModel;
            if (scriptModel == null || scriptModel.Version != PersistentModelVersion)
                return false;

            _scriptModel.Clear();
            if (scriptModel.Scripts != null)
            {
                foreach (PersistentScript script in scriptModel.Scripts)
                {
                    _scriptModel.AddScript(new Script(script.Id, script.Name, script.Code));
                }
            }
            return true;
        }

        /// <summary>
        /// Incremental update is not supported, so false is always returned.
        /// </summary>
        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            return false;
        }
    }
}
