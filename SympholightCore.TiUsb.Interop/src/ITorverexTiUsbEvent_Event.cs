namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    /// <summary>
    /// Managed event view of the source interface ITorverexTiUsbEvent; the runtime hands the
    /// add/remove calls to ITorverexTiUsbEvent_EventProvider, which advises one sink helper per
    /// handler on the connection point.
    /// </summary>
    [ComEventInterface(typeof(ITorverexTiUsbEvent), typeof(ITorverexTiUsbEvent_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface ITorverexTiUsbEvent_Event {

        event ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler OnUsbDeviceChange;

        event ITorverexTiUsbEvent_OnServiceShutdownEventHandler OnServiceShutdown;

        event ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler OnPressDisplayKeyOk;

        event ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler OnUsbDeviceFileUpload;

        event ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler OnBeforeChangeCurrentPage;
    }
}
