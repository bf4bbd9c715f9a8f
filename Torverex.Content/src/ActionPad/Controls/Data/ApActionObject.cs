/*
 * Wraps a design-time content object for display: ToString gives a fixed placeholder text when no
 * object is set, otherwise a name taken from the identifier property, then the object's type name,
 * then the literal "Apxxx".
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.Data
{
    public class ApActionObject
    {
        private readonly DesignTimeContentObject _spec;

        public ApActionObject(DesignTimeContentObject spec)
        {
            _spec = spec;
        }

        public DesignTimeContentObject Spec => _spec;

        private string ApName
        {
            get
            {
                if (Spec == null)
                {
                    return "";
                }
                // A null or empty identifier falls through to the type name, and an empty type
                // name falls through to "Apxxx".
                var name = Spec.GetPropertyValue<string, string>(BaseContentClass.PropertyIdentifier);
                // fallback to type name
                if (string.IsNullOrEmpty(name))
                {
                    name = Spec.Type.Name;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = "Apxxx";
                }
                return name;
            }
        }

        public override string ToString()
        {
            return Spec == null ? "未选择动作表面" : ApName;
        }
    }
}
