using System;
using System.Net;
using Torverex.Contracts;
using Torverex.Contracts.Providers;
using Torverex.License.Contracts.Internal;
using License.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Properties;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;

namespace SympholightWebApi.Controllers
{
    /// <summary>
    /// Grandmaster opacity read/write; besides authorisation, the Api license option is required.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.Api)]
    public class GrandMasterController : ControllerBase
    {
        private readonly IRuntimeContentProvider _runtimeContentProvider;   
        
        public GrandMasterController(IRuntimeContentProvider runtimeContentProvider)
        {
            if (runtimeContentProvider == null)
            {
                throw new ArgumentNullException(nameof(runtimeContentProvider));
            }
            _runtimeContentProvider = runtimeContentProvider;
        }
        
        /// <summary>
        /// Gets the current opacity of the grandmaster in percent.
        /// </summary>
        /// <returns>A <see cref="GrandMaster"/> instance containing the opacity.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Entities.GrandMaster))]
        public ActionResult<Entities.GrandMaster> Get()
        {
            return Ok(new Entities.GrandMaster(_runtimeContentProvider.GrandMaster));
        }

        /// <summary>
        /// Sets the opacity of the grandmaster.
        /// </summary>
        /// <param name="grandmaster">The opacity to set the grandmaster to.</param>
        /// <returns>
        /// The set grandmaster opacity. If setting the opacity failed, 
        /// the current opacity of the grandmaster is returned.
        /// </returns>
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Entities.GrandMaster))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Invalid client request or opacity out of range.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ApiResponse), Description = "Username or password is incorrect.")]
        public ActionResult<Entities.GrandMaster> Put([FromBody] Entities.GrandMaster grandmaster)
        {
            // A missing or unparsable body arrives as null and is answered with 400 rather than an
            // exception.
            if (grandmaster == null)
            {
                return new ApiBadRequest(Resources.InvalidClientRequest);
            }

            // Valid range is 0 to 100 inclusive, in percent; values outside are refused and the
            // grandmaster is left unchanged.
            if (grandmaster.Opacity < 0 || grandmaster.Opacity > 100)
            {
                return new ApiBadRequest(String.Format(Resources.GrandmasterOpacityOutOfRange, grandmaster.Opacity));
            }
                
            _runtimeContentProvider.GrandMaster = grandmaster.Opacity;
            // The value is read back from the provider rather than echoing the request, so the
            // response shows the state actually in effect.
            return Ok(new Entities.GrandMaster(_runtimeContentProvider.GrandMaster));
        }
    }
}
