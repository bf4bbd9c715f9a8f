/*
 * Root of the group mapping tree, keyed by group id and tied to a group manager; Clear empties
 * only the top-level dictionary.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali.Groups
{
    internal class DaliVirtualGroupMapper
    {
        public readonly Dictionary<Guid, DaliGroupMapping> Groups;
        public DaliGroupManager GroupManager;

        public DaliVirtualGroupMapper(DaliGroupManager groupManager)
        {
            GroupManager = groupManager;
            Groups = new Dictionary<Guid, DaliGroupMapping>();
        }

        public void Clear()
        {
            Groups.Clear();
        }
    }
}
