/*
 * Lists content effects and swaps the media that an effect shows. The listing endpoints read
 * effects from the design-time provider and hand them to the layout provider, which adds layout
 * and group names before they are returned. The exchange endpoints check their input in a fixed
 * order: zero ids, then effect existence, then media library existence, then black level. They
 * then pass the work to the media content exchanger, which also serves the apply and reset
 * endpoints. The controller keeps no state between requests; all four fields are injected
 * services.
 */
using License.Attributes;
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Providers;
using Torverex.License.Contracts.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.Properties;
using SympholightWebApi.ResponseCodes;
using System;
using System.Linq;
using System.Net;

namespace SympholightWebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    [RestLicense(LicenseOptions.Content)]
    public class ContentManagementController : ControllerBase
    {
        /// <summary>
        /// Source of the effect list, used both for the listings and for the effect id checks
        /// before an exchange.
        /// </summary>
        private readonly IDesignTimeContentProvider _designTimeContentProvider;
        /// <summary>
        /// Adds layout and group names to effect lists before they leave the controller.
        /// </summary>
        private readonly ILayoutContentProvider _layoutContentProvider;
        /// <summary>
        /// Does the actual media exchange, apply and reset; this controller only validates input
        /// and forwards.
        /// </summary>
        private readonly IMediaContentExchanger _mediaContentExchanger;
        /// <summary>
        /// Its Items are searched to confirm that the requested media library id exists.
        /// </summary>
        private readonly IMediaLibraryProvider _mediaLibrary;

        public ContentManagementController(IDesignTimeContentProvider designTimeContentProvider,
            ILayoutContentProvider layoutContentProvider,
            IMediaContentExchanger contentExchanger,
            IMediaLibraryProvider mediaLibrary)
        {
            // Each dependency is checked here, so the actions never need their own null checks.
            _mediaLibrary = mediaLibrary ?? throw new ArgumentNullException(nameof(mediaLibrary));
            _layoutContentProvider = layoutContentProvider ?? throw new ArgumentNullException(nameof(layoutContentProvider));
            _designTimeContentProvider = designTimeContentProvider ?? throw new ArgumentNullException(nameof(designTimeContentProvider));
            _mediaContentExchanger = contentExchanger ?? throw new ArgumentNullException(nameof(contentExchanger));
        }


        /// <summary>
        /// Applies the content changes.
        /// </summary>
        /// <returns>
        /// 200 on Success
        /// </returns>
        [HttpPost, Route("effects/apply")]
        [SwaggerDefaultResponse]
        public IActionResult ApplyContentChanges()
        {
            // Hands the apply step entirely to the exchanger and answers 200 with no body.
            _mediaContentExchanger.Apply();

            return Ok();
        }

        /// <summary>
        ///     Gets the effects.
        /// </summary>
        /// <returns>
        /// The Effects
        /// </returns>
        [HttpGet, Route("effects")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEffect[]))]
        public ActionResult<IEffect[]> GetEffects()
        {
            var effects = _designTimeContentProvider.GetEffects();

            // The return value is not used, so layout and group names reach the client only
            // through the effect objects passed in.
            _layoutContentProvider.SetLayoutAndGroupName(effects);

            return Ok(effects);
        }

        /// <summary>
        ///     Gets all video effects.
        /// </summary>
        /// <returns>
        /// VideoEffects
        /// </returns>
        [HttpGet, Route("effects/video")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEffect[]))]
        public ActionResult<IEffect[]> GetVideoEffects()
        {
            // Same flow as GetEffects, limited to effects of the IVideoEffect type.
            var effects = _designTimeContentProvider.GetEffects<IVideoEffect>();
            _layoutContentProvider.SetLayoutAndGroupName(effects);
            return Ok(effects);
        }


        /// <summary>
        ///     Gets all image effects.
        /// </summary>
        /// <returns>
        /// ImageEffects
        /// </returns>
        [HttpGet, Route("effects/image")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEffect[]))]
        public ActionResult<IEffect[]> GetImageEffects()
        {
            // Same flow as GetEffects, limited to effects of the IImageEffect type.
            var effects = _designTimeContentProvider.GetEffects<IImageEffect>();
            _layoutContentProvider.SetLayoutAndGroupName(effects);
            return Ok(effects);
        }

        /// <summary>
        /// Resets the content changes.
        /// </summary>
        /// <returns>
        /// 200 on Success
        /// </returns>
        [HttpPost, Route("effects/reset")]
        [SwaggerDefaultResponse]
        public IActionResult ResetContentChanges()
        {
            // Hands the reset step to the exchanger and answers 200 with no body.
            _mediaContentExchanger.Reset();

            return Ok();
        }

        /// <summary>
        /// Exchange a piece of media-content with another one from the media library
        /// </summary>
        [HttpPut, Route("effects/{effectid}/exchange")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Invalid client request, malformed id or black level out of range.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the effect id or the media library id is not found.")]
        public IActionResult ExchangeMediaContent(Guid effectid, [FromBody] ExchangeMediumArguments arguments)
        {
            // Guid.Empty for either id counts as malformed and gets a 400 before any lookup.
            if (effectid == Guid.Empty || arguments.MediaLibraryId == Guid.Empty)
            {
                return new ApiBadRequest(Resources.MalformedGuid);
            }

            // Searches the full, unfiltered effect list, so an effect of any media type passes
            // this check; a type mismatch shows up only when the exchanger throws.
            bool effectIdExists = _designTimeContentProvider.GetEffects().Any(x => x.Id == effectid);
            if (!effectIdExists)
            {
                return new ApiNotFound(string.Format(Resources.EffectNotFound, effectid));
            }

            bool mediaLibraryIdExists = _mediaLibrary.Items.Any(x => x.Id == arguments.MediaLibraryId);
            // The order of checks decides which error the caller sees. With an unknown effect id
            // and a black level of 150, the reply is 404 for the effect, not 400 for the black
            // level.
            if (!mediaLibraryIdExists)
            {
                return new ApiNotFound(string.Format(Resources.MediumNotFound, arguments.MediaLibraryId));
            }
            // The bounds are inclusive and the value is optional: 0 and 100 pass, -1 and 101 give
            // a 400, and null is passed on to the exchanger unchanged.
            if (arguments.BlackLevel.HasValue && (arguments.BlackLevel.Value < 0 || arguments.BlackLevel.Value > 100))
            {
                return new ApiBadRequest(string.Format(Resources.BlackLevelOutOfRange, arguments.BlackLevel.Value));
            }

            // Any exception from the exchanger becomes a 400 with the wrong-media-type message
            // naming both ids, whatever the real cause was.
            try
            {
                _mediaContentExchanger.ExchangeMedium(effectid, arguments.MediaLibraryId, arguments.BlackLevel, arguments.AspectRatioMode);
            }
            catch (Exception)
            {
                return new ApiBadRequest(string.Format(Resources.WrongEffectMediaType, effectid, arguments.MediaLibraryId));
            }
            return Ok();
        }

        /// <summary>
        /// Exchange a piece of media-content with another one from the media library
        /// </summary>
        [HttpPut, Route("effects/image/{effectid}/exchange")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Invalid client request, malformed id or black level out of range.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the effect id or the media library id is not found.")]
        public IActionResult ExchangeImageContent(Guid effectid, [FromBody] ExchangeMediumArguments arguments)
        {
            // Runs exactly the same checks and exchange as the generic route; nothing specific to
            // images is checked before the exchanger is called.
            return ExchangeMediaContent(effectid, arguments);
        }

        /// <summary>
        /// Exchange a piece of media-content with another one from the media library
        /// </summary>
        [HttpPut, Route("effects/video/{effectid}/exchange")]
        [SwaggerDefaultResponse]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Invalid client request, malformed id or value out of range.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ApiResponse), Description = "Returned if the effect id or the media library id is not found.")]
        public IActionResult ExchangeVideoContent(Guid effectid, [FromBody] ExchangeVideoArguments arguments)
        {
            // Repeats the generic checks in the same order. Repeat, FrameRate and AspectRatioMode
            // are not checked here and go straight to ExchangeVideo.
            if (effectid == Guid.Empty || arguments.MediaLibraryId == Guid.Empty)
            {
                return new ApiBadRequest(Resources.MalformedGuid);
            }

            bool effectIdExists = _designTimeContentProvider.GetEffects().Any(x => x.Id == effectid);
            if (!effectIdExists)
            {
                return new ApiNotFound(string.Format(Resources.EffectNotFound, effectid));
            }

            bool mediaLibraryIdExists = _mediaLibrary.Items.Any(x => x.Id == arguments.MediaLibraryId);
            if (!mediaLibraryIdExists)
            {
                return new ApiNotFound(string.Format(Resources.MediumNotFound, arguments.MediaLibraryId));
            }
            if (arguments.BlackLevel.HasValue && (arguments.BlackLevel.Value < 0 || arguments.BlackLevel.Value > 100))
            {
                return new ApiBadRequest(string.Format(Resources.BlackLevelOutOfRange, arguments.BlackLevel.Value));
            }

            try
            {
                // Any exception from this call is reported as the same wrong-media-type 400 as in
                // ExchangeMediaContent.
                _mediaContentExchanger.ExchangeVideo(effectid, arguments.MediaLibraryId, arguments.BlackLevel, arguments.Repeat, arguments.FrameRate, arguments.AspectRatioMode);
            }
            catch (Exception)
            {
                return new ApiBadRequest(string.Format(Resources.WrongEffectMediaType, effectid, arguments.MediaLibraryId));
            }
            return Ok();
        }

    }
}
