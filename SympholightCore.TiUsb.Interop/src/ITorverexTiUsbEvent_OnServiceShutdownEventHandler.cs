/*
 * Declares a parameterless callback type for service shutdown, hidden from COM.
 */
namespace SympholightCore.TiUsb.Interop {

    using System.Runtime.InteropServices;

#pragma warning disable 1591

    [ComVisible(false)]
    public delegate void ITorverexTiUsbEvent_OnServiceShutdownEventHandler();
}
