/*
 * Wraps an RDM controller for script use. Each public member except the constructor first resolves
 * ILicense from the Autofac container held by OnLogging and runs CheckMethodLicense against Api7_1
 * with the currently executing method, then forwards to the inner IRdmController. Objects handed
 * back are wrapped too: ports become ApiRdmPort and root devices ApiRdmRootDevice, so anything
 * reached through this controller keeps applying the same license check. Outgoing commands, except
 * in the IRdmDeviceId overload, are rebuilt through IApiExtension.BuildCommand from the caller's
 * Pid, IsGetCommand and Payload. A missing root device is reported by exception rather than by
 * null.
 */
using System;
using System.Reflection;
using Autofac;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    /// Besides IRdmController, the class is declared as a command sender and root-device provider,
    /// so scripts can pass it wherever either of those roles is expected.
    /// </summary>
    internal sealed class ApiRdmController : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider
    {
        /// <summary>
        /// The wrapped controller, assigned once in the constructor and non-null after the
        /// constructor returns.
        /// </summary>
        private readonly IRdmController mController;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="controller">コントローラ</param>
        internal ApiRdmController(IRdmController controller)
        {
            // With this guard, a null controller fails at wrap time with ArgumentNullException
            // instead of later inside some member with a NullReferenceException.
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            mController = controller;
        }

        #region IRdmController メンバ

        /// <inheritdoc />
        public string Name
        {
            get
            {
                // Inside a getter, MethodBase.GetCurrentMethod yields the get_Name accessor, so
                // the license check is keyed to this property specifically. The license service is
                // resolved from the container on every access rather than kept in a field, and the
                // check runs before the inner value is read.
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mController.Name;
            }
        }

        /// <inheritdoc />
        public Guid Id
        {
            get
            {
                // Same per-accessor check as Name; here the method passed is get_Id.
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // ApiRdmPort.Controller builds a new wrapper on each read, so comparing Id values,
                // not wrapper references, is what tells whether two wrappers front the same
                // controller.
                return mController.Id;
            }
        }

        /// <inheritdoc />
        public IRdmPort[] Ports
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // Each inner port is wrapped in a new ApiRdmPort so scripts reach port members
                // only through their license-checked accessors; a fresh array and fresh wrappers
                // are built on every read.
                var ports   = mController.Ports;
                var rdmPort = new IRdmPort[ports.Length];
                // The result array has the inner array's length, and index walks it in step with
                // the foreach: for three ports, slots 0, 1 and 2 are filled in order and index
                // ends at 3.
                var index   = 0;
                foreach (var port in ports)
                {
                    rdmPort[index] = new ApiRdmPort(port);
                    index++;
                }

                // The wrappers forward every read to their inner port, so port state read later
                // through a wrapper reflects the inner port at that moment, not when Ports was
                // read.
                return rdmPort;
            }
        }

        /// <inheritdoc />
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // Same wrapping pattern as Ports, producing ApiRdmRootDevice wrappers in the inner
                // controller's order; an empty inner array yields an empty result.
                var rootDevices = mController.RootDevices;
                var api         = new IRdmRootDevice[rootDevices.Length];
                var index       = 0;
                foreach (var rootDevice in rootDevices)
                {
                    api[index] = new ApiRdmRootDevice(rootDevice);
                    index++;
                }

                return api;
            }
        }

        /// <inheritdoc />
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            var rootDevice = mController.GetRootDeviceByUid(manufacturerId, deviceId);
            // The inner lookup's null result becomes RdmRootDeviceNotFoundException, so callers
            // never receive null; a found device is wrapped like those from RootDevices.
            return rootDevice != null ? new ApiRdmRootDevice(rootDevice) : throw new RdmRootDeviceNotFoundException("指定されたルートデバイスが見つかってません。");
        }

        /// <sumarry>
        ///     指定したコマンドをブロードキャストで対象DMXポート上の全ローとデバイスへ送信する。
        ///     送信は、パケット受信のレスポンスを確認せずに行われる。
        /// </sumarry>
        /// <param name="command">コマンド</param>
        /// <exception cref="System.ArgumentNullException">
        ///     ・command の値がnullの場合。
        /// </exception>
        /// <exception cref="System.NotSupportedException">[RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。</exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     パケットの送信に失敗した時。
        /// </exception>
        public void SendBroadcast(IRdmCommand command)
        {
            // The null check precedes the license check, so a null command raises
            // ArgumentNullException without the license service being resolved; ApiRdmPort checks
            // in the opposite order.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // The caller's command object itself is not forwarded. BuildCommand receives only its
            // Pid, IsGetCommand and Payload, and the object it returns is what the controller
            // broadcasts; a script command holding Pid 5, IsGetCommand true and an empty payload
            // reaches the controller as whatever BuildCommand makes from those three values.
            mController.SendBroadcast(OnLogging.Container.Resolve<IApiExtension>()
                                    .BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <sumarry>
        ///     指定したコマンドをブロードキャストで対象DMXポート上の全ローとデバイスへ送信する。
        ///     送信は、パケット受信のレスポンスを確認せずに行われる。
        /// </sumarry>
        /// <param name="command">コマンド</param>
        /// <param name="manufacturerId">メーカーID</param>
        /// <exception cref="System.ArgumentNullException">
        ///     ・command の値がnullの場合。
        /// </exception>
        /// <exception cref="System.NotSupportedException">[RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。</exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     パケットの送信に失敗した時。
        /// </exception>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // Same as the one-argument broadcast, with manufacturerId passed unchanged to the
            // inner controller's two-argument overload.
            mController.SendBroadcast(OnLogging.Container.Resolve<IApiExtension>()
                                    .BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId);
        }

        /// <summary>
        ///     RDMデバイスに対して、レスポンスを受信するコマンドの送信を行う。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="manufacturerId">メーカーID</param>
        /// <param name="deviceId">デバイスID</param>
        /// <exception cref="System.ArgumentNullException">
        ///     ・command の値がnullの場合。
        /// </exception>
        /// <exception cref="System.NotSupportedException">[RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。</exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmSubIndexOutOfRangeException">
        ///     デバイスに送信したコマンド番号をなにか間違って認識して操作しようとした結果範囲外になった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmResponseTimeoutException">
        ///     返信が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidChecksumException">
        ///     返信のパケットのサムが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownSubDeviceException">
        ///     ・返信のパケットのデータが壊れていた場合。
        ///     ・コマンドの対象としたルートデバイスのすべてのサブデバイスに応答が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // Addressed send: the rebuilt command goes out with manufacturerId and deviceId
            // unchanged. This wrapper itself adds only the null and license checks ahead of the
            // call.
            mController.Send(OnLogging.Container.Resolve<IApiExtension>()
                           .BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId);
        }

        /// <summary>
        ///     RDMデバイスに対して、レスポンスを受信するコマンドの送信を行う。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="manufacturerId">メーカーID</param>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="subDeviceId">サブデバイスインデックス</param>
        /// <exception cref="System.ArgumentNullException">
        ///     ・command の値がnullの場合。
        /// </exception>
        /// <exception cref="System.NotSupportedException">[RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。</exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmSubIndexOutOfRangeException">
        ///     デバイスに送信したコマンド番号をなにか間違って認識して操作しようとした結果範囲外になった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmResponseTimeoutException">
        ///     返信が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidChecksumException">
        ///     返信のパケットのサムが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownSubDeviceException">
        ///     ・返信のパケットのデータが壊れていた場合。
        ///     ・コマンドの対象としたルートデバイスのすべてのサブデバイスに応答が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // Same as the three-argument Send, plus subDeviceId, which is also forwarded
            // unchanged.
            mController.Send(OnLogging.Container.Resolve<IApiExtension>()
                           .BuildCommand(command.Pid, command.IsGetCommand, command.Payload), manufacturerId, deviceId,
                             subDeviceId);
        }

        /// <summary>
        ///     RDMデバイスに対して、レスポンスを受信するコマンドの送信を行う。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="rdmDeviceId">デバイスID</param>
        /// <exception cref="System.ArgumentNullException">
        ///     ・command の値がnullの場合。
        ///     ・rdmDeviceId の値がnullの場合。
        /// </exception>
        /// <exception cref="System.NotSupportedException">[RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。</exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmSubIndexOutOfRangeException">
        ///     デバイスに送信したコマンド番号をなにか間違って認識して操作しようとした結果範囲外になった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmResponseTimeoutException">
        ///     返信が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidChecksumException">
        ///     返信のパケットのサムが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownSubDeviceException">
        ///     ・返信のパケットのデータが壊れていた場合。
        ///     ・コマンドの対象としたルートデバイスのすべてのサブデバイスに応答が無かった場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // This overload also validates rdmDeviceId, because the target comes from that object
            // rather than from separate numeric arguments.
            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // Unlike the other send methods, this one hands the caller's command object to the
            // inner controller directly, without rebuilding it through IApiExtension.BuildCommand.
            mController.Send(command, rdmDeviceId);
        }

        #endregion
    }
}
