using System;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Defines a class allowing to contolle unique names of objects
    /// </summary>
    public interface IUniqueNameComponent : IDisposable
    {
        /// <summary>
        /// Gets the optional name part separator to use in name generation.
        /// </summary>
        char? Separator { get; }

        /// <summary>
        /// Gets a value indicating whether to add a single space after the prefix when generating
        /// a new name.
        /// </summary>
        bool UseSpaceAfterPrefix { get; }

        /// <summary>
        /// Generates a unique name using the given prefix.
        /// </summary>
        /// <param name="prefix">The nublable prefix to use.</param>
        /// <param name="forceNumberPostfix">
        /// If set to false, a postfix number will be omitted if not needed.
        /// </param>
        /// <returns>
        /// The unique name conforming to the naming rules of the generator.
        /// </returns>
        string GetUniqueName( string prefix, bool forceNumberPostfix = true );

        /// <summary>
        /// Takes a potential name that would be cleaned and registered when given to
        /// <see cref="RegisterNameWithoutCheck"/> and returns the full name when registered
        /// with the given postfix policy.
        /// </summary>
        /// <param name="nameSuggestion">The suggested name.</param>
        /// <param name="forceNumberPostfix">
        /// Flag indicating whether to enforce a postfix number even if there was no conflict detected.
        /// </param>
        /// <returns>
        /// The suggested name (which might no be the real name, due to the naming restrictions).
        /// If renaming is not allowed, null is returned if the suggested name
        /// debiates from the cleaned version of it.
        /// </returns>
        string SuggestName( string nameSuggestion, bool forceNumberPostfix = false );

        /// <summary>
        /// Checks if a given name is unique.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>
        /// True if a name is unqiue, false if it is already in use by another object.
        /// </returns>
        bool IsNameUnique( string name );

        /// <summary>
        /// Updates a name registration in the internal book keeping
        /// without being aware what objects might have been renamed.
        /// </summary>
        /// <param name="oldName">The old name, null if the object was not named before.</param>
        /// <param name="newName">The new name.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the new name is already known to be taken.
        /// </exception>
        /// <returns>
        /// The new name, possibly conformed to naming standards, if different.
        /// </returns>
        string ChangeName( string oldName, string newName );

        /// <summary>
        /// Checks for the status of an attempt to rename a previously named object.
        /// </summary>
        /// <param name="oldName">The object's old name.</param>
        /// <param name="newName">The object's new name.</param>
        /// <param name="forceRename">
        /// Flag determining whether to bypass the renaming mode.
        /// </param>
        /// <returns>True if the new name is acceptable, false otherwise.</returns>
        bool CanChangeNameFromTo( string oldName, string newName, bool forceRename );

        /// <summary>
        /// Registers a new name without checking it for conflicts again (for performance gain).
        /// </summary>
        /// <param name="name">The name to register.</param>
        /// <returns>
        /// The actual name registered, possibly conformed to naming standards, if different.
        /// </returns>
        string RegisterNameWithoutCheck( string name );

        /// <summary>
        /// Tells the component that an object no longer is in use so the name gets free
        /// and can be used by others.
        /// </summary>
        /// <param name="name">Name to be released.</param>
        void ReleaseName( string name );

        /// <summary>
        /// Fully clears the name registrations.
        /// </summary>
        void Clear();
    }
}
