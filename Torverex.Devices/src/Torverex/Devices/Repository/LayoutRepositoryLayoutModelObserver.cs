/*
 * Mirrors changes in a LayoutModel into the LayoutRepository. Each add, remove, rename or clear of
 * a layout, and each batch of group additions or removals, becomes matching repository calls
 * followed by a commit. A repository layout is keyed by the identifier string derived from the
 * model layout's Guid, and a group by a long derived from its Guid, so both sides agree on keys
 * without a lookup table. The layout's dimension count picks the repository type. A commit runs
 * only when something changed, except on clear, which always commits.
 */
using System;
using A;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Devices.Arrangement;

namespace Torverex.Devices.Repository
{
    public class LayoutRepositoryLayoutModelObserver : LayoutModelObserver
    {
        private readonly LayoutRepository _layoutRepository;

        /// <inheritdoc />
        public LayoutRepositoryLayoutModelObserver(LayoutModel layoutModel) : base(layoutModel)
        {
            // get the necessary instances from IoC
            _layoutRepository = IoC.Get<LayoutRepository>();
            // If IoC yields no LayoutRepository, construction fails at once instead of each
            // handler failing later.
            if (_layoutRepository == null)
            {
                throw new ArgumentNullException(nameof(LayoutRepository));
            }
        }

        /// <inheritdoc/>
        protected override void OnLayoutAdded(Arrangement.Layout layout)
        {
            // GetLayoutType throws for any dimension count other than 2 or 3, so nothing is
            // created for such a layout.
            string layoutType = GetLayoutType(layout);
            string layoutIdentifier = GetIdentifierString(layout);
            var layoutRepositoryEntry = _layoutRepository.Create(layoutType, layoutIdentifier, out bool created);
            if(layoutRepositoryEntry != null)
            {
                layoutRepositoryEntry.Name = layout.Name;
            }
            
            // The name is staged on the entry whether or not it is new, but it is committed here
            // only when a new entry was created.
            if (created)
            {
                _layoutRepository.CommitPendingChanges();
            }
        }

        /// <inheritdoc/>
        protected override void OnLayoutRemoved(Arrangement.Layout layout)
        {
            string layoutIdentifier = GetIdentifierString(layout);

            // Delete reports whether an entry was removed, and the commit runs only in that case.
            if (_layoutRepository.Delete(layoutIdentifier))
            {
                _layoutRepository.CommitPendingChanges();
            }
        }

        /// <inheritdoc/>
        protected override void OnLayoutNameChanged(Arrangement.Layout layout, string oldName, string newName)
        {
            string layoutIdentifier = GetIdentifierString(layout);

            // Renames of layouts that have no repository entry are ignored.
            if (_layoutRepository.TryGet(layoutIdentifier, out Repository.Layout layoutRepositoryEntry))
            {
                layoutRepositoryEntry.Name = newName;
                _layoutRepository.CommitPendingChanges();
            }
        }

        /// <inheritdoc/>
        protected override void OnLayoutsCleared()
        {
            _layoutRepository.Clear();
            _layoutRepository.CommitPendingChanges();
        }

        /// <inheritdoc/>
        protected override void OnLayoutGroupsAdded(IEnumerable<LayoutGroup> layoutGroups)
        {
            // Groups are gathered per repository layout so that each layout gets a single
            // AddGroups call. For example, three groups on layout A and one on layout B give two
            // calls, with three ids and one id. Repository layouts compare equal by Identifier, so
            // two entry instances with the same identifier share one key.
            var layoutRepositoryItems = new Dictionary<Repository.Layout, HashSet<long>>();

            // add items to dictionary so only one adding per repository instance is done
            foreach (LayoutGroup group in layoutGroups)
            {
                string groupLayoutIdentifier = GetIdentifierString(group.Layout);
                // Groups whose layout has no repository entry are skipped.
                if (_layoutRepository.TryGet(groupLayoutIdentifier, out Repository.Layout layoutRepositoryItem))
                {
                    if (!layoutRepositoryItems.ContainsKey(layoutRepositoryItem))
                    {
                        layoutRepositoryItems[layoutRepositoryItem] = new HashSet<long>();
                    }
                    
                    long identifier = GetIdentifier(group);
                    // The HashSet drops repeated group ids within one batch.
                    layoutRepositoryItems[layoutRepositoryItem].Add(identifier);
                }
            }

            bool commit = false;
            foreach (var kvp in layoutRepositoryItems)
            {
                // AddGroups returns true for a non-empty id set. The |= keeps any true, so one
                // commit covers all the layouts.
                commit |= kvp.Key.AddGroups(kvp.Value);
            }

            if (commit)
            {
                _layoutRepository.CommitPendingChanges();
            }
        }
        
        /// <inheritdoc/>
        protected override void OnLayoutGroupsRemoved(IEnumerable<LayoutGroup> layoutGroups)
        {
            // Gathered the same way as for additions, so each layout gets one RemoveGroups call.
            var layoutRepositoryItems = new Dictionary<Repository.Layout, HashSet<long>>();

            // add items to dictionary so only one removal per repository instance is done
            foreach (LayoutGroup group in layoutGroups)
            {
                string groupLayoutIdentifier = GetIdentifierString(group.Layout);
                if (_layoutRepository.TryGet(groupLayoutIdentifier, out Repository.Layout layoutRepositoryItem))
                {
                    if (!layoutRepositoryItems.ContainsKey(layoutRepositoryItem))
                    {
                        layoutRepositoryItems[layoutRepositoryItem] = new HashSet<long>();
                    }

                    long identifier = GetIdentifier(group);
                    layoutRepositoryItems[layoutRepositoryItem].Add(identifier);
                }
            }

            bool commit = false;
            foreach (var kvp in layoutRepositoryItems)
            {
                // RemoveGroups reports true for any non-empty set, even when none of the ids were
                // present, so a commit may run with nothing removed.
                commit |= kvp.Key.RemoveGroups(kvp.Value);
            }

            if (commit)
            {
                _layoutRepository.CommitPendingChanges();
            }
        }
        
        private static long GetIdentifier(LayoutGroup group)
        {
            return RepositoryIdHelper.GetIdentifierFromGuid(group.ID);
        }

        private static string GetIdentifierString(Arrangement.Layout layout)
        {
            return RepositoryIdHelper.GetIdentifierStringFromGuid(layout.ID);
        }

        private static string GetLayoutType(Arrangement.Layout layout)
        {
            switch (layout.Dimensions)
            {
                case 2:
                    return LayoutTypes.LAYOUT_2D;
                case 3:
                    return LayoutTypes.LAYOUT_3D;
            }

            // Dimension counts other than 2 and 3 have no repository layout type.
            throw new ArgumentException(RepositoryConstants.NotSupportedLayoutDimensions);
        }
    }
}
