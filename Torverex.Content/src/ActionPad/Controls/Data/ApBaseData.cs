/*
 * Data contracts for action pad element payloads: ApBaseData carries the element's id, tag, parent
 * and pad identity, inherits SettingsRequest from ApBaseRequest, and registers ApRectData and
 * ApLabelData as known types so they serialize as ApBaseData.
 */
using System.Runtime.Serialization;

namespace Torverex.Content.ActionPad.Controls.Data
{
    [DataContract]
    [KnownType(typeof(ApRectData))]
    [KnownType(typeof(ApLabelData))]
    public class ApBaseData : ApBaseRequest
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public string ParentID { get; set; }

        [DataMember]
        public string ActionPadID { get; set; }

        [DataMember]
        public string ActionPadDisplayName { get; set; }
    }

    [DataContract]
    public class ApBaseRequest
    {
        [DataMember]
        public string SettingsRequest { get; set; }
    }
}
