/*
 * Groups three serializable colors for a control's active, inactive and hover states, each
 * starting as a black ApColor. Each Set method changes one state's color, first creating that
 * state's ApColor if its property has been set to null, so the methods work on any group.
 */
using System.Runtime.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [DataContract]
    public class ApColorGroup
    {
        public ApColorGroup()
        {
            Active = new ApColor();
            Inactive = new ApColor();
            Hover = new ApColor();
        }

        [DataMember]
        public ApColor Active { get; set; }

        [DataMember]
        public ApColor Inactive { get; set; }

        [DataMember]
        public ApColor Hover { get; set; }

        /// <summary>
        /// Keeps the existing ApColor instance when there is one, so anything already holding a
        /// reference to it sees the change.
        /// </summary>
        public void SetActive(ProPhotoColor color)
        {
            if (Active == null)
                Active = new ApColor();

            Active.Color = color;
        }

        public void SetInactive(ProPhotoColor color)
        {
            if (Inactive == null)
                Inactive = new ApColor();

            Inactive.Color = color;
        }

        public void SetHover(ProPhotoColor color)
        {
            if (Hover == null)
                Hover = new ApColor();

            Hover.Color = color;
        }
    }
}
