/*
 * Request body for exchanging a medium. Newtonsoft binds the lower-case JSON names; medialibraryid
 * is required, while blacklevel and aspectratio stay null when omitted.
 */
using Newtonsoft.Json;
using Torverex.Contracts.Content;
using System;
using System.ComponentModel.DataAnnotations;

namespace SympholightWebApi.Entities
{
   public class ExchangeMediumArguments
   {
      [Required]
      [JsonProperty(PropertyName = "medialibraryid")]
      public Guid MediaLibraryId { get; set; }

      [JsonProperty(PropertyName = "blacklevel")]
      public double? BlackLevel { get; set; } = null;

      [JsonProperty(PropertyName = "aspectratio")]
      public AspectRatioMode? AspectRatioMode { get; set; } = null;
   }
}
