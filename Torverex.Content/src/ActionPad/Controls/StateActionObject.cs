/*
 * Holds one state action as an immutable value: a target, an operator, a value, an info text and a
 * value type. All five are set once in the constructor and exposed through read-only properties.
 */
using System;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Represents an action state
    /// </summary>
    public class StateActionObject
    {
        private readonly OperatorModes op;
        private readonly string value;
        private readonly string valueType;
        private readonly string target;
        private readonly string info;

        public StateActionObject(string target, OperatorModes op, string value, string info, string valueType)
        {
            this.target = target;
            this.op = op;
            this.value = value;
            this.valueType = valueType;
            this.info = info;
        }


        public OperatorModes Op { get { return this.op; } }
        public string Value { get { return this.value; } }
        public string ValueType { get { return this.valueType; } }
        public string Target { get { return this.target; } }
        public string Info { get { return this.info; } }

        /// <summary>
        /// The display text is the Info string, which may be null.
        /// </summary>
        public override string ToString()
        {
            return this.Info;
        }
    }
}
