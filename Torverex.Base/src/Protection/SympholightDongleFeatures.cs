namespace Torverex.Base.Protection
{
    /// <summary>
    /// Flags of additional features in the HASP type dongle
    /// If you change things here, also modify the Dongle configuration page of the Options UI
    /// </summary>
    [System.Flags]
    public enum SympholightDongleFeatures : ulong
    {
        None = 0UL,
        /// <summary>
        /// Bits 0 to 2 are the only named features; the rest are reserved.
        /// </summary>
        Scheduler = (1UL << 0),
        ContentExchange = (1UL << 1),
        GatewayCommunication = (1UL << 2),
        UnusedBit3 = (1UL << 3),
        UnusedBit4 = (1UL << 4),
        UnusedBit5 = (1UL << 5),
        UnusedBit6 = (1UL << 6),
        UnusedBit7 = (1UL << 7),
        UnusedBit8 = (1UL << 8),
        UnusedBit9 = (1UL << 9),
        UnusedBit10 = (1UL << 10),
        UnusedBit11 = (1UL << 11),
        UnusedBit12 = (1UL << 12),
        UnusedBit13 = (1UL << 13),
        UnusedBit14 = (1UL << 14),
        UnusedBit15 = (1UL << 15),
        UnusedBit16 = (1UL << 16),
        UnusedBit17 = (1UL << 17),
        UnusedBit18 = (1UL << 18),
        UnusedBit19 = (1UL << 19),
        UnusedBit20 = (1UL << 20),
        UnusedBit21 = (1UL << 21),
        UnusedBit22 = (1UL << 22),
        UnusedBit23 = (1UL << 23),
        UnusedBit24 = (1UL << 24),
        UnusedBit25 = (1UL << 25),
        UnusedBit26 = (1UL << 26),
        UnusedBit27 = (1UL << 27),
        UnusedBit28 = (1UL << 28),
        UnusedBit29 = (1UL << 29),
        UnusedBit30 = (1UL << 30),
        UnusedBit31 = (1UL << 31),
        UnusedBit32 = (1UL << 32),
        UnusedBit33 = (1UL << 33),
        UnusedBit34 = (1UL << 34),
        UnusedBit35 = (1UL << 35),
        UnusedBit36 = (1UL << 36),
        UnusedBit37 = (1UL << 37),
        UnusedBit38 = (1UL << 38),
        UnusedBit39 = (1UL << 39),
        UnusedBit40 = (1UL << 40),
        UnusedBit41 = (1UL << 41),
        UnusedBit42 = (1UL << 42),
        UnusedBit43 = (1UL << 43),
        UnusedBit44 = (1UL << 44),
        UnusedBit45 = (1UL << 45),
        UnusedBit46 = (1UL << 46),
        UnusedBit47 = (1UL << 47),
        UnusedBit48 = (1UL << 48),
        UnusedBit49 = (1UL << 49),
        UnusedBit50 = (1UL << 50),
        UnusedBit51 = (1UL << 51),
        UnusedBit52 = (1UL << 52),
        UnusedBit53 = (1UL << 53),
        UnusedBit54 = (1UL << 54),
        UnusedBit55 = (1UL << 55),
        UnusedBit56 = (1UL << 56),
        UnusedBit57 = (1UL << 57),
        UnusedBit58 = (1UL << 58),
        UnusedBit59 = (1UL << 59),
        UnusedBit60 = (1UL << 60),
        UnusedBit61 = (1UL << 61),
        UnusedBit62 = (1UL << 62),
        /// <summary>
        /// Feature bit of the dongle that allows the workflow to send to outside servers (the MQTT sender block).
        /// This version keeps no bit number for it; it takes the next free bit after the named ones (bit 3).
        /// </summary>
        HttpClient = (1UL << 3),
        /// <summary>
        /// Feature bit of the dongle that allows the workflow to receive from public networks (the MQTT receiver block).
        /// This version keeps no bit number for it; it takes the next free bit after the named ones (bit 4).
        /// </summary>
        PublicNetworkAccess = (1UL << 4)
    }
}
