/*
 * Middle level of the group mapping tree: one sub-group type with its line mappings keyed by line
 * id.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali.Groups
{
    internal class DaliSubGroupMapping
    {
        public readonly DaliSubGroupType SubGroupType;
        public readonly Dictionary<Guid, DaliLineMapping> Lines = new Dictionary<Guid, DaliLineMapping>();

        public DaliSubGroupMapping(DaliSubGroupType subGroupType)
        {
            SubGroupType = subGroupType;
        }
    }
}
