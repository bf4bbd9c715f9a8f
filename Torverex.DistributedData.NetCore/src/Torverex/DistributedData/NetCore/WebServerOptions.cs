using Torverex.Fundamentals.DependencyInjection;

using System.Reflection;

namespace Torverex.DistributedData.NetCore
{
   /// <summary>
   /// Settings for the built-in web server, bound from the section named in OptionBinding, which
   /// must stay equal to Position. Keys missing from configuration leave the flags false and the
   /// strings null.
   /// </summary>
   [OptionBinding("WebServer")]
   [Obfuscation(Exclude = true, ApplyToMembers = true)]
   public sealed class WebServerOptions
   {
      /// <summary>
      /// Key for binding options in appsettings.json
      /// </summary>
      public const string Position = "WebServer";

      #region Options that bind to appsettings.json

      /// <summary>
      /// Gets or sets a value indicating whether the server side web server is turned on
      /// </summary>
      public bool IsEnabled { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether Https redirection is turned on
      /// </summary>
      public bool UseHttpsRedirection { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether Let's Encrypt is turned on
      /// </summary>
      public bool UseLetsEncrypt { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether Let's Encrypt staging server should be used
      /// </summary>
      public bool UseLetsEncryptStaging { get; set; }

      /// <summary>
      /// Gets or sets the methods that are allowed by CORS (comma separated string)
      /// </summary>
      public string CorsMethods { get; set; }

      /// <summary>
      /// Gets or sets the headers that are allowed by CORS (comma separated string)
      /// </summary>
      public string CorsHeaders { get; set; }

      /// <summary>
      /// Gets or sets the origins that are allowed by CORS (comma separated string)
      /// </summary>
      public string CorsOrigins { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether authentication should be skipped when a request
      /// originates from localhost
      /// </summary>
      public bool SkipAuthenticationForLocalhost { get; set; }

      /// <summary>
      /// Gets or sets the username of the administrator to access the local server 
      /// site. If this value is set, using admin/admin to log in will not work
      /// </summary>
      public string AdminUsername { get; set; }

      /// <summary>
      /// Gets or sets the password for the administrator user to access the local server 
      /// site. If this value is set, using admin/admin to log in will not work
      /// </summary>
      public string AdminPassword { get; set; }

      #endregion
   }
}
