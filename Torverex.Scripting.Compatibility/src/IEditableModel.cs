using System;

namespace Torverex.Scripting.Compatibility
{
    /// <summary>
    /// A model that is edited by the user and stored in the show file.
    /// </summary>
    public interface IEditableModel
    {
        /// <summary>
        /// Raised when <see cref="IsDirty"/> changes.
        /// </summary>
        event EventHandler IsDirtyChanged;

        /// <summary>
        /// Gets or sets whether the model has unsaved changes.
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// Gets or sets the time stamp (high resolution counter, microseconds) of the last change.
        /// </summary>
        long LastChange { get; set; }

        /// <summary>
        /// Gets or sets whether the model was modified while the show was being loaded.
        /// </summary>
        bool ModifiedDuringLoad { get; set; }

        /// <summary>
        /// Resets the model to its initial state.
        /// </summary>
        void Reset();

        /// <summary>
        /// Removes all content of the model.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// State shared by all <see cref="IEditableModel"/> instances.
    /// </summary>
    public static class EditableModelCommon
    {
        /// <summary>
        /// Gets or sets the time stamp of the latest change of any model.
        /// </summary>
        public static long LastChange { get; set; }
    }
}
