/*
 * Wraps a design-time content object as a colour action object and builds its display text for
 * ToString. With no spec, the text is a fixed placeholder. Otherwise it joins three parts as image
 * set:type:name: the owning image set's display name, the object's type name and the object's own
 * name. The object's name falls back from display name to identifier to ID, and each part reads as
 * an empty string when the spec is missing.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.Data
{
    public class ColorActionObject : ApActionObject
    {
        public ColorActionObject(DesignTimeContentObject spec) : base(spec)
        {

        }


        public override String ToString()
        {
            var text = this.DisplayedColorObjectName;
            return string.IsNullOrEmpty(text) ? base.ToString() : text;
        }

        private String DisplayedColorObjectName
        {
            get
            {
                // A null spec returns the placeholder before any part is read.
                if (this.Spec == null)
                    return @"AN_UNNAMED_COLOR";
                // With a spec present, both colons are always there. An image set Sky, type Color
                // and name Blue give Sky:Color:Blue, and empty parts still leave the colons, as in
                // ::Blue.
                var displayedText = this.ImageSetColorObjectName + ":" + this.TypeName + @":" + this.ColorObjectName;
                if (string.IsNullOrEmpty(displayedText))
                    displayedText = this.Spec.GetPropertyValue<string,string>(Torverex.Content.Model.BaseContentClass.PropertyIdentifier);
                if (string.IsNullOrEmpty(displayedText))
                    displayedText = this.Spec.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyDisplayName);
                if (string.IsNullOrEmpty(displayedText))
                    displayedText = this.Spec.Type.Name;
                if (string.IsNullOrEmpty(displayedText))
                    displayedText = @"AN_UNNAMED_COLOR";

                return displayedText;
            }
        }

        private String ColorObjectName
        {
            get
            {
                var designTimeContentObject = this.Spec;
                string colorObjectName = string.Empty;
                if (designTimeContentObject != null)
                {
                    // Prefers the display name, then the identifier, then the object's ID as text;
                    // a null spec leaves the empty string.
                    colorObjectName = designTimeContentObject.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyDisplayName);
                    if (string.IsNullOrEmpty(colorObjectName))
                    {
                        colorObjectName = designTimeContentObject.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyIdentifier);
                        if (string.IsNullOrEmpty(colorObjectName))
                            colorObjectName = designTimeContentObject.ID.ToString();
                    }
                }

                return colorObjectName;
            }
        }

        private String TypeName
        {
            get
            {
                var designTimeContentObject = this.Spec;
                string typeName = string.Empty;
                if (designTimeContentObject != null)
                    typeName = designTimeContentObject.Type.Name;

                return typeName;
            }
        }

        private String ImageSetColorObjectName
        {
            get
            {
                // GetPath is called only when a spec exists. A null or empty path leaves the image
                // set part empty; otherwise the part is the display name of the first path entry's
                // owner object.
                var compositionPath = this.Spec?.GetPath();
                string imageSetObjectName = string.Empty;

                if (compositionPath?.Count > 0)
                    imageSetObjectName = compositionPath.First.Value.OwnerObject.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyDisplayName);

                return imageSetObjectName;
            }
        }
    }
}
