using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Absolute input instance that works in either Slider or Switch mode.
    /// </summary>
    public interface ILiveDaliInputAbsolute : ILiveDaliInputInstance
    {
        // NOT SERIALIZED
        void SetMode(DaliStdInputAbsoluteMode value);

        // NOT SERIALIZED
        void SetDeadtimeTimer(double value);

        // NOT SERIALIZED
        void SetReportTimer(int value);
    }


    /// <summary>
    /// The device level of a DALI input, holding its memory bank dump and GTIN.
    /// </summary>
    public interface ILiveDaliInputDevice : ILiveDaliInput
    {
        // Serialize to string for system devices
        void SetValueMemoryBanks(string value);

        // Serialize to ulong (UInt64) in final step for system devices
        void SetValueGtin(ulong value);
    }


    /// <summary>
    /// Shared settings for every DALI input instance; each property has a matching Set method.
    /// </summary>
    public interface ILiveDaliInputInstance : ILiveDaliInput
    {
        int ValuePollRateInSeconds
        {
            get;
            set;
        }

        int EventPriority
        {
            get;
            set;
        }

        int EventFilter
        {
            get;
            set;
        }

        int Resolution
        {
            get;
            set;
        }

        void SetValuePollRateInSeconds(int value);

        void SetEventPriority(int value);
        
        void SetEventFilter(int value);

        void SetResolution(int value);
    }

    public interface ILiveDaliInputLightSensor : ILiveDaliInputInstance
    {
        // NOT SERIALIZED
        void SetHysteresis(int value);

        // NOT SERIALIZED
        void SetHysteresisMin(int value);

        // NOT SERIALIZED
        void SetDeadtimeTimer(double value);

        // NOT SERIALIZED
        void SetReportTimer(int value);
    }

    public interface ILiveDaliInputOccupancySensor : ILiveDaliInputInstance
    {
        // NOT SERIALIZED
        void SetDeadtimeTimer(double value);

        // NOT SERIALIZED
        void SetReportTimer(int value);

        // NOT SERIALIZED
        void SetHoldTimer(int value);

        // NOT SERIALIZED
        void SetEnableOccupiedEvent(bool value);

        // NOT SERIALIZED
        void SetEnableVacantEvent(bool value);

        // NOT SERIALIZED
        void SetEnableRepeatEvent(bool value);

        // NOT SERIALIZED
        void SetEnableMovementEvent(bool value);

        // NOT SERIALIZED
        void SetEnableNoMovementEvent(bool value);
    }

    public interface ILiveDaliInputPushButton : ILiveDaliInputInstance
    {
        // NOT SERIALIZED
        void SetShortTimer(int value);

        // NOT SERIALIZED
        void SetDoubleTimer(int value);

        // NOT SERIALIZED
        void SetRepeatTimer(int value);

        // NOT SERIALIZED
        void SetStuckTimer(int value);

        // NOT SERIALIZED
        void SetEnableButtonReleasedEvent(bool value);

        // NOT SERIALIZED
        void SetEnableButtonPressedEvent(bool value);

        // NOT SERIALIZED
        void SetEnableShortPressEvent(bool value);

        // NOT SERIALIZED
        void SetEnableDoublePressEvent(bool value);

        // NOT SERIALIZED
        void SetEnableLongPressStartEvent(bool value);

        // NOT SERIALIZED
        void SetEnableLongPressRepeatEvent(bool value);

        // NOT SERIALIZED
        void SetEnableLongPressStopEvent(bool value);

        // NOT SERIALIZED
        void SetEnableButtonStuckFreeEvent(bool value);
    }
}
