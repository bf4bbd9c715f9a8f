/*
 * Saves a StateActionObject as five key/value string pairs and rebuilds it directly while loading,
 * so no resolve step is needed. Loading reads by position, in the order save writes: target,
 * operator, value, info, value type. Malformed data falls back to the descriptor's initial value
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// DesignTime implementation of ContentObjectProperty for StateActionObject values.
    /// </summary>
    internal sealed class StateActionObjectDesignTimeProperty : DesignTimeProperty<StateActionObject>
    {
        /// <summary>
        /// Kept so LoadPersistentValue can fall back to the initial value.
        /// </summary>
        private readonly ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> _description;
        #region Construction
        public StateActionObjectDesignTimeProperty(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> description)
            : base(owner, description, description.InitialValue)
        {
            _description = description;
        }
        # endregion Construction

        #region Public methods
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            // A null Value writes nothing and leaves target's lists as they were.
            if (Value != null)
            {
                target.Keys = new List<string>();
                target.Values = new List<string>();
                target.Keys.Add("target");
                target.Values.Add(Value.Target);
                target.Keys.Add("op");
                // The operator is stored by its enum name, which LoadPersistentValue parses back.
                target.Values.Add(Value.Op.ToString());
                target.Keys.Add("value");
                target.Values.Add(Value.Value);
                target.Keys.Add("info");
                target.Values.Add(Value.Info);
                target.Keys.Add("valuetype");
                target.Values.Add(Value.ValueType);
            }
            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            // The value is fully built here, so no later resolve pass is requested.
            needsValueResolve = false;
            StateActionObject value;
            // Requires matching key and value counts and at least four entries; the fifth entry,
            // value type, is optional.
            if (source.Values == null || source.Keys == null || source.Values.Count != source.Keys.Count
                || source.Values.Count < 4)
            {
                value = _description.InitialValue;
            }
            else
            {
                string target = source.Values[0];

                string opvalue = source.Values[1];
                // IsDefined matches enum names case-sensitively, so any name not spelled exactly
                // as defined becomes Eq; for example, "eq" is replaced with "Eq".
                if (!Enum.IsDefined(typeof (OperatorModes), opvalue))
                    opvalue = OperatorModes.Eq.ToString();
                // Parse cannot fail here, because opvalue is by now a defined name.
                OperatorModes op = (OperatorModes)Enum.Parse(typeof (OperatorModes), opvalue, true);

                string stateValue = source.Values[2];
                string info = source.Values[3];
                // Data with only four entries gets the value type "string".
                string stateValueType = "string";
                if (source.Values.Count > 4)
                {
                    stateValueType = source.Values[4];
                }
                value = new StateActionObject(target, op, stateValue, info, stateValueType);
            }

            // Set on both paths, so a failed load replaces any existing value with the initial
            // value.
            Value = value;

            return true;
        }

        #endregion Public methods
    }
}
