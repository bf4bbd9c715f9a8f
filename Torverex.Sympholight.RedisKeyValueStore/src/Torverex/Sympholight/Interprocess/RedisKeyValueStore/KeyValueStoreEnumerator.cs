/*
 * Walks the store page by page with a cursor. Each GetRange call takes the current cursor, fills
 * page and returns the next cursor, and a returned 0 marks the last page. Keys are recorded as
 * they are yielded and skipped if they come up again, so each key is reported once per pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class KeyValueStoreEnumerator : IEnumerator<IKeyValueStoreEntry<string>>, IDisposable, IEnumerator
    {
        private const int PageSize = 100;
        private readonly HashSet<string> seenKeys = new HashSet<string>();
        private readonly IDataStore dataStore;
        private bool started;
        private ulong cursor;
        private IEnumerator<IKeyValueStoreEntry<string>> pageEnumerator;
        private IEnumerable<IKeyValueStoreEntry<string>> page;

        public KeyValueStoreEnumerator(IDataStore dataStore)
        {
            if (dataStore == null)
                throw new ArgumentNullException(StringTable.Get(8535));
            this.dataStore = dataStore;
        }

        public IKeyValueStoreEntry<string> Current
        {
            get
            {
                // When there is no page enumerator, such as before the first MoveNext or after a
                // page ends, this returns an entry with an empty key and a null value instead of
                // throwing.
                return this.pageEnumerator?.Current ?? new KeyValueStoreEntry<string>(string.Empty, null);
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            if (this.page != null)
            {
                if (this.MoveNextInPage())
                    return true;
                this.page = null;
            }
            bool found;
            do
            {
                // cursor is also 0 before the first fetch, so started tells the starting 0 from
                // the finishing 0. Example: fetches return cursors 37, then 0; once the second
                // page is used up, the next call sees started with cursor 0 and returns false.
                // Empty pages are passed over by the loop.
                if (this.started && this.cursor == 0UL)
                    return false;
                this.started = true;
                this.cursor = this.dataStore.GetRange(this.cursor, 100, out this.page);
                found = this.MoveNextInPage();
            }
            while (!found && this.cursor != 0UL);
            return found;
        }

        private bool MoveNextInPage()
        {
            if (this.pageEnumerator == null)
                this.pageEnumerator = this.page.GetEnumerator();
            if (!this.pageEnumerator.MoveNext())
            {
                this.pageEnumerator = null;
                return false;
            }

            // For a repeated key this calls MoveNext, which carries on in the same page or fetches
            // further, so the caller gets the next unseen entry.
            if (this.seenKeys.Contains(this.pageEnumerator.Current.Key))
            {
                return this.MoveNext();
            }

            this.seenKeys.Add(this.pageEnumerator.Current.Key);
            return true;
        }

        public void Reset()
        {
            // Clearing all state makes the next MoveNext start a fresh pass from cursor 0 with no
            // keys seen.
            this.seenKeys.Clear();
            this.cursor = 0UL;
            this.pageEnumerator = null;
            this.started = false;
            this.page = null;
        }
    }
}
