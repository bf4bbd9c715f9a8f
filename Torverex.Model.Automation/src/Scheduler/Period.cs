/*
 * Lists how often a schedule repeats, from a single run up to yearly.
 */
namespace Torverex.Model.Automation.Scheduler
{
    public enum Period
    {
        Once,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
