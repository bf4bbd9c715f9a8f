using SympholightCore.AppConfiguration;
using SympholightCore.Scripting.Management;
using SympholightCore.Scripting.Model;
using Torverex.Base;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Scripting
{
  /// <summary>
  /// A user script as the core runs it: 037's script manager compiles the show's scripts (with the
  /// platform's list of scripting assemblies from the core's resources) and the compiled class calls the
  /// <c>torverex</c> entry class, whose licence check answers unlicensed.
  /// </summary>
  [Collection("IoC")]
  public class ScriptCompileTests
  {
    private const string ProbeCode =
      "using System;\n" +
      "using Torverex.Sympholight.Scripting.Api;\n" +
      "namespace UserScripts\n" +
      "{\n" +
      "  public static class Probe\n" +
      "  {\n" +
      "    public static string Run()\n" +
      "    {\n" +
      "      string sequences;\n" +
      "      try { sequences = torverex.Sequences.Count.ToString(); }\n" +
      "      catch (AccessViolationException e) { sequences = e.Message; }\n" +
      "      return torverex.Configuration.UserStorageDirectory + \"|\" + sequences;\n" +
      "    }\n" +
      "  }\n" +
      "}\n";

    [Fact]
    public void AShowScriptIsCompiledByTheScriptManagerAndMeetsTheLicenceCheckUnlicensed()
    {
      ScriptHostFixture host = ScriptHostFixture.Shared;
      try
      {
        var scripts = new ScriptModel();
        var manager = new ScriptManager(scripts, new RuntimeContent(), new DesignTimeContent("Show"), new CommandLineOptions());
        var messages = new List<string>();
        manager.CompileMessage += (s, e) => messages.Add(e.MessageText);
        var script = new Script(Guid.NewGuid(), "Probe", ProbeCode);
        scripts.AddScript(script);

        manager.Compile(script, false);

        Assert.True(scripts.ShowScriptsAssembly != null, string.Join(Environment.NewLine, messages));
        Assert.Contains("UserScripts.Probe", scripts.GetExecutableScriptClasses());
        Assert.Equal(script.Id, scripts.ShowScriptIdPerClass["UserScripts.Probe"]);
        object result = scripts.ShowScriptsAssembly.GetType("UserScripts.Probe").GetMethod("Run").Invoke(null, null);
        Assert.Equal(host.UserStorageDirectory + "|You have not the required permissions for this class: Sequences", result);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
