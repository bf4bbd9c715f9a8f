using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Torverex.Sympholight.Engine.Management.Database
{
    /// <summary>
    /// Plays the part of the Windows Redis service where there is no service control manager: runs
    /// the system's redis-server (Debian package redis-server) as a child process with the
    /// configuration that <see cref="RedisManagement"/> writes. The process is left running when this
    /// instance is disposed, as a service would be.
    /// </summary>
    internal class RedisServerProcess : IDisposable
    {
        private static readonly string[] ServerPaths = { "/usr/bin/redis-server", "/usr/local/bin/redis-server" };

        private readonly string _serverPath;

        private readonly string _configurationFile;

        private Process? _process;

        private RedisServerProcess(string serverPath, string configurationFile)
        {
            _serverPath = serverPath;
            _configurationFile = configurationFile;
        }

        /// <summary>
        /// Returns null when no redis-server is installed, so that the caller reports NotInstalled.
        /// </summary>
        public static RedisServerProcess? Find(string configurationFile)
        {
            string? serverPath = ServerPaths.FirstOrDefault(File.Exists);
            return serverPath is null ? null : new RedisServerProcess(serverPath, configurationFile);
        }

        public bool IsRunning => _process is not null && !_process.HasExited;

        /// <summary>
        /// Starts the server and waits up to <paramref name="timeout"/> until it accepts connections
        /// on the port of its configuration file; throws System.ServiceProcess.TimeoutException
        /// otherwise, as the service's WaitForStatus does.
        /// </summary>
        public void Start(TimeSpan timeout)
        {
            if (!IsRunning)
            {
                _process?.Dispose();
                _process = Process.Start(new ProcessStartInfo(_serverPath, new[] { _configurationFile })
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Path.GetDirectoryName(_configurationFile) ?? "/"
                });
                _process!.OutputDataReceived += (sender, e) => { };
                _process.ErrorDataReceived += (sender, e) => { };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            int port = ReadPort();
            DateTime end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end && IsRunning)
            {
                if (CanConnect(port))
                {
                    return;
                }

                Thread.Sleep(50);
            }

            throw new System.ServiceProcess.TimeoutException("redis-server did not start: " + _configurationFile);
        }

        public void Stop(TimeSpan timeout)
        {
            if (IsRunning)
            {
                _process!.Kill();
                if (!_process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    throw new System.ServiceProcess.TimeoutException("redis-server did not stop.");
                }
            }
        }

        public void Dispose()
        {
            _process?.Dispose();
        }

        /// <summary>
        /// The last "port" line of the configuration file wins, as in Redis; 6379 without one.
        /// </summary>
        private int ReadPort()
        {
            int port = 6379;
            foreach (string line in File.ReadLines(_configurationFile))
            {
                string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0] == "port" && int.TryParse(parts[1], out int value))
                {
                    port = value;
                }
            }

            return port;
        }

        private static bool CanConnect(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
