using Torverex.Devices.Interfaces.Protocols.TiUsb;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using System.Collections.Generic;

namespace Torverex.Devices.TiUsb.Management
{
    /// <summary>
    /// Device response that updates the system device with the dry contact values read from a device.
    /// </summary>
    internal sealed class ScanDiningInDeviceRequest : TiUsbManagerComAnswer
    {
        private readonly TiUsbManager _comDeviceManager;

        /// <summary>
        /// Store available info.
        /// </summary>
        private readonly List<TiUsbManager.DryContactsValueDescriptor> _diningValues;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comDeviceManager">Device manager.</param>
        /// <param name="diningValues">Available info.</param>
        public ScanDiningInDeviceRequest(TiUsbManager comDeviceManager, List<TiUsbManager.DryContactsValueDescriptor> diningValues)
        {
            _diningValues = diningValues;
            _comDeviceManager = comDeviceManager;
        }

        /// <summary>
        /// Only the list built by the scan job reaches this point; it is always non-empty when
        /// sent, and the check also keeps a reload from running with nothing to apply.
        /// </summary>
        internal override void Process()
        {
            if (_diningValues.Count > 0)
                _comDeviceManager?.ReloadSystemDevice(_diningValues);
        }
    }

    /// <summary>
    /// Implements a request that scans dning input (continously) from a device.
    /// </summary>
    /// <remarks>
    /// We do not store any answers, since the handler will take care of updating systems that
    /// need to receive the information.
    /// </remarks>
    internal sealed class ScanDiningInDeviceComJob : TiUsbManagerComJob
    {
        private readonly TiUsbManager _comDeviceManager;

        /// <summary>
        /// Store target handle.
        /// </summary>
        private ulong _targetHandle;

        /// <summary>
        /// Store bank.
        /// </summary>
        private readonly byte _bank;

        /// <summary>
        /// Store port.
        /// </summary>
        private readonly byte _port;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comDeviceManager">Manager.</param>
        /// <param name="targetHandle">The target handle.</param>
        /// <param name="bank">The bank.</param>
        /// <param name="port">The port.</param>
        public ScanDiningInDeviceComJob(TiUsbManager comDeviceManager, ulong targetHandle, byte bank, byte port)
        {
            _port = port;
            _bank = bank;
            _targetHandle = targetHandle;
            _comDeviceManager = comDeviceManager;
        }

        /// <summary>
        /// The reads repeat until the device reports no more dry contact entries; each read
        /// advances the handle through the ref argument, so the stored handle changes between
        /// calls.
        /// </summary>
        internal override void Execute(TiUsbManager comDeviceManager)
        {
            var dryContactIo = 0;
            var dryContactInput = (ushort)0;
            var dryContactsValue = (uint)0;

            var sysConfigValues = new List<TiUsbManager.DryContactsValueDescriptor>();

            comDeviceManager.ComInterface.DevGetDryContactIo(ref _targetHandle, _bank, _port, out dryContactIo, out dryContactInput, out dryContactsValue);
            // A zero IO result ends the loop, including on the very first read, in which case no
            // answer is queued.
            while (dryContactIo != 0)
            {
                sysConfigValues.Add(new TiUsbManager.DryContactsValueDescriptor(_targetHandle, dryContactInput, dryContactsValue));
                comDeviceManager.ComInterface.DevGetDryContactIo(ref _targetHandle, _bank, _port, out dryContactIo, out dryContactInput, out dryContactsValue);
            }

            // The answer is handed back to the manager instead of being applied here, so the
            // system device is reloaded by answer processing rather than by the job execution.
            if (sysConfigValues.Count > 0)
                comDeviceManager.HandleAnswer(new ScanDiningInDeviceRequest(_comDeviceManager, sysConfigValues));
        }
    }

    /// <summary>
    /// Implements an answer (device response) that supplies RDM device info.
    /// </summary>
    internal sealed class RdmDataChanged : TiUsbManagerComAnswer
    {
        private readonly TiUsbRdmScheduler _comScheduler;
        private readonly byte _byBank;
        private readonly byte[] _pbyRDMData;
        private readonly uint _dwReceiveMask;
        private readonly ushort _wResponseType;

        public RdmDataChanged(TiUsbRdmScheduler comScheduler, byte byBank, byte[] pbyRDMData, uint dwReceiveMask, ushort wResponseType)
        {
            _wResponseType = wResponseType;
            _dwReceiveMask = dwReceiveMask;
            _pbyRDMData = pbyRDMData;
            _byBank = byBank;
            _comScheduler = comScheduler;
        }

