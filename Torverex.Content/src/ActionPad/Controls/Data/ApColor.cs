/*
 * Wraps one ProPhotoColor for serialization. Code uses Color, and the contract carries only an
 * HTML-style string under the member name ARGB, converted both ways by ApHelper. New instances are
 * black.
 */
using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [DataContract]
    public class ApColor
    {
        private ProPhotoColor _color;

        public ApColor()
        {
            Color = ProPhotoColors.Black;
        }

        public ProPhotoColor Color
        {
            get { return _color; }
            set { _color = value; }
        }

        [DataMember(Name = "ARGB")]
        private string ColorString
        {
            get { return ApHelper.ConvertProPhotoColorToHtmlString(Color); }
            set
            {
                Color = ApHelper.ConvertHtmlStringToProPhotoColor(value);
            }
        }
    }
}
