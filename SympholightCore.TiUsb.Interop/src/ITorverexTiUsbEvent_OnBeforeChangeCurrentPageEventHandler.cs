namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    /// <summary>
    /// Managed shape of the event raised before the display switches its current page: the page id
    /// and its text.
    /// </summary>
    [ComVisible(false)]
    public delegate void ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                                                                   [In] [MarshalAs(UnmanagedType.BStr)] ref string psText);
}
