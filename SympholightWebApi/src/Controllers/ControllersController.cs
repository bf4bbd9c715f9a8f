/*
 * Reports the status of controller devices to authenticated callers. Get turns each info from the
 * injected provider into a ControllerInfo entity. Summary counts the same infos by their IsOnline
 * and IsInProject flags.
 */
using License.Attributes;
using Torverex.Contracts.Devices;
using Torverex.License.Contracts.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;
using System;
using System.Linq;
using System.Net;

namespace SympholightWebApi.Controllers
{
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    [RestLicense(LicenseOptions.Controller)]
    public class ControllersController : ControllerBase
    {
        private readonly IControllerInfos _controllerInfoProvider;

        public ControllersController(IControllerInfos controllerInfoProvider)
        {
            _controllerInfoProvider = controllerInfoProvider;
        }

        /// <summary>
        /// Gets the controller infos.
        /// </summary>
        /// <returns>A list of all controller infos.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ControllerInfo[]))]
        public ActionResult<ControllerInfo[]> Get()
        {
            // Select only sets up the mapping; ToArray on the next line runs it, so the provider's
            // infos are read once per request.
            var response = _controllerInfoProvider.GetControllerInfos().Select(controllerInfo => new ControllerInfo(controllerInfo));
            return Ok(response.ToArray());
        }

        /// <summary>
        /// Gets the summary of controller infos.
        /// </summary>
        /// <returns>A summary of the controller infos.</returns>
        [HttpGet, Route("summary")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ControllerSummary))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ApiResponse), Description = "Username or password is incorrect.")]
        public ActionResult<ControllerSummary> Summary()
        {
            // All five counts come from this one array, so they describe the same moment even if
            // device states change during the request.
            var controllerInfos = _controllerInfoProvider.GetControllerInfos();
            // Example with A online and in the project, B offline and in the project, and C online
            // but not in the project: Total 3, Online 2, TotalInProject 2, OnlineInProject 1,
            // OfflineInProject 1. OnlineInProject plus OfflineInProject always equals
            // TotalInProject.
            var response = new ControllerSummary
            {
                Total = controllerInfos.Length,
                Online = controllerInfos.Count(controllerInfo => controllerInfo.IsOnline),
                TotalInProject = controllerInfos.Count(controllerInfo => controllerInfo.IsInProject),
                OnlineInProject = controllerInfos.Count(controllerInfo => controllerInfo.IsInProject && controllerInfo.IsOnline),
                OfflineInProject = controllerInfos.Count(controllerInfo => controllerInfo.IsInProject && !controllerInfo.IsOnline),
            };
            return Ok(response);
        }
    }
}
