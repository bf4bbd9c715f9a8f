using System;
using System.Collections.Generic;
using Torverex.Dali;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    /// <summary>
    /// Group block actions
    /// </summary>
    internal class DaliGroupBlockActions
    {
        #region Fields
        /// <summary>
        /// Action list
        /// </summary>
        private readonly List<DaliGroupBlockAction> _actionList = new List<DaliGroupBlockAction>();
        #endregion

        #region Properties
        /// <summary>
        /// Actions count
        /// </summary>
        public int Count
        {
            get
            {
                return _actionList.Count;
            }
        }

        /// <summary>
        /// Compressing of list by action type - true/false
        /// </summary>
        public Boolean CompressListByActionType { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Enqueue action
        /// </summary>
        /// <param name="actionType">Action type</param>
        /// <param name="value">Value</param>
        public void Enqueue(DaliGroupBlockActionType actionType, DaliInstantGroupCommand value)
        {
            // With the flag on, Ignore actions are dropped and any queued action of the same type
            // is removed first. That leaves at most one action per type, placed at the end of the
            // queue.
            if (CompressListByActionType)
            {
                if (actionType == DaliGroupBlockActionType.Ignore)
                {
                    return;
                }

                RemoveActionByType(actionType);
            }

            // With the flag off, every action is appended, Ignore and duplicates included.
            _actionList.Add(new DaliGroupBlockAction(actionType, value));
        }

        /// <summary>
        /// Dequeue action
        /// </summary>
        /// <returns>Action if queue has one, null if queue is empty</returns>
        public DaliGroupBlockAction Dequeue()
        {
            // An empty queue gives null rather than throwing.
            if (_actionList.Count == 0)
            {
                return null;
            }

            // First in, first out: the oldest action is taken. RemoveAt(0) shifts all the
            // remaining items.
            DaliGroupBlockAction action = _actionList[0];
            _actionList.RemoveAt(0);
            return action;
        }

        /// <summary>
        /// Removes actions of given type
        /// </summary>
        /// <param name="actionType">Action type</param>
        private void RemoveActionByType(DaliGroupBlockActionType actionType)
        {
            // Removes every queued action of this type, not only the first.
            _actionList.RemoveAll(
                delegate(DaliGroupBlockAction item)
                {
                    return item.ActionType == actionType;
                }
            );
        }
        #endregion

        /// <summary>
        /// Group block action
        /// </summary>
        internal class DaliGroupBlockAction
        {
            /// <summary>
            /// Action type
            /// </summary>
            public readonly DaliGroupBlockActionType ActionType;

            /// <summary>
            /// Group command value
            /// </summary>
            public readonly DaliInstantGroupCommand GroupCommand;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="actionType">Action type</param>
            /// <param name="groupCommand">Group command value</param>
            public DaliGroupBlockAction(DaliGroupBlockActionType actionType, DaliInstantGroupCommand groupCommand)
            {
                ActionType = actionType;
                GroupCommand = groupCommand;
            }
        }
    }
}
