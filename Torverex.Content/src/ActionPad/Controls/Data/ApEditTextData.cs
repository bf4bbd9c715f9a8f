/*
 * Carries a text input control's state as a data contract: text and requested text, get and clear
 * trigger counters, colours, font settings, multi-line and enter-key update flags, and alignment.
 * The two alignment enums are not serialised directly; private string properties carry them by
 * member name. The Set methods create the colour or gradient wrapper on first use, then assign
 * into it.
 */
using System;

using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [DataContract]
    public class ApEditTextData : ApRectData
    {
        [DataMember]
        public String Text { get; set; }
        
        [DataMember]
        public String TextRequest { get; set; }

        [DataMember]
        public int TextTriggerCount { get; set; }

        [DataMember]
        public int ClearTriggerCount { get; set; }
        
        [DataMember]
        public ApColor TextColor { get; set; }

        [DataMember]
        public ApGradient Background { get; set; }

        [DataMember]
        public ApColor Border { get; set; }

        [DataMember]
        public bool BoldText { get; set; }
        
        [DataMember]
        public bool Italic { get; set; }
        
        [DataMember]
        public String FontFamily { get; set; }

        [DataMember]
        public int FontSize { get; set; }

        [DataMember]
        public bool IsMultiLine { get; set; }

        /// <summary>
        /// Serialised in place of TextVAlignMode. The getter returns the member name, or null if
        /// the value is not a defined member. The setter parses without regard to case, so "center"
        /// and "Center" give the same member; a null or unknown name makes Enum.Parse throw.
        /// </summary>
        [DataMember]
        private String TextVAlign
        {
            get { return Enum.GetName(typeof(ApVerticalAlignmentMode), TextVAlignMode); }
            set { TextVAlignMode = (ApVerticalAlignmentMode)Enum.Parse(typeof(ApVerticalAlignmentMode), value, true); }
        }

        /// <summary>
        /// Works the same way as TextVAlign, but for TextHAlignMode.
        /// </summary>
        [DataMember]
        private String TextHAlign
        {
            get { return Enum.GetName(typeof(ApHorizontalAlignmentMode), TextHAlignMode); }
            set { TextHAlignMode = (ApHorizontalAlignmentMode)Enum.Parse(typeof(ApHorizontalAlignmentMode), value, true); }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is carried only through TextHAlign.
        /// </summary>
        public ApHorizontalAlignmentMode TextHAlignMode { get; set; }

        public ApVerticalAlignmentMode TextVAlignMode { get; set; }

        [DataMember]
        public bool CanUpdateByEnterKey { get; set; }

        /// <summary>
        /// Creates an ApColor only when TextColor is null; an existing wrapper is kept, and only
        /// its Color is replaced.
        /// </summary>
        public void SetTextColor(ProPhotoColor color)
        {
            if (TextColor == null)
            {
                TextColor = new ApColor();
            }
            TextColor.Color = color;
        }

        /// <summary>
        /// Follows the same pattern as SetTextColor, for the background gradient.
        /// </summary>
        public void SetBackground(ProPhotoGradient gradient)
        {
            if (Background == null)
            {
                Background = new ApGradient();
            }
            Background.Gradient = gradient;
        }

        public void SetBorder(ProPhotoColor color)
        {
            if (Border == null)
            {
                Border = new ApColor();
            }
            Border.Color = color;
        }
    }
}
