namespace SympholightCore.TiUsb.Interop {
    using System.Runtime.InteropServices;


    /// <summary>
    /// Coclass interface of the TiUsb service: `new CTorverexTiUsbComImpl()` creates the COM class
    /// CTorverexTiUsbComImplClass (CLSID 46C3B487-87BB-4633-8B0C-C3A120E7D7CC) and exposes its
    /// default interface together with its events.
    /// </summary>
    [GuidAttribute("B7A980F2-4534-45C4-8A91-2EF00064B9E4")]
    [CoClass(typeof(CTorverexTiUsbComImplClass))]
    [ComImport()]
    public interface CTorverexTiUsbComImpl : ITorverexTiUsbCom, ITorverexTiUsbEvent_Event {
    }
}
