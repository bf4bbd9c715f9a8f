/*
 * Persists a design-time ColorActionObject as the ID of the object it refers to. It restores the
 * reference in two steps. Loading parses the stored text into _specId and asks for a resolve pass.
 * ResolveValueString then looks that ID up among the objects of the owner's container.
 */
using System;

using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
	internal sealed class ColorActionObjectDesignTimeProperty :DesignTimeProperty<ColorActionObject>
	{
        /// <summary>
        /// Holds the ID between LoadPersistentValue and ResolveValueString; Guid.Empty stands for
        /// "no referenced object".
        /// </summary>
        private Guid _specId;

        #region Constructors and Destructors

        public ColorActionObjectDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ColorActionObject, ColorActionObject> description)
            : base(owner, description, description.InitialValue)
        {
        }

        #endregion

		#region Methods

		public override bool SavePersistentValue(IPersistentContentObjectProperty target)
		{
		    // A null value, or one with no Spec, is saved as an empty string, which loading reads
		    // back as Guid.Empty.
		    target.Value = Value == null || Value.Spec == null ? "" : Value.Spec.ID.ToString();

            return true;
		}

        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = true;
            // Guid.Parse throws on non-empty text that is not a GUID.
            _specId = String.IsNullOrEmpty(source.Value) ? Guid.Empty : Guid.Parse(source.Value);

            return true;
        }

        /// <summary>
        /// Guid.Empty becomes a ColorActionObject wrapping null rather than a null Value.
        /// </summary>
        public override bool ResolveValueString()
        {
            if (_specId == Guid.Empty)
                Value = new ColorActionObject(null);
		    else
		    {
                DesignTimeContentObject colorActionObject = OwnerObject.Owner.Find(_specId);

                Value = new ColorActionObject(colorActionObject);
		    }

            return true;
        }

		#endregion
	}
}
