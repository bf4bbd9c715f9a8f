namespace Torverex.Base.Persistence
{
    /// <summary>
    /// Version lets readers pick the matching updater chain before loading.
    /// </summary>
    public interface IPersistentModel
    {
        /// <summary>
        /// The version of the serialized model format.
        /// </summary>
        int Version { get; }
        /// <summary>
        /// A general model description.
        /// </summary>
        string ModelDescription { get; }
    }
}
