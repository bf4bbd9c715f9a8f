using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Base.Data
{
    /// <summary>
    /// Implements an helper class for unique names.
    /// </summary>
    public class UniqueNameComponent : IUniqueNameComponent, IDisposable, Torverex.Contracts.Internal.IUniqueNameComponent
    {
        /// <summary>
        /// Initializes a new instance of the UniqueNameComponent class.
        /// </summary>
        /// <param name="prefix">Prefix of all names</param>
        /// <param name="separator">Separator between name and index</param>
        /// <param name="useSpaceAfterPrefix">Use a space after the prefix</param>
        /// <param name="hasAlwaysPostfixNumber">Has always a postfix number</param>
        public UniqueNameComponent(
            string prefix = "Undefined Name",
            char? separator = null,
            bool useSpaceAfterPrefix = true,
            bool hasAlwaysPostfixNumber = true)
        {
            this.separator = separator;
            this.useSpaceAfterPrefix = useSpaceAfterPrefix;
            this.hasAlwaysPostfixNumber = hasAlwaysPostfixNumber;
            // For each prefix this maps to a sorted list of disjoint, inclusive ranges of used
            // indexes. Index 0 stands for the bare prefix with no number.
            this.dictionary = new Dictionary<string, List<UniqueNameData>>();
            // A null prefix becomes the same text as the parameter's default value.
            this.prefix = prefix ?? "Undefined Name";
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or 
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True, to release both managed and unmanaged resources; false, to release only unmanaged resources</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Dispose only empties the ranges; later calls are not blocked and start from
                    // an empty state.
                    dictionary.Clear();
                }

                isDisposed = true;
            }
        }

        #endregion

        #region IUniqueNameComponent Members

        /// <summary>
        /// Gets separator between way name and index.
        /// </summary>
        public char? Separator
        {
            get { return separator; }
        }

        /// <summary>
        /// Gets whether to use space after prefix.
        /// </summary>
        public bool UseSpaceAfterPrefix
        {
            get { return useSpaceAfterPrefix; }
        }

        /// <summary>
        /// Suggests a unique name and registers the unique name inside the name component.
        /// </summary>
        /// <param name="prefix">The name prefix. If set to null, the default prefix is used.</param>
        /// <param name="forceNumberPostfix">if set to <c>true</c> [force number postfix].</param>
        /// <returns>Suggested name.</returns>
        public string GetUniqueName(string prefix, bool forceNumberPostfix = true)
        {
            if (String.IsNullOrEmpty(prefix))
            {
                prefix = this.prefix;
            }

            UniqueNameData data;
            Int32 index;
            List<UniqueNameData> dataList;

            // dataList[0] is the lowest range. The branches below fill the lowest free index, so
            // numbers freed by ReleaseName are used again.
            if (dictionary.TryGetValue(prefix, out dataList))
            {
                data = dataList[0];
                // If the lowest range starts at 1, the bare prefix (index 0) is free; it is handed
                // out only when no number is forced.
                if (data.first == 1 && !forceNumberPostfix)
                {
                    data.first = 0;
                    index = data.first;
                    dataList[0] = data;
                }
                else if (data.first == 2)
                {
                    data.first--;
                    index = data.first;
                    dataList[0] = data;
                }
                else if (data.first > 2)
                {
                    // If the lowest range starts above 2, index 1 becomes a new range of its own
                    // in front. Example: with {3..5} this returns "prefix 1", and the list becomes
                    // {1..1},{3..5}.
                    data = new UniqueNameData { first = 1, last = 1 };
                    index = 1;
                    dataList.Insert(0, data);
                }
                else
                {
                    // The lowest range starts at 0 or 1, so the next index above it is taken; if
                    // that closes the gap to the next range, the two are merged. Example:
                    // {0..1},{3..4} gives 2, and the list becomes {0..4}.
                    data.last++;
                    index = data.last;

                    if (dataList.Count >= 2)
                    {
                        UniqueNameData nextData = dataList[1];
                        if (nextData.first - 1 == data.last)
                        {
                            dataList.Remove(nextData);
                            data.Merge(nextData);
                        }
                    }

                    dataList[0] = data;
                }
            }
            else
            {
                // The first name for an unknown prefix is the bare prefix, even when
                // forceNumberPostfix is true.
                data = new UniqueNameData { first = 0, last = 0 };

                index = 0;

                dictionary.Add(prefix, new List<UniqueNameData> { data });
            }

            return ComposeName(prefix, index);
        }

        /// <summary>
        /// Suggests a new unique name.
        /// </summary>
        /// <param name="nameSuggestion">The last name as suggestion.</param>
        /// <param name="forceNumberPostfix">if set to <c>true</c> [force number postfix].</param>
        /// <returns>New name suggestion.</returns>
        public string SuggestName(string nameSuggestion, bool forceNumberPostfix = false)
        {
            if (String.IsNullOrEmpty(nameSuggestion))
            {
                nameSuggestion = this.prefix;
            }

            UniqueNameData data;
            string prefix;
            Int32 index;

            // A name with no trailing digits gives index 0, meaning the bare prefix.
            SplitName(nameSuggestion, out prefix, out index);

            if (forceNumberPostfix && index <= 0)
            {
                index = 1;
            }

            List<UniqueNameData> dataList;

            if (dictionary.TryGetValue(prefix, out dataList))
            {
                // The ranges are scanned in order, and the first range that reaches the index
                // decides the result; a taken index moves to the next free one above that range.
                for (Int32 n = 0; n < dataList.Count; n++)
                {
                    data = dataList[n];

                    // The index lies just below this range, so the range grows down to take it.
                    // Example: {3..5} with index 2 gives {2..5}.
                    if (data.first == index + 1)
                    {
                        data.first--;
                        dataList[n] = data;
                        return ComposeName(prefix, index);
                    }
                    else if (data.first > index + 1)
                    {
                        // The index lies in the gap before this range, so a new single-index range
                        // is inserted there to keep the order.
                        data = new UniqueNameData { first = index, last = index };
                        dataList.Insert(n, data);
                        return ComposeName(prefix, index);
                    }
                    else if (data.Contains(index) || data.last == index - 1)
                    {
                        data.last++;
                        index = data.last;

                        if (dataList.Count >= 2 && n < dataList.Count - 1)
                        {
                            UniqueNameData nextData = dataList[n + 1];
                            if (nextData.first - 1 == data.last)
                            {
                                dataList.Remove(nextData);
                                data.Merge(nextData);
                            }
                        }

                        dataList[n] = data;
                        return ComposeName(prefix, index);
                    }
                }

                data = new UniqueNameData { first = index, last = index };
                dataList.Add(data);
                // The index is above every range, so it is added at the end and the suggestion is
                // returned as given, not rebuilt from its parts.
                return nameSuggestion;
            }
            else
            {
                data = new UniqueNameData { first = index, last = index };
                dictionary.Add(prefix, new List<UniqueNameData> { data });
                return ComposeName(prefix, index);
            }
        }

        /// <summary>
        /// Determines whether the specified way name is unique.
        /// </summary>
        /// <param name="name">The name to test.</param>
        /// <returns><c>true</c> if the name is unique; otherwise, <c>false</c>.</returns>
        public bool IsNameUnique(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            string prefix;
            Int32 index;

            SplitName(name, out prefix, out index);

            // Names that split to the empty prefix, or to index -1, count as not unique.
            if (prefix == String.Empty || index == -1)
            {
                return false;
            }

            List<UniqueNameData> dataList;
            if (dictionary.TryGetValue(prefix, out dataList))
            {
                foreach (UniqueNameData data in dataList)
                {
                    if (data.Contains(index))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Changes the name of a a way.
        /// </summary>
        /// <param name="oldName">The old properties.</param>
        /// <param name="newName">The new name.</param>
        /// <returns>The new name if changing was successful; otherwise, the old name.</returns>
        public string ChangeName(string oldName, string newName)
        {
            // The old name is freed first, so renaming to the same name gets that same name back
            // instead of a higher number.
            ReleaseName(oldName);
            return SuggestName(newName);
        }

        /// <summary>
        /// Determines whether the way can be changing of a way.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="forceRename">Force renaming</param>
        /// <returns>
        /// <c>true</c> if this way can be changing; otherwise, <c>false</c>.
        /// </returns>
        public bool CanChangeNameFromTo(string oldName, string newName, bool forceRename)
        {
            // Keeping an existing name is allowed unless a rename is forced; in every other case
            // the new name must not be in use.
            if (IsNameUsed(oldName) && oldName == newName && !forceRename)
            {
                return true;
            }

            return !IsNameUsed(newName);
        }

        /// <summary>
        /// Registers the specifies name without any validation.
        /// </summary>
        /// <param name="name">The name to register.</param>
        /// <returns>The name.</returns>
        public string RegisterNameWithoutCheck(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                name = this.prefix;
            }

            string prefix;
            Int32 index;

            SplitName(name, out prefix, out index);

            List<UniqueNameData> dataList;
            if (dictionary.TryGetValue(prefix, out dataList))
            {
                for (Int32 n = 0; n < dataList.Count; n++)
                {
                    UniqueNameData data = dataList[n];

                    // TryExtend works on this local copy; it is stored back into the list only on
                    // success, because the list holds copies of the struct.
                    if (data.TryExtend(index))
                    {
                        if (n < dataList.Count - 1)
                        {
                            UniqueNameData nextData = dataList[n + 1];
                            // After growing upward the range may now touch the next one, so the
                            // two are joined to keep ranges apart by at least one index.
                            if (nextData.first == data.last + 1)
                            {
                                data.last = nextData.last;
                                dataList.Remove(nextData);
                            }
                        }

                        dataList[n] = data;
                        return name;
                    }
                    else if (index < data.first)
                    {
                        dataList.Insert(n, new UniqueNameData { last = index, first = index });
                        return name;
                    }
                }

                // The index is above all ranges and not next to the last one, so it is added at
                // the end.
                dataList.Add(new UniqueNameData { last = index, first = index });
                return name;
            }
            else
            {
                UniqueNameData data = new UniqueNameData { last = index, first = index };

                dictionary.Add(prefix, new List<UniqueNameData> { data });

                return name;
            }
        }

        /// <summary>
        /// Releases a taken name.
        /// </summary>
        /// <param name="name">The name to release.</param>
        public void ReleaseName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            string prefix;
            Int32 index;

            SplitName(name, out prefix, out index);

            List<UniqueNameData> dataList;
            if (dictionary.TryGetValue(prefix, out dataList))
            {
                for (Int32 n = 0; n < dataList.Count; n++)
                {
                    UniqueNameData data = dataList[n];

                    if (data.Contains(index))
                    {
                        // Dropping the last index of a range removes the range; when no ranges are
                        // left the prefix is removed too, so the next GetUniqueName returns the
                        // bare prefix again.
                        if (data.Count == 1)
                        {
                            // Remove finds the entry by value equality; ranges do not overlap, so
                            // this is the entry at position n.
                            dataList.Remove(data);

                            if (dataList.Count == 0)
                            {
                                dictionary.Remove(prefix);
                            }
                        }
                        else if (index == data.first)
                        {
                            data.first++;

                            dataList[n] = data;
                        }
                        else if (index == data.last)
                        {
                            data.last--;

                            dataList[n] = data;
                        }
                        else
                        {
                            // Freeing an index in the middle splits the range in two. Example:
                            // {1..5} without 3 gives {1..2},{4..5}.
                            UniqueNameData newData = new UniqueNameData { first = data.first, last = index - 1 };

                            data.first = index + 1;

                            dataList[n] = data;

                            // The lower half goes in front of the upper half so the list stays
                            // sorted.
                            dataList.Insert(n, newData);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all name data.
        /// </summary>
        public void Clear()
        {
            dictionary.Clear();
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Determines whether the specified way name is used.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns><c>true</c> if the name is used; otherwise, <c>false</c>.</returns>
        private bool IsNameUsed(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            string prefix;
            Int32 index;

            SplitName(name, out prefix, out index);

            List<UniqueNameData> dataList;
            if (dictionary.TryGetValue(prefix, out dataList))
            {
                foreach (UniqueNameData data in dataList)
                {
                    if (data.Contains(index))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the name from with a prefix and a index.
        /// </summary>
        /// <param name="prefix">The prefix of the name.</param>
        /// <param name="index">The index from the postfix.</param>
        /// <returns>Name generated with parameters.</returns>
        private string ComposeName(string prefix, Int32 index)
        {
            // Index 0 and below give the bare prefix. Example: prefix "Lamp" with the space
            // option, no separator and index 3 gives "Lamp 3"; with separator '-' it gives "Lamp -
            // 3".
            if (index > 0)
            {
                string postfixSpace = "";
                if (UseSpaceAfterPrefix)
                {
                    postfixSpace = " ";
                }

                return separator != null ?
                    String.Format("{0}{1}{2} {3}", prefix, postfixSpace, separator, index.ToString(CultureInfo.InvariantCulture)) :
                    String.Format("{0}{1}{2}", prefix, postfixSpace, index.ToString(CultureInfo.InvariantCulture));
            }

            return prefix;
        }

        /// <summary>
        /// Gets the prefix and the index from a name. 
        /// </summary>
        /// <param name="name">The full name.</param>
        /// <param name="prefix">Returns the prefix.</param>
        /// <param name="index">Returns the index.</param>
        void SplitName(string name, out string prefix, out Int32 index)
        {
            // These are the results when the name is empty: the default prefix with index 1.
            prefix = this.prefix;
            index = 1;

            // check if null
            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            for (Int32 n = name.Length - 1; n >= 0; n--)
            {
                if (!Char.IsDigit(name[n]))
                {
                    // With no trailing digits the whole name is the prefix, with index 0.
                    if (n == name.Length - 1)
                    {
                        prefix = name;
                        index = 0;
                        return;
                    }

                    prefix = name.Substring(0, n + 1);

                    if (this.Separator != null)
                    {
                        // The space that ComposeName writes after the separator and every trailing
                        // separator are stripped, so "Lamp - 3" and "Lamp-3" split into "Lamp" and 3
                        // when the separator is '-'.
                        prefix = prefix.TrimEnd(' ').TrimEnd(new char[] { this.Separator.Value });
                    }

                    // Only one trailing space is removed, and a one-character prefix is kept as it
                    // is.
                    if (UseSpaceAfterPrefix && prefix.Length > 1 && prefix[prefix.Length - 1] == ' ')
                    {
                        prefix = prefix.Substring(0, prefix.Length - 1);
                    }

                    // A run of digits too long for Int32 falls back to index 1.
                    if (!Int32.TryParse(name.Substring(n + 1), out index))
                    {
                        index = 1;
                    }

                    return;
                }
            }

            // A name made only of digits is kept as a prefix with index 0, and is re-printed with
            // the invariant culture; example: "007" becomes prefix "7". If it does not fit in
            // Int32 the defaults from above stay.
            if (Int32.TryParse(name, out index))
            {
                prefix = index.ToString(CultureInfo.InvariantCulture);
                index = 0;
            }
        }

        #endregion

        /// <summary>
        /// UniqueNameData structure.
        /// </summary>
        internal struct UniqueNameData
        {
            /// <summary>
            /// First used index.
            /// </summary>
            internal int first;

            /// <summary>
            /// Last used index.
            /// </summary>
            internal int last;

            /// <summary>
            /// Gets the index count.
            /// </summary>
            internal int Count => this.last - this.first + 1;

            /// <summary>
            /// Determines whether the specified index is used.
            /// </summary>
            /// <param name="index">The index to check.</param>
            /// <returns>True if index is used; otherwise, false.</returns>
            internal bool Contains(int index)
            {
                // Both ends are inclusive: {2..4} holds 2, 3 and 4.
                return !(index < first || index > last);
            }

            /// <summary>
            /// Merges the specified data object.
            /// </summary>
            /// <param name="data">The data object to merge with the current one.</param>
            internal void Merge(UniqueNameData data)
            {
                // Only the upper end is taken over; the caller must pass the range that directly
                // follows this one.
                this.last = data.last;
            }

            /// <summary>
            /// Extends the range by the specified index if it lies directly after or before the range.
            /// </summary>
            /// <param name="index">The index to add.</param>
            /// <returns>True if the range was extended; otherwise, false.</returns>
            internal bool TryExtend(int index)
            {
                // Growing upward is checked first; a single-index range next to the index on both
                // sides grows upward.
                if (index == this.last + 1)
                {
                    this.last = index;
                    return true;
                }
                else if (index == this.first - 1)
                {
                    this.first = index;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Default prefix.
        /// </summary>
        public static string FallbackPrefix;

        /// <summary>
        /// Auto name dictionary.
        /// </summary>
        private readonly Dictionary<string, List<UniqueNameData>> dictionary;

        /// <summary>
        /// Name prefix.
        /// </summary>
        private readonly string prefix;

        /// <summary>
        /// Has postfix number.
        /// </summary>
        private readonly bool hasAlwaysPostfixNumber;

        /// <summary>
        /// Gets whether this object is disposed.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// The name separator.
        /// </summary>
        private readonly char? separator;

        /// <summary>
        /// The postfix space.
        /// </summary>
        private readonly bool useSpaceAfterPrefix;
    }
}
