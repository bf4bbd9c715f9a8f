using SympholightCore.Workflow.Blocks.Rdm.PersistentCommand;
using Torverex.Contracts.Internal.RdmCommand;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  public class RdmCommandTemplateLibraryManagerTests
  {
    [Fact]
    public void UnreadableFilesAreSkippedAndAFailedLoadKeepsTheLibraries()
    {
      var library = new Library { DisplayName = "Factory" };
      var reader = new Reader { Result = () => new List<IRdmCommandTemplateLibrary> { library, null } };
      var manager = new RdmCommandTemplateLibraryManager(reader);

      Assert.Empty(manager.Libraries);
      Assert.True(manager.LoadPersistentLibraries());
      Assert.Equal(new IRdmCommandTemplateLibrary[] { library }, manager.Libraries);

      reader.Result = () => throw new IOException("disk gone");
      Assert.False(manager.LoadPersistentLibraries());
      Assert.Equal(new IRdmCommandTemplateLibrary[] { library }, manager.Libraries);
    }

    private sealed class Reader : IRdmCommandTemplateLibraryReader
    {
      public Func<IList<IRdmCommandTemplateLibrary>> Result { get; set; }

      public IList<IRdmCommandTemplateLibrary> ImportTemplateLibraries() => Result();
    }

    private sealed class Library : IRdmCommandTemplateLibrary
    {
      public int Version { get; set; }
      public Guid Id { get; set; }
      public string DisplayName { get; set; }
      public IReadOnlyList<IRdmCommandTemplate> RdmCommands => new IRdmCommandTemplate[0];
      public void AddCommandTemplate(IRdmCommandTemplate commandTemplate) { }
    }
  }
}
