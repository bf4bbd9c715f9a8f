namespace Torverex.HostedService;

/// <summary>
/// Runs a child process (the local InfluxDB server on Windows) and ends it when disposed.
/// </summary>
internal sealed class Win32SubProcess : IDisposable
{
    private System.Diagnostics.Process? _process;

    /// <summary>
    /// Starts the child process.
    /// </summary>
    /// <returns>True if the process was started.</returns>
    public bool CreateSubProcess(string fileName, string arguments)
    {
        try
        {
            _process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(fileName) ?? Environment.CurrentDirectory,
            });
            return _process != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Dispose()
    {
        try
        {
            if (_process is { HasExited: false })
            {
                _process.Kill(true);
                _process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
        }
        _process?.Dispose();
        _process = null;
    }
}
