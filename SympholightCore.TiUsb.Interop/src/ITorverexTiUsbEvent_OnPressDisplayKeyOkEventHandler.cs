namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    /// <summary>
    /// Managed shape of the display OK key event: the page shown and the page to go to.
    /// </summary>
    [ComVisible(false)]
    public delegate void ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler([In] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, 
                                                                             [In] [MarshalAs(UnmanagedType.BStr)] ref string psGotoPageId);
}
