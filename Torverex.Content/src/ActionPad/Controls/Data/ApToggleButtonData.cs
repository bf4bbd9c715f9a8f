/*
 * Extends the button data contract with two serialized members: the toggle request string and the
 * current toggle state. The state is kept in a field named currentState but is serialized under
 * the property name ToggleState.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ApToggleButtonData : ApButtonData
    {
        public ApToggleButtonData() : base()
        {

        }

        private string toggleOnOffRequest;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ToggleOnOffRequest
        {
            get { return this.toggleOnOffRequest; }
            set { this.toggleOnOffRequest = value; }
        }

        private ApToggleState currentState;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApToggleState ToggleState
        {
            get { return this.currentState; }
            set { this.currentState = value; }
        }
    }
}
