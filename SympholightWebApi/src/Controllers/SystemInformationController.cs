using System;
using Torverex.Contracts;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using System.Net;
using License.Attributes;
using Torverex.License.Contracts.Internal;

// ReSharper disable InconsistentNaming

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Controller for exposing internal system information.
    /// </summary>
    [ApiController]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.Standard)]
    public class SystemInformationController : ControllerBase
    {
        /// <summary>
        /// The runtime source that each response is built from.
        /// </summary>
        private readonly ISystemInformation _systemInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInformationController"/> class.
        /// </summary>
        /// <param name="systemInformation">The system information object.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="systemInformation"/> is null.</exception>
        public SystemInformationController(ISystemInformation systemInformation)
        {
            // Failing fast here means Get can use the field without a null check.
            _systemInformation = systemInformation ?? throw new ArgumentNullException(nameof(systemInformation));
        }

        /// <summary>
        /// Gets the internal system information.
        /// </summary>
        /// <returns>The internal system information.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SympholightWebApi.Entities.SystemInformation))]
        public ActionResult<Entities.SystemInformation> Get()
        {
            // A new snapshot entity is built on every request, so the response reflects values at
            // call time. Unlike sequences, this controller needs only the standard license option,
            // not the REST API option.
            return Ok(new Entities.SystemInformation(_systemInformation));
        }
    }
}
