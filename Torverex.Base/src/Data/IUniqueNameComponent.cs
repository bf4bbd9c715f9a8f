/*
 * Declares a disposable contract for issuing, checking, renaming and releasing unique names.
 */
using System;

namespace Torverex.Base.Data
{
    public interface IUniqueNameComponent : IDisposable
    {
        char? Separator { get; }
        bool UseSpaceAfterPrefix { get; }

        /// <summary>
        /// The defaults differ: this method forces a number postfix unless told otherwise, while
        /// SuggestName leaves it off by default.
        /// </summary>
        string GetUniqueName(string prefix, bool forceNumberPostfix = true);
        string SuggestName(string nameSuggestion, bool forceNumberPostfix = false);
        bool IsNameUnique(string name);
        string ChangeName(string oldName, string newName);
        bool CanChangeNameFromTo(string oldName, string newName, bool forceRename);
        string RegisterNameWithoutCheck(string name);
        void ReleaseName(string name);
        void Clear();
    }
}
