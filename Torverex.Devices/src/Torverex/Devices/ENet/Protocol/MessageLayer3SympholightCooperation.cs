namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Codes 0x01 to 0x11, with None at 0. Most requests sit one below their response, for example
    /// DeclareMaster 0x01 and DeclareMasterResponse 0x02. StartMaster, ApplyAccept, UpdateComplete
    /// and PrepareHandover have no Response-named member.
    /// </summary>
    public enum MessageLayer3SympholightCooperation : ushort
    {
        None = 0x00,
        DeclareMaster = 0x01,
        DeclareMasterResponse = 0x02,
        StartMaster = 0x03,
        PushChange = 0x04,
        PushChangeResponse = 0x05,
        PublishDataSet = 0x06,
        PublishDataSetResponse = 0x07,
        SuggestTime = 0x08,
        SuggestTimeResponse = 0x09,
        ApplyAccept = 0x0a,
        UpdateRequest = 0x0b,
        UpdateResponse = 0x0c,
        UpdateComplete = 0x0d,
        IdentifyMasterRequest = 0x0e,
        IdentifyMasterResponse = 0x0f,
        PrepareHandover = 0x10,
        ReadyForHandover = 0x11,
    }
}
