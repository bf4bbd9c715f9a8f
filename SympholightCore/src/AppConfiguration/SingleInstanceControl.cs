using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Torverex.Base.SingleInstance;
using Torverex.Contracts.Internal.Common;
using log4net;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// Lets one instance run per key: the first instance holds a named mutex and listens on a named
    /// pipe of the same key; a later instance sends its command line arguments (each one quoted,
    /// files as full paths) through the pipe and does not register. The running instance raises
    /// <see cref="NewCommandArgsReady"/> with the text it received.
    /// </summary>
    public sealed class SingleInstanceControl : ISingleInstanceControl, IDisposable
    {
        private const int ConnectTimeout = 2000;

        private readonly ILog _log = LogManager.GetLogger("Log", "SingleInstanceControl");
        private Mutex _mutex;
        private string _key;
        private Thread _listenThread;
        private volatile bool _isListening;

        /// <summary>
        /// Raised on a pipe thread with the arguments another instance handed over.
        /// </summary>
        public event EventHandler<ValueEventArgs<string>> NewCommandArgsReady;

        public bool RegisterInstance(string key, string[] commandLineArgs)
        {
            key = GetSafeKey(key);
            bool createdNew;
            var mutex = new Mutex(true, "Sympholight_" + key, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                SendArguments(key, commandLineArgs ?? new string[0]);
                return false;
            }

            _mutex = mutex;
            _key = key;
            _isListening = true;
            _listenThread = new Thread(Listen) { Name = "SingleInstanceControl", IsBackground = true };
            _listenThread.Start();
            return true;
        }

        public bool IsAnotherInstanceRunning(string key)
        {
            key = GetSafeKey(key);
            if (key == _key)
            {
                return false;
            }

            bool createdNew;
            using (var mutex = new Mutex(false, "Sympholight_" + key, out createdNew))
            {
                if (!mutex.WaitOne(0))
                {
                    return true;
                }
                mutex.ReleaseMutex();
                return false;
            }
        }

        public void UnregisterInstance()
        {
            _isListening = false;
            if (_key != null)
            {
                // Wakes the listening thread, which then ends.
                try
                {
                    using (var client = new NamedPipeClientStream(".", "Sympholight_" + _key, PipeDirection.Out))
                    {
                        client.Connect(ConnectTimeout);
                    }
                }
                catch (Exception)
                {
                    // The listener has already gone.
                }
                _listenThread?.Join(ConnectTimeout);
                _key = null;
            }
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }

        public void Dispose()
        {
            UnregisterInstance();
        }

        private void Listen()
        {
            while (_isListening)
            {
                try
                {
                    using (var server = new NamedPipeServerStream("Sympholight_" + _key, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                        {
                            string args = reader.ReadToEnd();
                            if (_isListening && !string.IsNullOrEmpty(args))
                            {
                                NewCommandArgsReady?.Invoke(this, new ValueEventArgs<string>(args));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("Receiving the command line of another instance failed: " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private void SendArguments(string key, string[] commandLineArgs)
        {
            string args = string.Join(" ", commandLineArgs.Select(a => "\"" + (File.Exists(a) ? Path.GetFullPath(a) : a) + "\""));
            try
            {
                using (var client = new NamedPipeClientStream(".", "Sympholight_" + key, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeout);
                    byte[] data = Encoding.UTF8.GetBytes(args);
                    client.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                _log.Warn("The command line could not be handed to the running instance: " + ex.Message);
            }
        }

        private static string GetSafeKey(string key)
        {
            var builder = new StringBuilder();
            foreach (char c in key ?? "Sympholight")
            {
                builder.Append(char.IsLetterOrDigit(c) ? c : '_');
            }
            return builder.ToString();
        }
    }
}
