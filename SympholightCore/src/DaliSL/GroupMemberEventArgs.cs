/*
 * Event arguments that carry a single group Guid, set once by the constructor, to handlers.
 */
using System;

namespace SympholightCore.DaliSL {
    public class GroupMemberEventArgs : EventArgs {
        public Guid GroupId;

        public GroupMemberEventArgs(Guid groupId) {
            this.GroupId = groupId;
        }
    }
}
