/*
 * Declares the callback signature for file upload notifications, carrying an id, the serial number
 * as a BSTR, an upload state, and the transferred and total file sizes as 64-bit values.
 */
namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    [ComVisible(false)]
    public delegate void ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler(
                                                                    [In] uint iId, 
                                                                    [In] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo, 
                                                                    [In] int iUploadState, 
                                                                    [In] ulong iTransferredSize, [In] ulong iFileSize);
}
