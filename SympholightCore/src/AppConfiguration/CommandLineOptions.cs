/*
 * Declares the application's command-line options and parses them into this same instance with
 * CommandLineParser. Parse stores the parser result and a fresh error list, and GetUsage reads
 * both to list the options and append an error section. GetUsage therefore shows options and
 * errors only after Parse has run. On a failed parse or a help or version request, Parse writes
 * the usage text and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// Positional argument; Max = 1 allows at most one filename.
        /// </summary>
        [Value(0, MetaName = "filename", Max = 1)]
        public IList<string> Items { get; set; } = new List<string>();

        /// <summary>
        /// The errors of the last <see cref="Parse"/>; a help request is not counted as an error.
        /// </summary>
        public ParserState LastParserState { get; set; }

        /// <summary>
        /// Kept from the last Parse so GetUsage can list the options and render the parse errors.
        /// </summary>
        private ParserResult<CommandLineOptions> _lastResult;

        /// <summary>
        /// Fills this instance from the command line (CommandLineParser 2.x). On errors or a help
        /// request the usage text is written to the error output and false is returned.
        /// </summary>
        public bool Parse(string[] args, TextWriter helpWriter = null)
        {
            // HelpWriter is null so the library prints nothing itself; Parse writes the usage text
            // instead.
            using (var parser = new Parser(settings => settings.HelpWriter = null))
            {
                // The factory returns this, so parsed values land in the current instance. A null
                // args is treated as no arguments.
                _lastResult = parser.ParseArguments(() => this, args ?? new string[0]);
            }

            // A new state on each call keeps errors from earlier parses from piling up.
            LastParserState = new ParserState();
            var notParsed = _lastResult as NotParsed<CommandLineOptions>;
            // A successful parse returns true and writes no usage text.
            if (notParsed == null)
            {
                return true;
            }

            // Help and version requests are left out of Errors. They still return false and print
            // usage, but GetUsage then adds no error section.
            foreach (Error error in notParsed.Errors.Where(e => e.Tag != ErrorType.HelpRequestedError && e.Tag != ErrorType.HelpVerbRequestedError && e.Tag != ErrorType.VersionRequestedError))
            {
                LastParserState.Errors.Add(error);
            }
            (helpWriter ?? Console.Error).WriteLine(GetUsage());
            return false;
        }

        public string GetUsage()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var help = new HelpText
                       {
                           Heading = new HeadingInfo("Sympholight", $"v{version.Major}.{version.Minor}.{version.Build}"),
                           Copyright = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty,
                           AddDashesToOption = true
                       };

            help.AddPreOptionsLine(Environment.NewLine + "Usage: " + Assembly.GetExecutingAssembly().GetName().Name + " [filename] [options]");
            if (_lastResult != null)
            {
                help.AddOptions(_lastResult);
            }
            // Before any Parse, LastParserState is null, the lifted comparison is false, and no
            // errors are added.
            if (LastParserState?.Errors.Count > 0)
            {
                // Renders the recorded parse errors with the library's default sentences, indented
                // by 2.
                var errors = HelpText.RenderParsingErrorsText(_lastResult, SentenceBuilder.Create().FormatError, SentenceBuilder.Create().FormatMutuallyExclusiveSetErrors, 2);
                if (!string.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "ERROR(S):");
                    help.AddPreOptionsLine(errors);
                }
            }


            // HelpText converts implicitly to its rendered string.
            return help;
        }

        /// <summary>
        /// Errors recorded by the last parse.
        /// </summary>
        public class ParserState
        {
            /// <summary>
            /// Filled by Parse with every error except help and version requests.
            /// </summary>
            public IList<Error> Errors { get; } = new List<Error>();
        }
    }
}
