/*
 * Carries a password input control's state as a data contract: requested password, get and clear
 * trigger counters, enter-key update flag, eye icon, pattern and its warning, placeholder,
 * required flag, and minimum and maximum length. Unlike ApEditTextData, it has no style fields and
 * no helper methods.
 */
using System;

using System.Runtime.Serialization;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [DataContract]
    public class ApPasswordTextData : ApRectData
    {

        [DataMember]
        public String PasswordRequest { get; set; }
        
        [DataMember]
        public int PasswordTriggerCount { get; set; }

        [DataMember]
        public int ClearTriggerCount { get; set; }

        [DataMember]
        public bool CanUpdateByEnterKey { get; set; }

        [DataMember]
        public bool ShowEyeIcon { get; set; }

        [DataMember]
        public string Pattern { get; set; }

        [DataMember]
        public string PatternWarning { get; set; }

        [DataMember]
        public string Placeholder { get; set; }

        [DataMember]
        public bool Required { get; set; }

        [DataMember]
        public int MinLength { get; set; }

        [DataMember]
        public int MaxLength { get; set; }
    }
}
