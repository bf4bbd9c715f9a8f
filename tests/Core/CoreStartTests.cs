using System;
using System.IO;
using System.Linq;
using SympholightCore.AppConfiguration;
using Torverex.Contracts.Internal;
using Xunit;

namespace Torverex.Tests.Core
{
    public class CoreStartTests
    {
        private sealed class Platform : IPlatformInformation
        {
            public SympholightHardwareBase HardwareBase { get; set; } = SympholightHardwareBase.Server;
            public string LogDirectory { get; set; }
            public string ConfigurationPath { get; set; }
        }

        private static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "coretest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void CommandLine_CreateScriptingAssembly_And_File_Are_Parsed()
        {
            var options = new CommandLineOptions();
            Assert.True(options.Parse(new[] { "show.lprj", "--CreateScriptingAssembly", "/tmp/out", "-s" }));
            Assert.Equal("/tmp/out", options.CreateScriptingAssembly);
            Assert.True(options.Silent);
            Assert.Equal("show.lprj", options.Items.Single());
        }

        [Fact]
        public void CommandLine_Unknown_Option_Is_An_Error_But_Help_Is_Not()
        {
            var options = new CommandLineOptions();
            Assert.False(options.Parse(new[] { "--NoSuchOption" }, TextWriter.Null));
            Assert.True(options.LastParserState.Errors.Count > 0);

            var help = new CommandLineOptions();
            Assert.False(help.Parse(new[] { "--help" }, TextWriter.Null));
            Assert.Empty(help.LastParserState.Errors);
        }

        [Fact]
        public void CoreSettings_Saved_To_ConfigurationPath_Are_Loaded_By_Builder()
        {
            string root = NewRoot();
            try
            {
                var pathHelper = new PathHelper(root, root, root);
                var platform = new Platform
                               {
                                   LogDirectory = Path.Combine(root, "Logs"),
                                   ConfigurationPath = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CoreSettings.xml")
                               };

                // First start: no file, defaults and the user storage under the data root.
                var first = new SympholightConfiguration();
                new SympholightConfigurationBuilder(pathHelper, first, platform).Build();
                Assert.Equal(Path.Combine(root, "userstorage"), first.UserStorageDirectory);
                Assert.True(Directory.Exists(platform.LogDirectory));

                first.AutoSaveInterval = 5;
                first.Name = "Test core";
                first.ArtNetIpAllowList.Add("10.0.0.1");
                Directory.CreateDirectory(Path.GetDirectoryName(platform.ConfigurationPath));
                using (var fs = File.Create(platform.ConfigurationPath))
                {
                    first.SaveToXml(fs);
                }

                var second = new SympholightConfiguration();
                var built = new SympholightConfigurationBuilder(pathHelper, second, platform).Build();
                Assert.Same(second, built);
                Assert.Equal(5, second.AutoSaveInterval);
                Assert.Equal("Test core", second.Name);
                Assert.Equal(new[] { "10.0.0.1" }, second.ArtNetIpAllowList);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CoreSettings_Of_An_Older_Version_Are_Taken_Over()
        {
            string root = NewRoot();
            try
            {
                var pathHelper = new PathHelper(root, root, root);
                var old = new SympholightConfiguration { WebserverPort = 9999 };
                Directory.CreateDirectory(Path.Combine(root, "0.1"));
                using (var fs = File.Create(Path.Combine(root, "0.1", "CoreSettings.xml")))
                {
                    old.SaveToXml(fs);
                }

                var configuration = new SympholightConfiguration();
                new SympholightConfigurationBuilder(pathHelper, configuration, new Platform { LogDirectory = Path.Combine(root, "Logs") }).Build();
                Assert.Equal(9999, configuration.WebserverPort);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SymplCoreS_First_Start_Gets_Controller_Defaults()
        {
            string root = NewRoot();
            try
            {
                var pathHelper = new PathHelper(root, root, root);
                var configuration = new SympholightConfiguration();
                new SympholightConfigurationBuilder(pathHelper, configuration, new Platform { HardwareBase = SympholightHardwareBase.SymplCoreS, LogDirectory = Path.Combine(root, "Logs") }).Build();
                Assert.Equal(80, configuration.WebserverPort);
                Assert.True(configuration.IsAutoRestoreProjectEnabled);
                Assert.Equal("Lumaro SYMPL Core S", configuration.Name);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
