/*
 * Holds the OpenApi configuration section: whether API documentation is served, its title, and the
 * path of the XML documentation file.
 */
using System.Reflection;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.HostedService {
  [OptionBinding("OpenApi")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public sealed class OpenApiOptions {
		public const string Position = "OpenApi";

    public bool IsEnabled { get; set; }

    public string Title { get; set; }

    public string XmlDocumentationFile { get; set; }
  }
}
