/*
 * Base for input content owned by a design-time block. It has an identifier and three editable
 * strings, the display name, prefix and postfix, each with its own change event. All three setters
 * go through ChangeProperty, which always stores the new value but raises the event only while the
 * owning model's SilentUpdate is false. The model is read from owner.Owner once and kept, so owner
 * must be non-null.
 */
using System;

using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Model {
    public abstract class InterchangeableInputContent : IInterchangeableInputContent {
        private readonly IDesignTimeWorkflowModel _model;

        protected InterchangeableInputContent(IDesignTimeBlock owner, string identifier, string displayName) {
            // This must run first, because the assignments below go through ChangeProperty, which
            // reads _model.
            _model = owner.Owner;
            Owner = owner;
            Identifier = identifier;
            DisplayName = displayName;
            Prefix = string.Empty;
            Postfix = string.Empty;
        }

        public event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;

        public event EventHandler<ValueChangedEventArgs<string>> PrefixChanged;

        public event EventHandler<ValueChangedEventArgs<string>> PostfixChanged;

        public virtual IDesignTimeBlock Owner { get; }

        public string Prefix {
            get => _prefix;
            set => ChangeProperty(ref _prefix, PrefixChanged, value);
        }

        public string DisplayName {
            get => _displayName;
            set => ChangeProperty(ref _displayName, DisplayNameChanged, value);
        }

        public string Postfix {
            get => _postfix;
            set => ChangeProperty(ref _postfix, PostfixChanged, value);
        }

        protected void ChangeProperty<TValueType>(ref TValueType target,
                                                  EventHandler<ValueChangedEventArgs<TValueType>> handler,
                                                  TValueType newValue) {
            var oldValue = target;

            target = newValue;

            // There is no equality check, so setting Prefix to "x" twice raises two events, the
            // second with old "x" and new "x".
            if (_model.SilentUpdate == false && handler != null) {
                handler(this, new ValueChangedEventArgs<TValueType>(oldValue, newValue));
            }
        }

        public string Identifier { get; set; }

        private string _displayName;

        private string _prefix;
        private string _postfix;
    }
}
