namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    /// <summary>
    /// Managed shape of the plug/unplug event: the change action, the device type and the serial
    /// number of the device concerned.
    /// </summary>
    [ComVisible(false)]
    public delegate void ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler([In] uint iChangeAction, [In] uint iType, 
                                                                           [In] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo);
}
