/*
 * Returns the current Sympholight configuration to authenticated callers. The constructor receives
 * the configuration service, which must not be null. Each GET wraps that service in a
 * Configuration entity and answers 200 with it.
 */
using License.Attributes;
using Torverex.Contracts;
using Torverex.License.Contracts.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;
using System;
using System.Net;

namespace SympholightWebApi.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.None)]
    public class ConfigurationController : ControllerBase
    {
        private readonly ISympholightConfiguration _configuration;

        public ConfigurationController(ISympholightConfiguration sympholightConfiguration)
        {
            // Fails at construction so that Get never has to deal with a missing configuration
            // service.
            if (sympholightConfiguration is null)
            {
                throw new ArgumentNullException(nameof(sympholightConfiguration));
            }
            _configuration = sympholightConfiguration;
        }

        /// <summary>
        /// Gets the sympholight configuration.
        /// </summary>
        /// <returns>Sympholight configuration.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Configuration))]
        public ActionResult<Configuration> Get()
        {
            // A new Configuration entity is built from the injected service on each call.
            return Ok(new Configuration(_configuration));
        }
    }
}
