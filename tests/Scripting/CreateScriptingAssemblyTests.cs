using SympholightCore.AppConfiguration;
using SympholightCore.Scripting.Management;
using SympholightCore.Scripting.Model;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Scripting
{
  /// <summary>
  /// <c>--CreateScriptingAssembly &lt;dir&gt;</c>: the script manager, asked by the core before the start goes on,
  /// writes the scripting assembly and its documentation into the directory and stops the instance.
  /// </summary>
  public class CreateScriptingAssemblyTests
  {
    private static RuntimeControlResult Run(string directory, out int returnCode)
    {
      var options = new CommandLineOptions { CreateScriptingAssembly = directory };
      IRuntimeControl manager = new ScriptManager(new ScriptModel(), new RuntimeContent(), new DesignTimeContent("Show"), options);
      return manager.PerformRuntimeRelevantAction(out returnCode);
    }

    [Fact]
    public void TheAssemblyIsWrittenIntoTheGivenDirectoryAndTheInstanceStops()
    {
      string directory = Path.Combine(Path.GetTempPath(), "CreateScriptingAssemblyTests_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(directory);
      try
      {
        Assert.Equal(RuntimeControlResult.StopInstance, Run(directory, out int returnCode));

        Assert.Equal(0, returnCode);
        Assert.True(new FileInfo(Path.Combine(directory, "SympholightScripting.dll")).Length > 0);
        Assert.Contains("Scripting.ContentObjectAccessor", File.ReadAllText(Path.Combine(directory, "SympholightScripting.xml")));
      }
      finally
      {
        try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
      }
    }

    [Fact]
    public void AMissingDirectoryStopsTheInstanceWithAnError()
    {
      string directory = Path.Combine(Path.GetTempPath(), "CreateScriptingAssemblyTests_" + Guid.NewGuid().ToString("N"));

      Assert.Equal(RuntimeControlResult.StopInstance, Run(directory, out int returnCode));

      Assert.Equal(1, returnCode);
      Assert.False(Directory.Exists(directory));
    }
  }
}
