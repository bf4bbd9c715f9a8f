/*
 * Request body for exchanging a video, bound from lower-case JSON names. Only medialibraryid is
 * required. Every optional value stays null when omitted, so callers can tell "not sent" apart
 * from a real value.
 */
using Newtonsoft.Json;

using Torverex.Contracts.Content;
using Torverex.Contracts.UserAccess;

using System.ComponentModel.DataAnnotations;
using System;

namespace SympholightWebApi.Entities
{
    public class ExchangeVideoArguments
    {
     [Required]
      [JsonProperty(PropertyName = "medialibraryid")]
      public Guid MediaLibraryId { get; set; }


      [JsonProperty(PropertyName = "blacklevel")]
        public double? BlackLevel { get; set; } = null;

        /// <summary>
        /// Null means repeat was not given, which differs from an explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "repeat")]
        public bool? Repeat { get; set; } = null;

        [JsonProperty(PropertyName = "framerate")]
        public double? FrameRate { get; set; } = null;

        [JsonProperty(PropertyName = "aspectratio")]
        public AspectRatioMode? AspectRatioMode { get; set; } = null;
    }
}
