using System;

namespace SympholightCore.ShowManagement.Persistence.TriggerModel
{
    /// <summary>
    /// A model of older shows that this version neither reads nor writes. Declared so that such
    /// shows still deserialize: the model's content is kept in
    /// <see cref="PersistentModel.UnknownElements"/> and, having no reader, it is left out on load.
    /// </summary>
    [Serializable]
    public sealed class PersistentTriggerModel : PersistentModel
    {
        /// <summary>
        /// Fixed description for this persisted model.
        /// </summary>
        public override string ModelDescription => "Trigger";
    }
}
