using System;
using System.IO;
using System.Runtime.InteropServices;
using Torverex.Contracts.Internal;

namespace Torverex.Base.Protection.Pic;

/// <summary>
/// Direction of a GPIO pin.
/// </summary>
public enum PinDirection
{
    /// <summary>Input pin.</summary>
    Input = 0,

    /// <summary>Output pin.</summary>
    Output = 1
}

/// <summary>
/// PIC I/O interface backed by Raspberry Pi GPIO via libwiringPi.
/// </summary>
internal sealed class RaspberryPiGpio : IPicIoInterface, IInstanceSelectedEventSource
{
    private const int Input = 0;
    private const int Output = 1;
    private const int Low = 0;
    private const int High = 1;

    // WiringPi pin numbers (wPi numbering)
    private const int PicChipSelect = 0; // wPi 0 — chip select
    private const int ButtonGpio = 1; // wPi 1 — button ISR
    private const int PicData = 2; // wPi 2 — bidirectional data
    private const int PicClock = 3; // wPi 3 — clock

    private static RaspberryPiGpio _instance;

    // Must be kept alive for the lifetime of the process to prevent GC
    private readonly WiringPiIsrCallback _isrCallback;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void WiringPiIsrCallback();

    [DllImport("libwiringPi.so", EntryPoint = "wiringPiSetup")]
    private static extern int wiringPiSetup();

    [DllImport("libwiringPi.so", EntryPoint = "pinMode")]
    private static extern void pinMode(int pin, int mode);

    [DllImport("libwiringPi.so", EntryPoint = "digitalRead")]
    private static extern int digitalRead(int pin);

    [DllImport("libwiringPi.so", EntryPoint = "digitalWrite")]
    private static extern void digitalWrite(int pin, int value);

    [DllImport("libwiringPi.so", EntryPoint = "wiringPiISR")]
    private static extern void wiringPiISR(int pin, int edgeType,
        [MarshalAs(UnmanagedType.FunctionPtr)] WiringPiIsrCallback callback);

    private RaspberryPiGpio()
    {
        // The delegate is stored in a field because native code keeps only the function pointer;
        // if the delegate were collected, the next button interrupt would call freed memory.
        this._isrCallback = new WiringPiIsrCallback(this.OnInstanceSelected);

        // Must run before any pinMode or digitalWrite call, since those use the numbering set up
        // here.
        wiringPiSetup();

        // Data is not set here; its direction is switched per transfer through SetDataDirection.
        pinMode(PicChipSelect, Output);
        pinMode(PicClock, Output);
        // Registers the button interrupt with edge type 1 on wPi 1; the callback runs on a
        // wiringPi thread, not the caller's.
        wiringPiISR(ButtonGpio, 1, this._isrCallback);
    }

    /// <summary>Returns the singleton instance, or <see langword="null"/> if libwiringPi is not available.</summary>
    public static RaspberryPiGpio Instance
    {
        get
        {
            var instance = _instance;

            // The check and assignment are not locked, so two first calls on different threads can
            // each construct an instance and register the ISR twice.
            if (instance == null)
            {
                // Returns null on every call while the library is missing, so callers must fall
                // back to another platform.
                if (!IsAvailable())
                {
                    return null;
                }

                instance = new RaspberryPiGpio();
                _instance = instance;
            }

            return instance;
        }
    }

    /// <summary>
    /// Determines whether the libwiringPi shared library is present on this system.
    /// </summary>
    public static bool IsAvailable() => File.Exists("/usr/lib/libwiringPi.so");

    /// <inheritdoc />
    public bool CanTriggerEvents { get; } = true;

    #region IInstanceSelectedEventSource Members

    event EventHandler IInstanceSelectedEventSource.InstanceSelected
    {
        add { this.InstanceSelected += value; }
        remove { this.InstanceSelected -= value; }
    }

    #endregion

    /// <summary>
    /// Starts with an empty handler so raising it from the interrupt needs no null check.
    /// </summary>
    private event EventHandler InstanceSelected = delegate { };

    #region IPicIoInterface Members

    void IPicIoInterface.SetChipSelectHigh()
    {
        digitalWrite(PicChipSelect, High);
    }

    void IPicIoInterface.SetChipSelectLow()
    {
        digitalWrite(PicChipSelect, Low);
    }

    void IPicIoInterface.SetDataHigh()
    {
        digitalWrite(PicData, High);
    }

    void IPicIoInterface.SetDataLow()
    {
        digitalWrite(PicData, Low);
    }

    void IPicIoInterface.SetClockHigh()
    {
        digitalWrite(PicClock, High);
    }

    void IPicIoInterface.SetClockLow()
    {
        digitalWrite(PicClock, Low);
    }

    bool IPicIoInterface.ReadData()
    {
        // Any value other than High reads as false.
        return digitalRead(PicData) == High;
    }

    void IPicIoInterface.SetDataDirection(PinDirection direction)
    {
        pinMode(PicData, direction == PinDirection.Input ? Input : Output);
    }

    #endregion

    private void OnInstanceSelected()
    {
        this.InstanceSelected(this, EventArgs.Empty);
    }
}