        /// <summary>
        /// The key combines the receive mask and the bank, so answers for the same mask and bank
        /// share one key.
        /// </summary>
        internal override string Key()
        {
            return base.Key() + $"-{_dwReceiveMask}:{_byBank}";
        }

        internal override void Process()
        {
            _comScheduler.HandleReceivedRdmInData(_pbyRDMData, _byBank, _dwReceiveMask, _wResponseType);
        }
    }

    /// <summary>
    /// Implements a com job that reads RDM IN data from a device.
    /// </summary>
    internal sealed class ScheduleRdmInJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Stores the bank to use.
        /// </summary>
        private readonly byte _byBank;

        /// <summary>
        /// Store target handle.
        /// </summary>
        private ulong _targetHandle;

        /// <summary>
        /// Store scheduler to speak with.
        /// </summary>
        private readonly TiUsbRdmScheduler _comScheduler;

        /// <summary>
        /// The receive mask.
        /// </summary>
        private readonly uint _dwReceiveMask;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comScheduler"></param>
        /// <param name="targetHandle">The target handle.</param>
        /// <param name="byBank">The bank.</param>
        /// <param name="dwReceiveMask">The receive mask.</param>
        public ScheduleRdmInJob(TiUsbRdmScheduler comScheduler, ulong targetHandle, byte byBank, uint dwReceiveMask)
        {
            _dwReceiveMask = dwReceiveMask;
            _comScheduler = comScheduler;
            _byBank = byBank;
            _targetHandle = targetHandle;
        }

        internal override string Key()
        {
            return base.Key() + $"-{_dwReceiveMask}:{_byBank}";
        }

