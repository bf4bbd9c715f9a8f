/*
 * An event fed to the state machine: Id and the active state together select the transition, and
 * DataList carries optional payload, null by default.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali.FiniteStateMachine
{
    internal class TransitionEventArgs : EventArgs
    {
        public TransitionEventArgs(int id, List<object> dataList = null)
        {
            this.Id = id;
            this.DataList = dataList;
        }
        public int Id { get; }
        public List<Object> DataList { get; }

    }
}
