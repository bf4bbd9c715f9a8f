/*
 * Saves and restores a ContentObjectPropertyAction in two steps. SavePersistentValue writes the
 * spec's ID and the property identifier as string pairs. LoadPersistentValue only keeps those
 * strings and asks for a resolve pass. ResolveValueString must run after loading: it finds the
 * spec object by ID through the owner and builds the value from it.
 */
using Torverex.Content.Model;
using System;
using System.Collections.Generic;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// DesignTime implementation of ContentObjectProperty for ContentObjectPropertyActions values.
    /// </summary>
    internal sealed class ContentObjectPropertyActionDesignTimeProperty : DesignTimeProperty<ContentObjectPropertyAction>
    {
        /// <summary>
        /// Raw loaded data, kept between LoadPersistentValue and ResolveValueString; stays
        /// Guid.Empty and null if nothing usable was loaded.
        /// </summary>
        private Guid _specId;
        private string _propertyId;

        #region Construction
        public ContentObjectPropertyActionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ContentObjectPropertyAction, ContentObjectPropertyAction> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion Construction

        #region Public methods
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            // A null Value writes nothing and leaves target's lists untouched.
            if (Value != null)
            {
                target.Keys = new List<string>();
                target.Values = new List<string>();
                target.Keys.Add("specid");
                // A missing Spec is saved as an empty string, which loading turns back into
                // Guid.Empty.
                target.Values.Add(Value.Spec == null ? "" : Value.Spec.ID.ToString());
                target.Keys.Add("propertyid");
                target.Values.Add(Value.PropertyIdentify ?? "");
            }
            
            return true;
        }

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            // Set to true on every path because the value is built only in ResolveValueString,
            // even when no data was read.
            needsValueResolve = true;
            if (source.Values != null && source.Keys != null && source.Values.Count == source.Keys.Count
                && source.Values.Count >= 2)
            {
                // Values are read by position, not by key name; a non-empty string that is not a
                // GUID makes Guid.Parse throw.
                _specId = string.IsNullOrEmpty(source.Values[0]) ? Guid.Empty : Guid.Parse(source.Values[0]);
                _propertyId = source.Values[1];
            }
            return true;
        }

        public override bool ResolveValueString()
        {
            // Whatever Find returns for _specId, including for Guid.Empty, becomes the action's
            // Spec.
            Value = new ContentObjectPropertyAction(OwnerObject.Owner.Find(_specId), _propertyId);
            return true;
        }
        #endregion Public methods
    }
}
