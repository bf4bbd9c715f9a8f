namespace SympholightCore.TiUsb.Interop {
    using System.Runtime.InteropServices;


    /// <summary>
    /// Source (outgoing) interface of the TiUsb service: the connection point of the coclass calls
    /// these methods on every advised sink. The IID is the one the event provider looks up, and the
    /// member order forms the vtable layout.
    /// </summary>
    [GuidAttribute("A80B734C-99F5-4C1C-97A0-5DAA896A1809")]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface ITorverexTiUsbEvent {
        
        /// <summary>
        /// A USB device was plugged in or removed; iChangeAction tells which, iType is the device
        /// type as returned by DevGetDeviceType.
        /// </summary>
        void OnUsbDeviceChange([In] uint iChangeAction, [In] uint iType, 
                               [In] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo);
        
        void OnServiceShutdown();
        
        void OnPressDisplayKeyOk([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                 [In] [MarshalAs(UnmanagedType.BStr)] ref string psGotoPageId);
        
        /// <summary>
        /// iId is the id returned by DevUploadFirmware or DevUploadFile.
        /// </summary>
        void OnUsbDeviceFileUpload([In] uint iId, 
                                   [In] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo, 
                                   [In] int iUploadState, 
                                   [In] ulong iTransferredSize, [In] ulong iFileSize);
        
        void OnBeforeChangeCurrentPage([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                       [In] [MarshalAs(UnmanagedType.BStr)] ref string psText);
    }
}
