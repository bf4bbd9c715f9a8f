/*
 * Each value equals its baud rate (for example, Rate9600 = 9600), so a cast to int gives the rate
 * directly. No member is 0.
 */
namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public enum SerialBaudrate
    {
        Rate110 = 110,
        Rate300 = 300,
        Rate600 = 600,
        Rate1200 = 1200,
        Rate2400 = 2400,
        Rate4800 = 4800,
        Rate9600 = 9600,
        Rate14400 = 14400,
        Rate19200 = 19200,
        Rate28800 = 28800,
        Rate38400 = 38400,
        Rate56000 = 56000,
        Rate57600 = 57600,
        Rate115200 = 115200
    }
}
