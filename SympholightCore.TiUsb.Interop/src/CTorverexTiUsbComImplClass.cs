/*
 * A COM client surface for a service that drives USB lighting-interface devices (DMX and RDM
 * ports, dry-contact I/O, version and info queries, file and firmware upload) and a paged text
 * display. Every method of the imported class has no managed body; each call goes to the COM
 * object, with strings passed as BSTRs and byte buffers as SAFEARRAYs of VT_UI1. Device calls
 * share the ulong handle that an open call returns, while display calls address pages by string id
 * and take no handle. Callbacks arrive on the ITorverexTiUsbEvent interface, which the sink helper
 * implements by forwarding each one to a delegate field when one is set.
 */
namespace SympholightCore.TiUsb.Interop {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// FHidden keeps the type out of type-library browsing, and ClassInterfaceType.None means COM
    /// callers see only ITorverexTiUsbEvent, not an extra class interface. Each callback kind has
    /// one delegate field, and a callback with no handler assigned does nothing.
    /// </summary>
    [TypeLibTypeAttribute(TypeLibTypeFlags.FHidden)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public sealed class ITorverexTiUsbEvent_SinkHelper : ITorverexTiUsbEvent {
        
        public ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler m_OnUsbDeviceChangeDelegate;
        
        public ITorverexTiUsbEvent_OnServiceShutdownEventHandler m_OnServiceShutdownDelegate;
        
        public ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler m_OnPressDisplayKeyOkDelegate;
        
        public ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler m_OnUsbDeviceFileUploadDelegate;
        
        public ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler m_OnBeforeChangeCurrentPageDelegate;
        
        /// <summary>
        /// Set to 0 by the constructor and public, so code outside the class can store a value
        /// here.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// The string is passed by ref, so whatever the handler assigns to psSerialNo is what goes back to
        /// the service as the out value.
        /// </summary>
        public void OnUsbDeviceChange(uint iChangeAction, uint iType, ref string psSerialNo) {
            // With no handler assigned, the method returns at once and psSerialNo keeps the value
            // it came in with.
            if ((this.m_OnUsbDeviceChangeDelegate != null)) {
                this.m_OnUsbDeviceChangeDelegate(iChangeAction, iType, ref psSerialNo);
                return;
            }
        }
        
        /// <summary>
        /// Takes no arguments, so a handler learns only that the notification happened.
        /// </summary>
        public void OnServiceShutdown() {
            if ((this.m_OnServiceShutdownDelegate != null)) {
                this.m_OnServiceShutdownDelegate();
                return;
            }
        }
        
        /// <summary>
        /// Both strings are ref, so anything the handler assigns to psPageId or psGotoPageId is
        /// what the caller sees after the call returns; without a handler both stay as they came
        /// in.
        /// </summary>
        public void OnPressDisplayKeyOk(ref string psPageId, ref string psGotoPageId) {
            if ((this.m_OnPressDisplayKeyOkDelegate != null)) {
                this.m_OnPressDisplayKeyOkDelegate(ref psPageId, ref psGotoPageId);
                return;
            }
        }
        
        /// <summary>
        /// Progress values come by value; the ulong sizes allow files over 4 GB. iId has the same
        /// uint type as the piId that DevUploadFile and DevUploadFirmware hand back.
        /// </summary>
        public void OnUsbDeviceFileUpload(uint iId, ref string psSerialNo, int iUploadState, ulong iTransferredSize, ulong iFileSize) {
            if ((this.m_OnUsbDeviceFileUploadDelegate != null)) {
                this.m_OnUsbDeviceFileUploadDelegate(iId, ref psSerialNo, iUploadState, iTransferredSize, iFileSize);
                return;
            }
        }
        
        /// <summary>
        /// As in OnPressDisplayKeyOk, both strings are ref, so a handler can replace psText or
        /// psPageId before control returns to the caller.
        /// </summary>
        public void OnBeforeChangeCurrentPage(ref string psPageId, ref string psText) {
            if ((this.m_OnBeforeChangeCurrentPageDelegate != null)) {
                this.m_OnBeforeChangeCurrentPageDelegate(ref psPageId, ref psText);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only this assembly can create sinks. Every delegate starts null, so each
        /// event method is a no-op until a handler field is assigned.
        /// </summary>
        internal ITorverexTiUsbEvent_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnUsbDeviceChangeDelegate = null;
            this.m_OnServiceShutdownDelegate = null;
            this.m_OnPressDisplayKeyOkDelegate = null;
            this.m_OnUsbDeviceFileUploadDelegate = null;
            this.m_OnBeforeChangeCurrentPageDelegate = null;
        }
    }
    
    /// <summary>
    /// ComImport with a Guid makes new create the COM object by that CLSID, with no managed code
    /// behind the members. The ComSourceInterfaces string names the event interface, with names
    /// separated and ended by null characters.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("46C3B487-87BB-4633-8B0C-C3A120E7D7CC")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfacesAttribute("SympholightCore.TiUsb.Interop.ITorverexTiUsbEvent\0\0")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class CTorverexTiUsbComImplClass : ITorverexTiUsbCom, CTorverexTiUsbComImpl, ITorverexTiUsbEvent_Event {
        
        /// <summary>
        /// InternalCall externs route each call to the COM object; without PreserveSig, a failing
        /// HRESULT comes back as a .NET exception rather than a return code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetName([MarshalAs(UnmanagedType.BStr)] out string psObjectname);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetVersion(out uint piMajor, out uint piMinor, out uint piBuild, out uint piSvn);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void GetServiceState(out uint piServiceState, [MarshalAs(UnmanagedType.BStr)] out string psTextMessage);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDeviceCount(out int piCount);
        
        /// <summary>
        /// The ulong written to phHandle is the value every later Dev method takes as phHandle;
        /// DevOpenDeviceBySerialNo yields the same kind of handle from a serial number and a type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevOpenDeviceByIndex([In()] int iIndex, out ulong phHandle);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevOpenDeviceBySerialNo([In()] [MarshalAs(UnmanagedType.BStr)] ref string psSerialNo, [In()] uint iType, out ulong phHandle);
        
        /// <summary>
        /// Takes the handle by ref like the other Dev methods, though it is marked [In].
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevCloseDevice([In()] ref ulong phHandle);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDeviceType([In()] ref ulong phHandle, out uint piType);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDeviceSerialNo([In()] ref ulong phHandle, [MarshalAs(UnmanagedType.BStr)] out string psSerialNo);
        
        /// <summary>
        /// One call sends two buffers, each paired with its own universe number; each byte array
        /// travels as a SAFEARRAY of bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevSetDmxOut([In()] ref ulong phHandle, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] ref byte[] pcDmxBuffer1, [In()] uint iUniverse1, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] ref byte[] pcDmxBuffer2, uint iUniverse2);
        
        /// <summary>
        /// The array is created on the COM side and returned through out, so its length is set by
        /// the callee, not by the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDmxIn([In()] ref ulong phHandle, [In()] byte iPort, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out byte[] pcDmxBuffer);
        
        /// <summary>
        /// Sends two RDM buffers in one call, each with its own port number and frame key.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevSetRdmOut([In()] ref ulong phHandle, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] ref byte[] ptSaRdmBuffer1, [In()] ushort iPortNo1, [In()] uint iFrameKey1, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] ref byte[] ptSaRdmBuffer2, [In()] ushort iPortNo2, [In()] uint iFrameKey2);
        
        /// <summary>
        /// Returns the received buffer together with a frame key and a ushort flag set for the
        /// given port.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetRdmIn([In()] ref ulong phHandle, [In()] byte iPort, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out byte[] pcRdmBuffer, out uint piFrameKey, out ushort piRdmFlags);
        
        /// <summary>
        /// Writes a key and a 32-bit bitfield for the selected device and type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevSetDryContactIo([In()] ref ulong phHandle, [In()] byte iDevice, [In()] byte iType, [In()] ushort iKey, [In()] uint iBitfield);
        
        /// <summary>
        /// pbResultOk is an int flag; piKey and piBitfield are read together with it in the same
        /// call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDryContactIo([In()] ref ulong phHandle, [In()] byte iDevice, [In()] byte iType, out int pbResultOk, out ushort piKey, out uint piBitfield);
        
        /// <summary>
        /// Sets mode, timeout in milliseconds and expected length in bytes for one port;
        /// DevGetDmxDirection reads the same three values back through out parameters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevSetDmxDirection([In()] ref ulong phHandle, [In()] ushort iPort, [In()] ushort iMode, [In()] uint iTimeoutMs, [In()] ushort iExpectedLengthInBytes);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetDmxDirection([In()] ref ulong phHandle, [In()] ushort iPort, out ushort piMode, out uint piTimeoutMs, out ushort piExpectedLengthInBytes);
        
        /// <summary>
        /// Gives a uint count alongside the uint index that DevGetVersionValue takes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetVersionCount([In()] ref ulong phHandle, out uint piCount);
        
        /// <summary>
        /// Each entry returns a type name plus the same four version parts that GetVersion returns
        /// for the service itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetVersionValue([In()] ref ulong phHandle, [In()] uint iTypeIndex, [MarshalAs(UnmanagedType.BStr)] out string psTypeName, out uint piMajor, out uint piMinor, out uint piBuild, out uint piSvn);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevGetInfoFrame([In()] ref ulong phHandle, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out byte[] pcSaInfoBuffer);
        
        /// <summary>
        /// Display calls take no device handle; a page is named by psPageId and placed under
        /// psParentPageId. bChildRingNavigate and bKeyOkEnabled are uint flags, and
        /// psGotoKeyOkPageId names another page by id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspAddNewPage([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psParentPageId, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psText, [In()] uint iCycleTimeMs, [In()] uint bChildRingNavigate, [In()] uint bKeyOkEnabled, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psGotoKeyOkPageId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspDeletePage([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspSetPageText([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psText);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspGetPageText([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, [MarshalAs(UnmanagedType.BStr)] out string psText);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspSetCurrentPage([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspGetCurrentPage([MarshalAs(UnmanagedType.BStr)] out string psPageId);
        
        /// <summary>
        /// iMaxShowTimeMs is a time in milliseconds; DspDeleteAllAlerts takes no arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspShowAlert([In()] [MarshalAs(UnmanagedType.BStr)] ref string psText, [In()] uint iMaxShowTimeMs);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspDeleteAllAlerts();
        
        /// <summary>
        /// Sets the same key-OK flag and target page id that DspAddNewPage takes, and
        /// DspGetKeyOkEnabeld reads both back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspSetKeyOkEnabeld([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, [In()] uint bKeyOkEnabled, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psGotoKeyOkPageId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspGetKeyOkEnabeld([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId, out uint pbKeyOkEnabled, [MarshalAs(UnmanagedType.BStr)] out string psGotoKeyOkPageId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DspSwapPages([In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId1, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psPageId2);
        
        /// <summary>
        /// Returns a uint id in piId that has the same type as the iId delivered with
        /// OnUsbDeviceFileUpload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevUploadFirmware([In()] ref ulong phHandle, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psSourceFile, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psDestinationFile, out uint piId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DevUploadFile([In()] ref ulong phHandle, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psSourceFile, [In()] [MarshalAs(UnmanagedType.BStr)] ref string psDestinationFile, out uint piId);
        
        /// <summary>
        /// The events have no managed bodies; adding or removing a handler goes through the
        /// ITorverexTiUsbEvent_Event interface this class implements.
        /// </summary>
        public virtual extern event ITorverexTiUsbEvent_OnUsbDeviceChangeEventHandler OnUsbDeviceChange;
        
        public virtual extern event ITorverexTiUsbEvent_OnServiceShutdownEventHandler OnServiceShutdown;
        
        public virtual extern event ITorverexTiUsbEvent_OnPressDisplayKeyOkEventHandler OnPressDisplayKeyOk;
        
        public virtual extern event ITorverexTiUsbEvent_OnUsbDeviceFileUploadEventHandler OnUsbDeviceFileUpload;
        
        public virtual extern event ITorverexTiUsbEvent_OnBeforeChangeCurrentPageEventHandler OnBeforeChangeCurrentPage;
    }
}
