/*
 * Declares DALI group-membership flags and an interface that sends DALI command frames. Each group
 * is one bit, so membership in several groups is an OR of values.
 */
using System;
using System.ComponentModel;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Group n is 1 &lt;&lt; n, so the 16 groups fit in the low 16 bits; Group0 and Group3 together
    /// give 9. The Description attributes supply display text.
    /// </summary>
    [Flags]
    public enum DaliBallastMemberOfGroups : uint
    {
        [Description("None")]
        None = 0,

        [Description("Group 0")]
        Group0 = 1,

        [Description("Group 1")]
        Group1 = 2,

        [Description("Group 2")]
        Group2 = 4,

        [Description("Group 3")]
        Group3 = 8,

        [Description("Group 4")]
        Group4 = 16,

        [Description("Group 5")]
        Group5 = 32,

        [Description("Group 6")]
        Group6 = 64,

        [Description("Group 7")]
        Group7 = 128,

        [Description("Group 8")]
        Group8 = 256,

        [Description("Group 9")]
        Group9 = 512,

        [Description("Group 10")]
        Group10 = 1024,

        [Description("Group 11")]
        Group11 = 2048,

        [Description("Group 12")]
        Group12 = 4096,

        [Description("Group 13")]
        Group13 = 8192,

        [Description("Group 14")]
        Group14 = 16384,

        [Description("Group 15")]
        Group15 = 32768,
    }

    /// <summary>
    /// This interface extends IFunctionalInterface, so it also exposes the system device and the
    /// live interface.
    /// </summary>
    public interface IDaliInterface : IFunctionalInterface
    {
        void SendDaliCommandFrame(IDaliCommandFrame commandFrame);
    }
}
