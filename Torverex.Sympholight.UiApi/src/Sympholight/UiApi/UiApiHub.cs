/*
 * SignalR hub for UI clients whose client proxies are typed as IUiApiHub, an interface the hub
 * itself also implements, so callable methods match.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Torverex.DistributedData;
using Torverex.Model.Automation.Scheduler;

namespace Torverex.Sympholight.UiApi
{
    public class UiApiHub : Hub<IUiApiHub>, IUiApiHub
    {
        private readonly ILogger logger;
        /// <summary>
        /// Logs under a fixed category string, not the type name.
        /// </summary>
        public UiApiHub(ILoggerFactory loggerFactory, InstanceRepositoryPool dataPool) =>
            logger = loggerFactory.CreateLogger("Sympholight.UiApi.UiApiHub");

        public List<SchedulerEvent>? GetSchedulerEvents()
        {
            return null;
        }
    }
}
