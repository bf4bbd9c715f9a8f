/*
 * Top node of one group in the mapping tree: a group id with its mappings per sub-group type, each
 * leading on to lines and device addresses.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali.Groups
{
    internal class DaliGroupMapping
    {
        public readonly Guid GroupId;
        public readonly Dictionary<DaliSubGroupType, DaliSubGroupMapping> SubGroups = new Dictionary<DaliSubGroupType, DaliSubGroupMapping>();

        public DaliGroupMapping(Guid groupId)
        {
            GroupId = groupId;
        }
    }
}
