/*
 * Configuration for SyrovioInput devices, with the protocol fixed to SyrovioInput through the base
 * constructor. The constructor creates thirteen properties, covering plug-and-play, button, motion
 * and light-sensor settings. Each property is registered in the Properties collection from the
 * base class, so the base Save method and DaliLineConfig.OnPropertyChanged can find it by id. The
 * fields also give typed access to the same properties without looking them up.
 */
using System;

namespace Torverex.Dali
{
    internal sealed class DaliSyrovioInputDeviceConfig : DaliBallastConfig
    {
        #region Fields
        /// <summary>
        /// Each field holds a property object that also lives in Properties under its
        /// DaliDevicePropertyIds id. Values written through Save reach the same object.
        /// </summary>
        internal Dal.ByteProperty IsPlugAndPlay;
        internal Dal.ByteProperty BtnShortPress;
        internal Dal.ByteProperty BtnLongPress;
        internal Dal.ByteProperty BtnDoublePress;
        internal Dal.ByteProperty BtnSwitch;
        internal Dal.ByteProperty PirBlockTimeMin;
        internal Dal.ByteProperty PirBlockTimeMax;
        internal Dal.IntProperty LsLuxMin;
        internal Dal.IntProperty LsLuxMax;
        internal Dal.ByteProperty LsDelta;
        internal Dal.DoubleProperty LsSendTimeMin;
        internal Dal.ByteProperty LsSendTimeMax;
        internal Dal.ByteProperty LsHighResolution;
        #endregion
        public DaliSyrovioInputDeviceConfig(byte shortAddress, Guid deviceId, DaliDeviceType deviceType) : base(DaliProtocolType.SyrovioInput, shortAddress, deviceId, deviceType)
        {
            // Every property is built with the owning collection, its id, ReadWrite access, None
            // for both permission arguments, three numeric values and a property type.
            // IsPlugAndPlay is the only one with type ConfigurationAddressable; all the others use
            // ConfigurationResettable.
            IsPlugAndPlay = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 1, 0, 255, Dal.PropertyTypes.ConfigurationAddressable, 0U, false, null);
            BtnShortPress = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnShortPress, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 1, 0, 1, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            BtnLongPress = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnLongPress, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 1, 0, 1, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            BtnDoublePress = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 1, 0, 1, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            BtnSwitch = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnSwitch, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 1, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            PirBlockTimeMin = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 255, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            PirBlockTimeMax = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 255, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            // The two lux settings are IntProperty rather than ByteProperty, so their numeric
            // values can reach int.MaxValue instead of stopping at 255.
            LsLuxMin = new Dal.IntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMin, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, int.MaxValue, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            LsLuxMax = new Dal.IntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMax, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 800, 1, int.MaxValue, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            LsDelta = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsDelta, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 3, 24, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            // LsSendTimeMin is the only DoubleProperty here. It takes a fractional value of 15.75
            // and an extra trailing argument of 1e-05 that the byte and int properties do not
            // have.
            LsSendTimeMin = new Dal.DoubleProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 15.75, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null, 1e-05);
            // Unlike LsSendTimeMin, the matching maximum is a ByteProperty, so it holds whole
            // numbers only.
            LsSendTimeMax = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 155, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
            LsHighResolution = new Dal.ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsHighResolution, Dal.PropertyAccesses.ReadWrite, Dal.PropertyPermissions.None, Dal.PropertyPermissions.None, 0, 0, 1, Dal.PropertyTypes.ConfigurationResettable, 0U, false, null);
        }
        #region Methods
        #endregion Methods

        #region Properties
        #endregion Properties
    }
}