        /// <summary>
        /// The read fills the data, mask and response type through out arguments. When either the
        /// manager or its interface is null, nothing is read and the empty initial buffer
        /// suppresses the answer.
        /// </summary>
        internal override void Execute(TiUsbManager comDeviceManager)
        {
            var pbyRDMData = new byte[0];
            var dwEnterMaskReceive = (uint)0;
            var wResponseType = (ushort)0;

            comDeviceManager?.ComInterface?.DevGetRdmIn(ref _targetHandle, _byBank, out pbyRDMData, out dwEnterMaskReceive, out wResponseType);

            // An empty or null payload means no RDM reply is waiting, so no answer is queued.
            if (pbyRDMData != null && pbyRDMData.Length > 0)
                comDeviceManager?.HandleAnswer(new RdmDataChanged(_comScheduler, _byBank, pbyRDMData, dwEnterMaskReceive, wResponseType));
        }
    }

    /// <summary>
    /// Implements a com job that sends RDM OUT data to device.
    /// </summary>
    internal sealed class SendRdmOutComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Store target handle.
        /// </summary>
        private ulong _SendTargerHandle;

        /// <summary>
        /// Store target data.
        /// </summary>
        private byte[] _pbyRDMData;

        /// <summary>
        /// Store data response type.
        /// </summary>
        private readonly ushort _wDataResponseType;

        /// <summary>
        /// Skore send mask.
        /// </summary>
        private readonly uint _dwSendMask;

        /// <summary>
        /// Store receive mask.
        /// </summary>
        private readonly uint _dwReceiveMask;

        /// <summary>
        /// Store receive data.
        /// </summary>
        private byte[] _pbyReceiveRDMData;

        /// <summary>
        /// Store in response type.
        /// </summary>
        private readonly ushort _wInResponseType;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="SendTargerHandle">The target handle to use.</param>
        /// <param name="pbyRDMData">The data to send as device OUT request.</param>
        /// <param name="wDataResponseType">The data response type.</param>
        /// <param name="dwSendMask">The send mask.</param>
        /// <param name="pbyReceiveRDMData">The data received as device response stored as IN request.</param>
        /// <param name="wInResponseType">The in response type.</param>
        /// <param name="dwReceiveMask">The receive mask.</param>
        public SendRdmOutComJob(ulong SendTargerHandle, byte[] pbyRDMData, ushort wDataResponseType, uint dwSendMask, byte[] pbyReceiveRDMData, ushort wInResponseType, uint dwReceiveMask)
        {
            _dwReceiveMask = dwReceiveMask;
            _wInResponseType = wInResponseType;
            _pbyReceiveRDMData = pbyReceiveRDMData;
            _dwSendMask = dwSendMask;
            _wDataResponseType = wDataResponseType;
            _pbyRDMData = pbyRDMData;
            _SendTargerHandle = SendTargerHandle;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            // The handle and both buffers are passed by reference, so the call may replace the
            // stored handle and buffers.
            comDeviceManager?.ComInterface?.DevSetRdmOut(ref _SendTargerHandle, ref _pbyRDMData, _wDataResponseType, _dwSendMask, ref _pbyReceiveRDMData, _wInResponseType, _dwReceiveMask);
        }

        internal override string Key()
        {
            // The key uses masks, types and buffer lengths rather than buffer contents, so two
            // sends whose sizes match produce equal keys. Both buffers must be non-null here or
            // this throws.
            return base.Key() + $":{_dwSendMask}-{_wDataResponseType}-{_pbyRDMData.Length}:{_dwReceiveMask}-{_wInResponseType}-{_pbyReceiveRDMData.Length}";
        }
    }

    /// <summary>
    /// Implements a com job that sends dining out data to device.
    /// </summary>
    internal sealed class SendDiningOutComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Store tager handle.
        /// </summary>
        private ulong _targetHandle;

        /// <summary>
        /// Store bank.
        /// </summary>
        private readonly byte _byBank;

        /// <summary>
        /// Store port.
        /// </summary>
        private readonly byte _byPort;

        /// <summary>
        /// Store target input.
        /// </summary>
        private readonly ushort _wTargetDryContactInput;

        /// <summary>
        /// Store value.
        /// </summary>
        private readonly uint _dwDryContactsValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="targetHandle">Target handle.</param>
        /// <param name="byBank">Bank.</param>
        /// <param name="byPort">Port.</param>
        /// <param name="wTargetDryContactInput">Target input.</param>
        /// <param name="dwDryContactsValue">Value output.</param>
        public SendDiningOutComJob(ulong targetHandle, byte byBank, byte byPort, ushort wTargetDryContactInput, uint dwDryContactsValue)
        {
            _dwDryContactsValue = dwDryContactsValue;
            _wTargetDryContactInput = wTargetDryContactInput;
            _byPort = byPort;
            _byBank = byBank;
            _targetHandle = targetHandle;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            comDeviceManager?.ComInterface?.DevSetDryContactIo(ref _targetHandle, _byBank, _byPort, _wTargetDryContactInput, _dwDryContactsValue);
        }
    }

    /// <summary>
    /// Implements a com job that sends DMX output data to device.
    /// </summary>
    internal sealed class SendDmxOutComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Store target handle.
        /// </summary>
        private ulong _targetHandle;

        /// <summary>
        /// Store DMX banks and channels to push out to hardware device.
        /// </summary>
        private byte[] _DMXBanksOut;

        /// <summary>
        /// Store the number of first DMX channels to push out.
        /// </summary>
        private readonly uint _DMXBanksOutLength;

        /// <summary>
        /// Store DMX channels 2 to push out to device.
        /// </summary>
        private byte[] _DMXChannels2Out;

        /// <summary>
        /// Store the number of next DMX channels to push out.
        /// </summary>
        private readonly uint _DMXChannels2OutLength;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="targetHandle">Target handle.</param>
        /// <param name="DMXBanksOut">First DMX channels/banks.</param>
        /// <param name="DMXBanksOutLength">Number of first DMX channels.</param>
        /// <param name="DMXChannels2Out">Next DMX banks/channels.</param>
        /// <param name="DMXChannels2OutLength">Number of next DMX channels.</param>
        public SendDmxOutComJob(ulong targetHandle, byte[] DMXBanksOut, uint DMXBanksOutLength, byte[] DMXChannels2Out, uint DMXChannels2OutLength)
        {
            _DMXChannels2OutLength = DMXChannels2OutLength;
            _DMXChannels2Out = DMXChannels2Out;
            _DMXBanksOutLength = DMXBanksOutLength;
            _DMXBanksOut = DMXBanksOut;
            _targetHandle = targetHandle;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            // The interop call takes both channel buffers by reference, and the explicit lengths
            // give how much of each buffer to send.
            comDeviceManager?.ComInterface?.DevSetDmxOut(ref _targetHandle, ref _DMXBanksOut, _DMXBanksOutLength, ref _DMXChannels2Out, _DMXChannels2OutLength);
        }
    }
}
