/*
 * Runtime video source selection whose text form is the selected descriptor's Name, or null with
 * no selection. It cannot be set from text, since TryParse always returns false.
 */
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace Torverex.Content.Model
{
    sealed class RuntimeMediaVideoSourceProperty : RuntimeProperty<IVideoSourceDescriptor>
    {
        public RuntimeMediaVideoSourceProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IVideoSourceDescriptor, IVideoSourceDescriptor> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string GetTextValue()
        {
            var value = this.Value;
            return value != null ? value.Name : null;
        }

        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
