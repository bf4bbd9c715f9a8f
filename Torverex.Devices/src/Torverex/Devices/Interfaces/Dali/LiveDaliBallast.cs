/*
 * Models a live DALI ballast that stores its settings in a DaliBallastConfiguration, tracks three
 * feature-support flags with change events, and sends single-address instant commands to the
 * device through the line engine. The Set methods write to the configuration, and some also update
 * a live property. The SendDali methods build a DaliInstantDeviceCommand from the protocol type
 * and short address and pass it to LineEngine.ExecuteDeviceInstantCommand. Percentage levels are
 * encoded with the dimming curve currently stored in the configuration, so setting the curve
 * changes how later level commands are converted.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Topology.LiveDevices;

namespace Torverex.Devices.Interfaces.Dali
{
    internal sealed class LiveDaliBallast : DaliLiveDevice, ILiveDaliBallast
    {
        public LiveDaliBallast( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, isCollision )
        {
            // The configuration is created with this device as its owner and a default name. Every
            // Set method later casts DeviceConfiguration back to DaliBallastConfiguration, so
            // replacing it with another type makes those casts throw InvalidCastException.
            DeviceConfiguration = new DaliBallastConfiguration( this, CreateDefaultName(), nameProperty );
        }

        #region Public Properties

        /// <summary>
        /// Backing field for the DT6 flag. The setter returns early when the value is unchanged, so
        /// IsDt6DimmingCurveSupportChanged is raised only on a real change, and the two DT8 flags
        /// below follow the same pattern.
        /// </summary>
        private bool _isDt6DimmingCurveSupport;
        /// <summary>
        /// Gets or sets whether the ballast supports Dt6 light dimming curves.
        /// </summary>
        public bool IsDt6DimmingCurveSupport { get { return _isDt6DimmingCurveSupport; } set { if ( _isDt6DimmingCurveSupport == value ) { return; } _isDt6DimmingCurveSupport = value; FireIsDt6DimmingCurveSupportChanged( EventArgs.Empty ); } }

        private bool _isDt8ColorTemperatureSupport;
        /// <summary>
        /// Gets or sets whether the ballast supports Dt8 color temperature functionalities.
        /// </summary>
        public bool IsDt8ColorTemperatureSupport { get { return _isDt8ColorTemperatureSupport; } set { if ( _isDt8ColorTemperatureSupport == value ) { return; } _isDt8ColorTemperatureSupport = value; FireIsDt8ColorTemperatureSupportChanged( EventArgs.Empty ); } }

        private bool _isDt8ColorRgbSupport;
        /// <summary>
        /// Gets or sets whether the ballast supports Dt8 color RGB functionalities.
        /// </summary>
        public bool IsDt8ColorRgbSupport { get { return _isDt8ColorRgbSupport; } set { if ( _isDt8ColorRgbSupport == value ) { return; } _isDt8ColorRgbSupport = value; FireIsDt8ColorRgbSupportChanged( EventArgs.Empty ); } }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised by the matching property setter after the new value is stored, with this ballast
        /// as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler IsDt6DimmingCurveSupportChanged;
        public event EventHandler IsDt8ColorTemperatureSupportChanged;
        public event EventHandler IsDt8ColorRgbSupportChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the configuration first and then the live property, so a handler of
        /// IsDt6DimmingCurveSupportChanged already finds the new value in the configuration.
        /// Calling it twice with true calls the configuration setter each time but raises the event
        /// at most once.
        /// </summary>
        public void SetDt6DimmingCurveSupport( bool value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetIsDaliDt6DimmingCurveSupport( value ); IsDt6DimmingCurveSupport = value; }

        public void SetDt8ColorTemperatureSupport( bool value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetIsDaliDt8ColorTemperatureSupport( value ); IsDt8ColorTemperatureSupport = value; }
        public void SetDt8ColorRgbSupport( bool value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetIsDaliDt8ColorRgbSupport( value ); IsDt8ColorRgbSupport = value; }
        /// <summary>
        /// These setters only write the configuration: this class updates no live property, raises
        /// no event and sends nothing to the device, which is left to the SendDali methods.
        /// </summary>
        public void SetIsMemberOfGroups( DaliBallastMemberOfGroups value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastIsMemberOfGroups( value ); }
        public void SetBallastFadeTime( DaliBallastFadeTime value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastFadeTime( value ); }
        public void SetBallastFadeRate( DaliBallastFadeRate value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastFadeRate( value ); }
        public void SetBallastTargetLevel( double value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastTargetLevel( value ); }
        public void SetBallastMinLevel( double value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastMinLevel( value ); }
        public void SetBallastMaxLevel( double value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastMaxLevel( value ); }
        public void SetBallastPowerOnLevel( double value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastPowerOnLevel( value ); }
        public void SetBallastSystemFailureLevel( double value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastSystemFailureLevel( value ); }
        /// <summary>
        /// Besides the configuration, the inherited DimmingCurve value is updated. Because the
        /// level commands read the curve from the configuration, a curve set here changes how later
        /// percentages are encoded.
        /// </summary>
        public void SetBallastDimmingCurve( DaliBallastDimmingCurveType value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastDimmingCurve( value ); DimmingCurve = value; }
        /// <summary>
        /// The Kelvin value is stored as given; conversion to mirek happens only in the SendDali
        /// colour temperature methods.
        /// </summary>
        public void SetBallastTargetColorTemperatureKelvin( int value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastTargetColorTemperature( value ); }
        public void SetBallastMinColorTemperatureKelvin( int value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastMinColorTemperature( value ); }
        public void SetBallastMaxColorTemperatureKelvin( int value ) { ( ( DaliBallastConfiguration )DeviceConfiguration ).SetBallastMaxColorTemperature( value ); }

        // Ex commands / Script commands
        public void SendDaliSetBallastIsMemberOfGroupCommand( DaliBallastMemberOfGroups memberOfGroups )
        {
            // The enum value is sent unchanged as the command data through a uint cast. The
            // address type is always Single with the device's short address, and the final
            // argument is 0, as in every command of this class.
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetMemberOfGroups, ( uint )memberOfGroups, 0 ) );
        }

        public void SendDaliSetBallastFadeTimeCommand( DaliBallastFadeTime fadeTime )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime, ( uint )fadeTime, 0 ) );
        }

        public void SendDaliSetBallastFadeRateCommand( DaliBallastFadeRate fadeRate )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate, ( uint )fadeRate, 0 ) );
        }

        /// <summary>
        /// Reads the dimming curve from the configuration rather than from the DimmingCurve
        /// property, then converts the percentage to an arc byte with that curve and false as the
        /// third argument, so the same percentage can give different bytes under different curves.
        /// </summary>
        public void SendDaliSetBallastTargetLevelCommand( double levelInPercent )
        {
            var dimmingCurveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>( DaliBallastConfiguration.BallastDimmingCurve );

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue, Torverex.Dali.DaliGeneric.ConvertArcPercentToByte( dimmingCurveType, levelInPercent, false ), 0 ) );
        }

        /// <summary>
        /// Uses the same percentage-to-byte conversion as the target level, including false as the
        /// third argument, so minimum, maximum and target levels are encoded alike.
        /// </summary>
        public void SendDaliSetBallastMinLevelCommand( double levelInPercent )
        {
            var dimmingCurveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>( DaliBallastConfiguration.BallastDimmingCurve );

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetMinLevel, Torverex.Dali.DaliGeneric.ConvertArcPercentToByte( dimmingCurveType, levelInPercent, false ), 0 ) );
        }

        public void SendDaliSetBallastMaxLevelCommand( double levelInPercent )
        {
            var dimmingCurveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>( DaliBallastConfiguration.BallastDimmingCurve );

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetMaxLevel, Torverex.Dali.DaliGeneric.ConvertArcPercentToByte( dimmingCurveType, levelInPercent, false ), 0 ) );
        }

        /// <summary>
        /// Unlike the target, minimum and maximum level commands, this conversion passes true as
        /// the third argument, as does the system failure level command below.
        /// </summary>
        public void SendDaliSetBallastPowerOnLevelCommand( double levelInPercent )
        {
            var dimmingCurveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>( DaliBallastConfiguration.BallastDimmingCurve );

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetPowerOnLevel, Torverex.Dali.DaliGeneric.ConvertArcPercentToByte( dimmingCurveType, levelInPercent, true ), 0 ) );
        }

        public void SendDaliSetBallastSystemFailureLevelCommand( double levelInPercent )
        {
            var dimmingCurveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>( DaliBallastConfiguration.BallastDimmingCurve );

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetSystemFailureLevel, Torverex.Dali.DaliGeneric.ConvertArcPercentToByte( dimmingCurveType, levelInPercent, true ), 0 ) );
        }

        /// <summary>
        /// Sends the curve enum's numeric value directly without updating the configuration, so
        /// later level commands keep using the stored curve until SetBallastDimmingCurve is called.
        /// </summary>
        public void SendDaliSetBallastDimmingCurveCommand( DaliBallastDimmingCurveType dimmingCurveType )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetDimmingCurve, ( uint )dimmingCurveType, 0 ) );
        }

        /// <summary>
        /// The double is cast to uint, dropping any fraction, before conversion to mirek (1,000,000
        /// divided by Kelvin). For example, 4000.7 K becomes 4000 K, which corresponds to 250
        /// mirek. The min and max methods below convert the same way.
        /// </summary>
        public void SendDaliSetBallastTargetColorTemperature( double valueInKelvin )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature, Torverex.Dali.DaliGeneric.KelvinToMirek( ( uint )valueInKelvin ), 0 ) );
        }

        public void SendDaliSetBallastMinColorTemperature( double valueInKelvin )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMinColorTemperature, Torverex.Dali.DaliGeneric.KelvinToMirek( ( uint )valueInKelvin ), 0 ) );
        }

        public void SendDaliSetBallastMaxColorTemperature( double valueInKelvin )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdDt8SetMaxColorTemperature, Torverex.Dali.DaliGeneric.KelvinToMirek( ( uint )valueInKelvin ), 0 ) );
        }
        /// <summary>
        /// Sends the raw byte as the arc value with no percentage or dimming-curve conversion,
        /// unlike SendDaliSetBallastTargetLevelCommand.
        /// </summary>
        public void SetLevel( byte level )
        {
            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue, level, 0 ) );
        }

        /// <summary>
        /// Only standard-protocol DALI devices get the toggle command; for any other protocol type
        /// the method returns without sending or reporting anything.
        /// </summary>
        public void ToggleBallastOnOff()
        {
            if ( RealDeviceAddress.ProtocolType != DaliProtocolType.DaliStandard )
                return;

            LineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand( RealDeviceAddress.ProtocolType, DaliAddressType.Single, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.BaseToggleOnOff, 0, 0 ) );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each raiser invokes its event with this ballast as sender and does nothing when no
        /// handler is attached.
        /// </summary>
        private void FireIsDt6DimmingCurveSupportChanged( EventArgs e ) { if ( IsDt6DimmingCurveSupportChanged != null ) IsDt6DimmingCurveSupportChanged( this, e ); }
        private void FireIsDt8ColorTemperatureSupportChanged( EventArgs e ) { if ( IsDt8ColorTemperatureSupportChanged != null ) IsDt8ColorTemperatureSupportChanged( this, e ); }
        private void FireIsDt8ColorRgbSupportChanged( EventArgs e ) { if ( IsDt8ColorRgbSupportChanged != null ) IsDt8ColorRgbSupportChanged( this, e ); }

        #endregion
    }
}
