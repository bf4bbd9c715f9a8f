/*
 * Scheduling tiers, ordered from InstantOnce (0) through FifthRound (5).
 */
namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    internal enum RdmSchedulerPriority
    {
        InstantOnce,
        EveryRound,
        SecondRound,
        ThirdRound,
        FourthRound,
        FifthRound
    }
}
