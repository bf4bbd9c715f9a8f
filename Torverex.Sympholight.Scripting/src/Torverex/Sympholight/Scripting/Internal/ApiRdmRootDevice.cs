/*
 * Wraps one RDM root device for scripts. Each member other than the constructor runs the Api7_1
 * license check through ILicense resolved from OnLogging.Container, then forwards to the inner
 * IRdmRootDevice. ApiRdmController and ApiRdmPort create these wrappers when they hand out root
 * devices. Commands sent through it are rebuilt by IApiExtension.BuildCommand from their Pid,
 * IsGetCommand and Payload, and unlike ApiRdmPort it does not test whether RDM is active before
 * sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    ///     RDMのルートデバイスをAPIとして表現するクラス。
    /// </summary>
    internal sealed class ApiRdmRootDevice : IRdmRootDevice
    {
        /// <summary>インターフェースの実体</summary>
        private readonly IRdmRootDevice mRootDevice;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="rootDevice">インターフェースの実体</param>
        internal ApiRdmRootDevice(IRdmRootDevice rootDevice)
        {
            // Null is refused at wrap time so members can use mRootDevice directly;
            // GetRootDeviceByUid in both the port and controller wrappers tests its lookup result
            // for null before constructing one.
            if (rootDevice == null)
            {
                throw new ArgumentNullException("rootDevice");
            }

            mRootDevice = rootDevice;
        }

        #region IRdmRootDevice メンバ

        /// <inheritdoc />
        public ushort ManufacturerId
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mRootDevice.ManufacturerId;
            }
        }

        /// <inheritdoc />
        public uint DeviceId
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mRootDevice.DeviceId;
            }
        }

        /// <inheritdoc />
        public ushort SubDeviceIndex
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mRootDevice.SubDeviceIndex;
            }
        }

        /// <inheritdoc />
        public Guid ControllerId
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // ControllerId and PortIndex are plain values rather than wrappers, so using them
                // triggers no further license checks.
                return mRootDevice.ControllerId;
            }
        }

        /// <inheritdoc />
        public byte PortIndex
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                return mRootDevice.PortIndex;
            }
        }

        /// <inheritdoc />
        public ushort[] SubDeviceIndices
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // ToArray gives each caller its own array, so changing an element of the result
                // leaves the inner device's index list untouched; with indices 1, 2 and 3, a
                // script gets a new three-element array on each read.
                return mRootDevice.SubDeviceIndices.ToArray();
            }
        }

        /// <inheritdoc />
        public IList<IRdmProperty> Properties
        {
            get
            {
                OnLogging.Container.Resolve<ILicense>()
                          .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

                // The list is returned as the inner device gives it, without the ToArray copy used
                // for SubDeviceIndices and without wrapping the IRdmProperty items.
                return mRootDevice.Properties;
            }
        }

        /// <summary>
        ///     指定した識別子のプロパティの情報を返す。
        /// </summary>
        /// <param name="identifier">識別子</param>
        /// <returns>プロパティの情報</returns>
        /// <exception cref="System.ArgumentException">
        ///     identifier の値がnullまたは空文字列の場合。
        /// </exception>
        /// <exception cref="Torverex.Sympholight.RdmUnknownPropertyException">
        ///     対象のデータベースに情報が存在しなかった場合。
        /// </exception>
        public IRdmProperty GetProperty(string identifier)
        {
            // IsNullOrEmpty rejects null and zero-length strings before the license check, so such
            // identifiers never resolve the license service; a whitespace-only identifier passes
            // this test.
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("識別子はnullまたは空文字列である、もしくはnullまたは空文字列を示す文字列を値とすることはできません。");
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // The identifier is forwarded unchanged; no trimming or case change is applied here.
            return mRootDevice.GetProperty(identifier);
        }

        /// <summary>
        ///     指定したコマンドをデバイスに送信する。
        /// </summary>
        /// <param name="command">コマンド</param>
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
        public void Send(IRdmCommand command)
        {
            // The argument is checked before the license, as in ApiRdmController, and this wrapper
            // does not consult IsRdmActive before the device send.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // The device receives BuildCommand's result built from the caller's Pid, IsGetCommand
            // and Payload, not the caller's command object.
            mRootDevice.Send(OnLogging.Container.Resolve<IApiExtension>()
                              .BuildCommand(command.Pid, command.IsGetCommand, command.Payload));
        }

        /// <summary>
        ///     サブデバイスに指定したコマンドを送信する。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="subDeviceId">サブデバイスインデックス</param>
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
        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            OnLogging.Container.Resolve<ILicense>()
                      .CheckMethodLicense(LicenseApi.Api7_1, MethodBase.GetCurrentMethod());

            // subDeviceId is forwarded unchanged; this wrapper does not check it against
            // SubDeviceIndices.
            mRootDevice.Send(OnLogging.Container.Resolve<IApiExtension>()
                              .BuildCommand(command.Pid, command.IsGetCommand, command.Payload), subDeviceId);
        }

        #endregion
    }
}
