/*
 * Defines a contract with one call that returns scheduler events as a list.
 */
using Torverex.Model.Automation.Scheduler;
using System.Collections.Generic;

namespace Torverex.Sympholight.UiApi
{
    public interface IUiApiHub
    {
        List<SchedulerEvent> GetSchedulerEvents();
    }
}
