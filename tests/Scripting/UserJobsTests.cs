using System.Threading;
using Autofac;
using Torverex.Base;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Xunit;

namespace Torverex.Tests.Scripting
{
  /// <summary>
  /// The program's background jobs as the base modules register them: the factory builds the
  /// jobs that scripts and the REST API start, the user jobs run them and keep their status.
  /// </summary>
  public class UserJobsTests : IDisposable
  {
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "torverex-user-jobs-" + Guid.NewGuid().ToString("N"));
    private readonly IContainer _container;

    public UserJobsTests()
    {
      Directory.CreateDirectory(_directory);
      var builder = new ContainerBuilder();
      builder.RegisterAssemblyModules(typeof(IoC).Assembly);
      builder.RegisterInstance(StandIn<IMediaLibraryProvider>.Create());
      _container = builder.Build();
    }

    public void Dispose()
    {
      _container.Dispose();
      Directory.Delete(_directory, true);
    }

    [Fact]
    public void AFileDownloadJobCopiesTheSourceAndIsReportedAsSucceeded()
    {
      string source = Path.Combine(_directory, "show.bin");
      File.WriteAllBytes(source, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
      string destination = Path.Combine(_directory, "storage", "show copy.bin");
      var done = new ManualResetEventSlim();
      var progress = new List<double>();

      var job = (IFileDownloadJob)_container.Resolve<IUserJobFactory>().GetFileDownloadJob(new Uri(source), destination, UserJobCreatorInternal.Api);
      job.OnProgressChanged((j, p) => progress.Add(p));
      job.OnCompleted(j => done.Set());
      job.Start();

      Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(destination));
      Assert.Equal(UserJobStatus.Success, job.Status);
      Assert.Equal(1.0, progress.Last());
      Assert.True(_container.Resolve<IUserJobs>().GetJobStatus(job.JobId, out IUserJobStatus status));
      Assert.Equal(UserJobTypeInternal.FileDownload, status.Type);
      Assert.Equal(UserJobStatusInternal.Success, status.Status);
    }

    [Fact]
    public void AScriptJobReturnsItsResultOrReportsItsFailure()
    {
      var factory = _container.Resolve<IUserJobFactory>();
      var completed = new ManualResetEventSlim();
      var failed = new ManualResetEventSlim();
      string failure = null;

      IUserDefinedJob good = factory.GetUserDefinedJob(token => 42, UserJobCreatorInternal.Script);
      good.OnCompleted(j => completed.Set());
      IUserDefinedJob bad = factory.GetUserDefinedJob(token => throw new InvalidOperationException("no light"), UserJobCreatorInternal.Script);
      bad.OnFailed((j, message) => { failure = message; failed.Set(); });
      good.Start();
      bad.Start();

      Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
      Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal(42, good.Result);
      Assert.Equal("no light", failure);
      Assert.Equal(UserJobStatus.Error, bad.Status);
      Assert.NotEqual(good.JobId, bad.JobId);
    }

    [Fact]
    public void CancelingARunningJobEndsItAsCancelled()
    {
      var started = new ManualResetEventSlim();
      var cancelled = new ManualResetEventSlim();
      IUserDefinedJob job = _container.Resolve<IUserJobFactory>().GetUserDefinedJob(token =>
      {
        started.Set();
        token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
        token.ThrowIfCancellationRequested();
        return null;
      }, UserJobCreatorInternal.Script);
      job.OnCancelled(j => cancelled.Set());
      job.Start();
      Assert.True(started.Wait(TimeSpan.FromSeconds(10)));

      job.Cancel();

      Assert.True(cancelled.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal(UserJobStatus.Cancelled, job.Status);
    }
  }
}
