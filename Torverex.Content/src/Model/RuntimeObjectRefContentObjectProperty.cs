/*
 * Runtime reference to one other content object, registered with that object through
 * AddManagedProperty while held and unregistered when replaced. Writes run under the owner's
 * GlobalLock, reads may add a reference when ManageReferenceCounterOnValueAccess is set, and text
 * conversion goes through the target's identifier property.
 */
namespace Torverex.Content.Model
{
    sealed class RuntimeObjectRefContentObjectProperty : RuntimeProperty<RuntimeContentObject>
    {
        public RuntimeObjectRefContentObjectProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description, RuntimeContentObject initialValue)
            : base(owner, description, initialValue)
        {
            if (initialValue != null)
            {
                initialValue.AddManagedProperty(this);
            }
        }

        public override RuntimeContentObject Value
        {
            get
            {
                var value = base.Value;

                if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
                {
                    if (value != null)
                    {
                        value.AddReference();
                    }
                }

                return value;
            }
            set
            {
                lock (this.OwnerObject.Owner.GlobalLock)
                {
                    var currentValue = base.Value;
                    var newValue = value;

                    // Reassigning the same object is a no-op, so it is not unregistered and
                    // registered again.
                    if (!object.ReferenceEquals(value, currentValue))
                    {
                        if (currentValue != null)
                        {
                            currentValue.RemoveManagedProperty(this);
                        }
                        base.Value = newValue;
                        if (newValue != null)
                        {
                            newValue.AddManagedProperty(this);
                        }
                    }
                }
            }
        }

        public override string GetTextValue()
        {
            // Reads base.Value so that producing text does not add a reference through the
            // overridden getter.
            var value = base.Value;
            if (value != null)
            {
                return value.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier);
            }
            return null;
        }

        public override bool TryParse(string textValue)
        {
            if (string.IsNullOrEmpty(textValue))
            {
                // Empty text clears the reference and counts as success.
                this.Value = null;
                return true;
            }
            else
            {
                // An identifier with no matching object returns false and leaves Value unchanged.
                var obj = this.OwnerObject.Owner.GetObjectByIdentifier(textValue);
                if (obj != null)
                {
                    this.Value = obj;
                    // Release comes only after the setter has registered this property on obj.
                    obj.Release();
                    return true;
                }
            }
            return false;
        }

        internal override void ReleaseRuntimeObjectInstance(RuntimeContentObject runtimeObject)
        {
            // Compares base.Value so the check adds no reference. It clears only when the released
            // object is the one held, bypassing the setter's lock and unregistration.
            if (object.ReferenceEquals(base.Value, runtimeObject))
            {
                base.Value = null;
            }
        }
    }
}
