/*
 * Stores a StateActionObject value as two parallel string lists of keys and values, and rebuilds
 * it from those lists. Saving writes five entries in a fixed order: Target, Operator, Value, Info,
 * ValueType. Loading reads the entries by position and ignores the keys, so the two methods must
 * keep the same order.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.Model;

namespace A
{
    internal sealed class StateActionObjectDesignTimeProperty : DesignTimeProperty<StateActionObject>
    {
        private readonly ContentObjectPropertyDescriptor<StateActionObject, StateActionObject> descriptor;
        
        public StateActionObjectDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<StateActionObject,StateActionObject> descriptor)
            : base(owner, descriptor, descriptor.InitialValue)
        {
            this.descriptor = descriptor;
        }
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            // When Value is null, nothing is written and the target's lists are left as they were,
            // but the save still reports success.
            if (Value != null)
            {

                // New lists replace any earlier contents, so repeated saves do not add entries on
                // top of old ones.
                target.Keys = new List<string>();
                target.Values = new List<string>();
                target.Keys.Add("Target");
                target.Values.Add(Value.Target);
                target.Keys.Add("Operator");
                // The operator is stored by its enum name so that loading can parse it back.
                target.Values.Add(Value.Op.ToString());
                target.Keys.Add("Value");
                target.Values.Add(Value.Value);
                target.Keys.Add("Info");
                target.Values.Add(Value.Info);
                target.Keys.Add("ValueType");
                target.Values.Add(Value.ValueType);
            }
            
            return true;

        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            
            needsValueResolve = false;
            StateActionObject state;
            // Four entries are the minimum because ValueType is optional. Lists that are missing,
            // unequal in length or too short fall back to the descriptor's initial value.
            if (source.Values == null || source.Keys == null ||
               source.Values.Count != source.Keys.Count || source.Values.Count < 4)
            {
                state = this.descriptor.InitialValue;
            }
            else
            {

                var target = source.Values[0];
                var op = source.Values[1];
                // Enum.IsDefined with a string matches exact, case-sensitive member names. A
                // numeric string or a name in different casing is replaced with "Equal" before
                // parsing.
                if (!Enum.IsDefined(typeof(OperatorModes), op)) { op = "Equal"; }
                var operator1 = (OperatorModes)Enum.Parse(typeof(OperatorModes), op, true);
                var value = source.Values[2];
                var info = source.Values[3];
                // Data saved with only four entries gets the value type "Bool".
                var valueType = "Bool";
                if (source.Values.Count > 4) { valueType = source.Values[4]; }
                state = new StateActionObject(target, operator1, value, info, valueType);
            }

            Value = state;
            return true;
           
        }

        
    }
}
