using System;
using System.Collections.Generic;
using System.Reflection;
using CommandLine;
using CommandLine.Text;

namespace SympholightCore.AppConfiguration
{
    public class CommandLineOptions
    {
        [Option("CreateScriptingAssembly", HelpText = "Compiles only the script assembly.")]
        public string CreateScriptingAssembly { get; set; }

        [Option('s', "silent", HelpText = "Start application in silent mode.")]
        public bool Silent { get; set; }

        /// <summary>
        /// At most one free value is accepted, the file name shown in the usage line.
        /// </summary>
        [ValueList(typeof(List<string>), MaximumElements = 1)]
        public IList<string> Items { get; set; }

        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpOption('h', "help")]
        public string GetUsage()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var help = new HelpText
                       {
                           Heading = new HeadingInfo("Sympholight", $"v{version.Major}.{version.Minor}.{version.Build}"),
                           Copyright = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright,
                           AddDashesToOption = true
                       };

            help.AddPreOptionsLine(Environment.NewLine + "Usage: " + Assembly.GetExecutingAssembly().GetName().Name + " [filename] [options]");
            help.AddOptions(this);
            // The null-conditional yields false when no parser state is set, so no error section
            // is added.
            if (LastParserState?.Errors.Count > 0)
            {
                // Errors are indented by two spaces in the rendered text.
                var errors = help.RenderParsingErrorsText(this, 2);
                if (!string.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "ERROR(S):");
                    help.AddPreOptionsLine(errors);
                }
            }


            return help;
        }
    }
}
