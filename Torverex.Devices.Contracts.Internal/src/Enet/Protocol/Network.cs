using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    /// <summary>
    /// EcuenetStatusPort and Enet2StatusPort share 31772, so converting that number back to a name
    /// is ambiguous.
    /// </summary>
    public enum Ports
    {
        EcuenetStatusPort = 31772,
        EcuenetCommandPort = 31773,
        Enet2ServicePort = 31771,
        Enet2StatusPort = 31772,
    }

    /// <summary>
    /// ushort-backed because the value travels as a 16-bit field; values already in use must not be
    /// renumbered.
    /// </summary>
    public enum ENetDeviceType : ushort
    {
        /// <summary>
        /// Unknown or not mappable device type
        /// </summary>
        None = 0,

        /// <summary>
        /// Eve LT/HT legacy device type
        /// </summary>
        Eve = 1,

        /// <summary>
        /// Lucy LT/HT legacy device type
        /// </summary>
        Lucy = 2,

        /// <summary>
        /// Terminal device type (Eve & Lucy need this now)
        /// </summary>
        Terminal = 3,

        /// <summary>
        /// Server device type
        /// </summary>
        MediaEngine = 4,

        /// <summary>
        /// Programming tool device type
        /// </summary>
        Programmer = 5,

        /// <summary>
        /// Designing tool device type
        /// </summary>
        Wysiwyg = 6,

        /// <summary>
        /// Monitoring tool device type
        /// </summary>
        Capture = 7,

        /// <summary>
        /// Butler i/o module device type
        /// </summary>
        Butler = 8,

        /// <summary>
        /// E!Console device type
        /// </summary>
        Nct = 9,

        /// <summary>
        /// Graphical terminal
        /// </summary>
        Eview = 10,

        /// <summary>
        /// Value is fixed by the protocol; existing numbers must stay as they are.
        /// </summary>
        EconnectIo = 11,
        Dvi2Dmx = 12,
        ConnectEbus = 13,

        /// <summary>
        /// New version of butler i/o module
        /// </summary>
        ButlerXt = 14,

        Powerline = 15,
        Vmcdmx = 16,

        WallmountTouch = 17,
        EmotionFx = 18,

        /// <summary>
        /// Device used to send Discovery Service messages on UDP port 31771
        /// </summary>
        DiscoveryService = 19,

        /// <summary>
        /// New version of butler i/o module
        /// </summary>
        ButlerXt2 = 20,

        ButlerS2 = 21,
        ButlerProDmx = 22,
        ButlerLce = 23,
        ButlerProEpix = 24,
        Eth2Dali = 25,
        Sympholight = 26,
        GenericServer = 27,
        Ecube = 28,

        DotXlqDataInjector = 29,
        UniversalDataInjector = 30,

        RenderEngine = 31,

        /// <summary>
        /// Licence server on the network (value not known from the code: the next free number).
        /// </summary>
        LicenseServer = 32,

        // The ButlerXt* members below are named only by 025 LiveENet2InterfaceLegacy (its firmware
        // upload passwords per device type, of another version that told the ButlerXt variants
        // apart); their values are not known from the code: the next free numbers.

        /// <summary>
        /// ButlerXt DI variant (value not known from the code).
        /// </summary>
        ButlerXtDi = 33,

        /// <summary>
        /// ButlerXt Mix 6K variant (value not known from the code).
        /// </summary>
        ButlerXtMix6K = 34,

        /// <summary>
        /// ButlerXt Mix 8A variant (value not known from the code).
        /// </summary>
        ButlerXtMix8A = 35,

        /// <summary>
        /// ButlerXt 428D switch base variant (value not known from the code).
        /// </summary>
        ButlerXt428DSwitchBase = 36,

        /// <summary>
        /// ButlerXt external receiver 512K suite variant (value not known from the code).
        /// </summary>
        ButlerXtExtReceiver512KSuite = 37,

        /// <summary>
        /// ButlerXt RS-232 variant (value not known from the code).
        /// </summary>
        ButlerXtRs232 = 38,

        /// <summary>
        /// Name under which a Sympholight instance reports itself in its device info.
        /// </summary>
        SympholightDevice = Sympholight,

        /// <summary>
        /// No particular device, e.g. the type of a master that is not connected.
        /// </summary>
        Abstract = None
    }

    /// <summary>
    /// The order of members fixes their numeric values (0, 1, 2), so a new level must go at the
    /// end.
    /// </summary>
    public enum ENetRunlevel
    {
        Bootloader,
        Application,
        TestMode,

        // The runlevels that file uploads require, by the names the uploaders use; a device
        // reports only the three above, so each names the one the upload happens in.

        /// <summary>
        /// Firmware and other files that restart the device: uploaded in the bootloader.
        /// </summary>
        Configuration = Bootloader,

        /// <summary>
        /// Service files (e.g. DMX snapshots), uploaded while the application runs.
        /// </summary>
        Service = Application,

        /// <summary>
        /// System configuration files, uploaded while the application runs.
        /// </summary>
        System = Application,

        /// <summary>
        /// Files of the device's file services, uploaded while the application runs.
        /// </summary>
        FileServices = Application,

        /// <summary>
        /// Normal operation: the application runs.
        /// </summary>
        Normal = Application,

        /// <summary>
        /// Configuration files (config.ini) of Sympl Pro and pixel controllers, uploaded while the
        /// application runs, as the other controllers' config.ini (<see cref="FileServices"/>).
        /// </summary>
        Zero = Application
    }
}
