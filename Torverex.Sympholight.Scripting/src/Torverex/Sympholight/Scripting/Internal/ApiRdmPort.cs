/*
 * Wraps one RDM port for script use. Every public member except the constructor first runs the
 * same license check as the controller wrapper, resolving ILicense from OnLogging.Container.
 * Command sending and root-device access additionally require the port to report RDM as active,
 * and throw InvalidOperationException otherwise. Root devices and the owning controller come back
 * as new ApiRdmRootDevice and ApiRdmController wrappers, and outgoing commands are rebuilt through
 * IApiExtension.BuildCommand except in the IRdmDeviceId overload. Activate and Deactivate forward
 * without any active check.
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
    /// Declared with the same three roles as ApiRdmController, so a port can serve as a command
    /// sender or root-device provider in its own right.
    /// </summary>
    internal sealed class ApiRdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
    {
        /// <summary>インターフェースの実体</summary>
        private readonly IRdmPort mPort;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="port">インターフェースの実体</param>
        internal ApiRdmPort(IRdmPort port)
        {
            // A null entry in a controller's Ports array would therefore make
            // ApiRdmController.Ports throw ArgumentNullException while wrapping it.
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            mPort = port;
        }

        #region IRdmPort メンバ

        /// <inheritdoc />
        public bool IsRdmActive
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // Read fresh from the inner port on every call. The guards below go through this
                // getter, so the active state is sampled once per guarded call, just before
                // forwarding.
                return mPort.IsRdmActive;
            }
        }

        /// <inheritdoc />
        public byte Index
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mPort.Index;
            }
        }

        /// <inheritdoc />
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // Calling IsRdmActive goes through this class's own getter, so a root-device read
                // runs the license check twice: once as get_RootDevices and once as
                // get_IsRdmActive.
                if (!IsRdmActive)
                {
                    throw new InvalidOperationException("RDM通信が無効な場合ルートデバイスを取得することはできません。");
                }

                // As in ApiRdmController.Ports, the array is sized from the inner result and
                // filled in order with new wrappers; two devices fill slots 0 and 1.
                var rootDevices = mPort.RootDevices;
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
        public IRdmController Controller
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // A port with no controller yields RdmControllerNotFoundException instead of null.
                // Otherwise a new ApiRdmController wraps it on each read, so two reads give
                // different wrapper objects over the same inner controller.
                var controller = mPort.Controller;
                return controller == null
                           ? throw new RdmControllerNotFoundException("指定されたコントローラが見つかってません。")
                           : new ApiRdmController(controller);
            }
        }

        /// <inheritdoc />
        public void Activate()
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // There is no IsRdmActive guard here; the call is forwarded as is whatever the current
            // active state.
            mPort.Activate();
        }

        /// <inheritdoc />
        public void Deactivate()
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // Forwarded without the active check, like Activate.
            mPort.Deactivate();
        }

        /// <summary>
        ///     指定したメーカーIDとデバイスIDからルートデバイスを取得する。
        /// </summary>
        /// <param name="manufacturerId">メーカーID</param>
        /// <param name="deviceId">デバイスID</param>
        /// <returns>見つかったルートデバイスインスタンス</returns>
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmRootDeviceNotFoundException">
        ///     ルートデバイスが存在しない場合。
        /// </exception>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // The active check comes before the lookup, so an inactive port gives
            // InvalidOperationException even for a UID that exists; on an active port, a null
            // lookup result becomes RdmRootDeviceNotFoundException.
            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合ルートデバイスを取得することはできません。");
            }

            var rootDevice = mPort.GetRootDeviceByUid(manufacturerId, deviceId);
            return rootDevice != null ? new ApiRdmRootDevice(rootDevice) : throw new RdmRootDeviceNotFoundException("指定されたルートデバイスが見つかってません。");
        }

        /// <sumarry>
        ///     指定したコマンドをブロードキャストで送信する。
        ///     送信は、パケット受信のレスポンスを確認せずに行われる。
        /// </sumarry>
        /// <param name="command">コマンド</param>
        /// <exception cref="System.ArgumentNullException">command の値がnullの場合。</exception>
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     コントローラが見つからなかった場合。
        /// </exception>
        public void SendBroadcast(IRdmCommand command)
        {
            // The order here is license check, then null check, then active check, whereas the
            // controller wrapper validates the argument first. With a null command, the license is
            // still checked before ArgumentNullException is thrown.
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // An inactive port throws here, so the inner port only receives broadcasts while the
            // port reports RDM active; this guard also costs a second license check through the
            // IsRdmActive getter.
            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合コマンドの送信はできません。");
            }

            // As in the controller wrapper, only Pid, IsGetCommand and Payload are taken from the
            // caller's command, and BuildCommand's result is what the port sends.
            mPort.SendBroadcast(OnLogging.Container.Resolve<IApiExtension>()
                                   .BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <sumarry>
        ///     指定したコマンドをブロードキャストで送信する。
        ///     送信は、パケット受信のレスポンスを確認せずに行われる。
        /// </sumarry>
        /// <param name="command">コマンド</param>
        /// <param name="manufacturerId">メーカーID</param>
        /// <exception cref="System.ArgumentNullException">command の値がnullの場合。</exception>
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.SympholightCommunicationHardwareException">
        ///     コントローラが見つからなかった場合。
        /// </exception>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合コマンドの送信はできません。");
            }

            // manufacturerId is forwarded unchanged to the inner port's two-argument broadcast.
            mPort.SendBroadcast(OnLogging.Container.Resolve<IApiExtension>()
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
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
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
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合コマンドの送信はできません。");
            }

            // Same guard sequence as the broadcasts, then an addressed send with manufacturerId
            // and deviceId unchanged; the guards in this method raise only ArgumentNullException
            // and InvalidOperationException themselves.
            mPort.Send(OnLogging.Container.Resolve<IApiExtension>()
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
        ///     command の値がnullの場合。
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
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
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合コマンドの送信はできません。");
            }

            // subDeviceId travels unchanged along with the other identifiers.
            mPort.Send(OnLogging.Container.Resolve<IApiExtension>()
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
        /// <exception cref="System.InvalidOperationException">
        ///     [RDM送出]が無効、または対象DMXポートにRDM機器が未接続の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmPacketSendFailedException">
        ///     パケットの送信に失敗した時。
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
        /// <exception cref="Torverex.Sympholight.RdmUnsupportedPidException">
        ///     デバイスが指定したPIDをサポートしていなかった時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmInvalidPidInfoException">
        ///     デバイスがルートデバイスであるにも関わらずサブデバイスのPIDで繰り返した時。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownCommandClassException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownResponseTypeException">
        ///     返信のパケットのデータが壊れていた場合。
        /// </exception>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Both arguments are checked before the active check, so on an inactive port a null
            // argument is still reported first as ArgumentNullException.
            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            if (!IsRdmActive)
            {
                throw new InvalidOperationException("RDM通信が無効な場合コマンドの送信はできません。");
            }

            // The caller's command is passed as is, not rebuilt by BuildCommand, matching the
            // IRdmDeviceId overload in ApiRdmController.
            mPort.Send(command, rdmDeviceId);
        }

        #endregion
    }
}
