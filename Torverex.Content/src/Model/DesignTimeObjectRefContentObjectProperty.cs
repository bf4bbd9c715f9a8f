/*
 * Design-time reference to one other content object, saved as the text of the referenced object's
 * ID. Loading has two phases: LoadPersistentValue only parses and keeps the GUID, and
 * ResolveValueString later looks it up through the owner's Find, so targets loaded afterwards can
 * still be found.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class DesignTimeObjectRefContentObjectProperty : DesignTimeProperty<DesignTimeContentObject>
    {
        private Guid p_ValueGuid;

        public DesignTimeObjectRefContentObjectProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            var value = this.Value;
            // A null reference writes nothing to target, yet still reports success.
            if (value != null)
            {
                target.Value = value.ID.ToString();
            }
            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = true;
            this.Value = null;

            if (string.IsNullOrEmpty(source.Value))
            {
                // An empty stored value stands for no reference; resolving Guid.Empty later yields
                // null.
                p_ValueGuid = Guid.Empty;
                return true;
            }

            Guid wantedValue;
            if (Guid.TryParse(source.Value, out wantedValue))
            {
                p_ValueGuid = wantedValue;
                return true;
            }

            return false;
        }

        public override bool ResolveValueString()
        {
            DesignTimeContentObject wantedValue;

            if (p_ValueGuid != Guid.Empty)
            {
                wantedValue = this.OwnerObject.Owner.Find(p_ValueGuid);
                if (wantedValue == null)
                {
                    // An unknown ID fails resolution and leaves Value null, as set during loading.
                    return false;
                }
            }
            else
            {
                wantedValue = null;
            }

            this.Value = wantedValue;
            return true;
        }
    }
}
