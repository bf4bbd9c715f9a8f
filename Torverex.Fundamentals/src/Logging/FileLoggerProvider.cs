/*
 * Writes log messages from every category logger to a shared file. When FlushImmediately is set,
 * each message is written and flushed on the caller's thread under _syncObject. Otherwise messages
 * go into a bounded queue that one long-running task drains. The nested FileWriter opens the file
 * lazily, rolls it by elapsed time, size or directory change, and once a day deletes files older
 * than MaximumLogFileAge. Dispose and an emergency flush both stop the queue, wait briefly for it
 * to drain, and close the file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.Fundamentals.Logging;

[ProviderAlias("File")]
internal sealed class FileLoggerProvider : ILoggerProvider {
    /// <summary>
    /// Bounded to 1024 entries, so Add blocks callers while the queue is full until the consumer
    /// catches up.
    /// </summary>
    private readonly BlockingCollection<string> _entryQueue = new(1024);
    private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();
    private readonly FileWriter _fileWriter;
    /// <summary>
    /// Serializes immediate writes with disposal of the writer and queue.
    /// </summary>
    private readonly object _syncObject = new object();
    private readonly IDisposable? _optionsReloadToken;
    private readonly Task _processQueueTask;

    public FileLoggerProvider(IOptionsMonitor<FileLoggerOptions> options) {
        var reloadToken = options.OnChange(ReloadLoggerOptions);
        FileLoggerOptions loggerOptions = options.CurrentValue;
        _optionsReloadToken = reloadToken;
        Options = loggerOptions;

        _fileWriter = new FileWriter(this);

        // Passing this as state selects the static ProcessQueue(object) overload. LongRunning asks
        // for a dedicated thread, since the loop blocks for the provider's lifetime.
        _processQueueTask = Task.Factory.StartNew(
            ProcessQueue,
            this,
            TaskCreationOptions.LongRunning);

        // Subscribes to the static event so TriggerEmergencyFlush shuts down every provider built
        // through this constructor.
        FileLoggerOptions.EmergencyFlush += HandleEmergencyFlush;
    }

    /// <summary>
    /// This constructor has no options reload and does not subscribe to EmergencyFlush.
    /// </summary>
    public FileLoggerProvider(FileLoggerOptions options) {
        Options       = options;
        _fileWriter   = new FileWriter(this);
        _processQueueTask = Task.Factory.StartNew(
            ProcessQueue,
            this,
            TaskCreationOptions.LongRunning);
    }

    public FileLoggerOptions Options {
        get;
        private set;
    }

    public ILogger CreateLogger(string categoryName) {
        // One logger per category name; later calls with the same name return the cached instance.
        return _loggers.GetOrAdd(categoryName, name => new FileLogger(name, this));
    }

    private bool _isDisposed;

    public void Dispose() {
        if (_isDisposed)
            return;

        _isDisposed = true;

        _optionsReloadToken?.Dispose();
        // Ends GetConsumingEnumerable once the remaining entries are taken, which lets the
        // processing task finish.
        _entryQueue.CompleteAdding();

        try {
            // Waits at most 1.5 s for the queue to drain; on timeout, Wait returns false and
            // disposal continues anyway.
            _processQueueTask.Wait(1500);
        }
        catch (TaskCanceledException) {
        }
        catch (AggregateException ex) when (ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException) {
        }

        _loggers.Clear();

        lock (_syncObject) {
            _fileWriter.Dispose();
            _entryQueue.Dispose();
        }
    }

    internal void WriteEntry(string message) {
        if (_isDisposed)
            return;

        // The immediate path bypasses the queue entirely.
        if (Options.FlushImmediately) {
            lock (_syncObject) {
                _fileWriter.WriteMessage(message, flush: true);
            }
        }
        else if (!_entryQueue.IsAddingCompleted) {
            try {
                // If CompleteAdding happens between the check and Add, Add throws
                // InvalidOperationException and the message is dropped.
                _entryQueue.Add(message);
            }
            catch (InvalidOperationException) {
            }
        }
    }

    private void ReloadLoggerOptions(FileLoggerOptions options) {
        // A null options value is replaced with defaults before the writer rereads them.
        Options = options ?? new FileLoggerOptions();
        _fileWriter.ReloadOptions();
    }

    private void ProcessQueue() {
        foreach (string message in _entryQueue.GetConsumingEnumerable()) {
            try {
                // Flushes only when the queue is empty, so a burst of 50 messages is written with
                // one flush after the last.
                _fileWriter.WriteMessage(message, _entryQueue.Count == 0);
            }
            catch (Exception) {
            }
        }
    }

    private static void ProcessQueue(object? state) {
        ((FileLoggerProvider)state!).ProcessQueue();
    }

    /// <summary>
    /// If already disposed, this only waits for the task to finish; otherwise it performs the same
    /// shutdown as Dispose.
    /// </summary>
    private void HandleEmergencyFlush(object? sender, EventArgs e) {
        if (_isDisposed) {
            try {
                _processQueueTask.Wait(1500);
            }
            // ignored
            catch (Exception) {
            }

            return;
        }

        _isDisposed = true;

        _optionsReloadToken?.Dispose();
        _entryQueue.CompleteAdding();

        try {
            _processQueueTask.Wait(1500);
        }
        catch (TaskCanceledException) {
        }
        catch (AggregateException ex) when (ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException) {
        }

        _loggers.Clear();

        lock (_syncObject) {
            _fileWriter.Dispose();
            _entryQueue.Dispose();
        }
    }

    private sealed class FileWriter : IDisposable {
        private readonly FileLoggerProvider _fileLoggerProvider;
        private string? _currentLogDirectory;
        private Func<string?, string> _fileNameFormatter = null!;
        private bool _forceNewLogFile;
        private string? _lastLogFileName;
        private FileStream? _logFileStream;
        private TextWriter? _logFileWriter;
        private bool _openFailed;
        /// <summary>
        /// Starts at yesterday so the first CleanupOldLogfiles call actually runs.
        /// </summary>
        private DateTime _lastCleanDate = DateTime.Today.AddDays(-1);
        /// <summary>
        /// MinValue until a file opens successfully; the rolling check measures from here.
        /// </summary>
        private DateTime _logFileStart = DateTime.MinValue;

        public FileWriter(FileLoggerProvider fileLoggerProvider) {
            _fileLoggerProvider = fileLoggerProvider;

            // ReloadOptions must run first, since it sets the directory that cleanup scans.
            ReloadOptions();
            CleanupOldLogfiles();
        }

        public void Dispose() {
            // Closing flushes what is still buffered; a write that fails there (disk full) is
            // dropped like the failed writes before it, so disposing never throws.
            try {
                _logFileWriter?.Dispose();
                _logFileStream?.Dispose();
            }
            catch (Exception) {
            }
        }

        public void ReloadOptions() {
            // The default name has one-second resolution, e.g. Log_2000-01-31_13-05-09.log, and
            // ignores the previous name.
            _fileNameFormatter = _fileLoggerProvider.Options.FileNameFormatter ??
                                 (_ => $"Log_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log");

            // A directory change clears the failure flag and forces a new file on the next write.
            if (_currentLogDirectory != _fileLoggerProvider.Options.LogDirectory) {
                _currentLogDirectory = _fileLoggerProvider.Options.LogDirectory;
                _openFailed = false;
                _forceNewLogFile = true;
            }
        }

        public void WriteMessage(string message, bool flush) {
            CheckAndOpenLogFile();

            TextWriter? writer = _logFileWriter;

            if (writer != null) {
                writer.Write(message);

                if (flush)
                    writer.Flush();
            }
        }

        private void CheckAndOpenLogFile() {
            CleanupOldLogfiles();

            // Opens when forced, or when no file is open and the last attempt didn't fail. After a
            // failure, the writer stays null until the directory changes or RollingTimespan passes
            // since the last successful open.
            bool openNewFile = _forceNewLogFile || (_logFileWriter == null && !_openFailed);
            _forceNewLogFile = false;

            // With the default MaxValue this never triggers. With a 1 hour span and a file opened
            // at 10:00, a write at 11:00:01 rolls over.
            if (!openNewFile && DateTime.Now - _logFileStart > _fileLoggerProvider.Options.RollingTimespan)
                openNewFile = true;

            long fileSizeLimit = _fileLoggerProvider.Options.FileSizeLimit;

            // Checked before writing, so a file can exceed the limit by the message that crosses
            // it. With a 100 000 byte limit, a file at 100 050 bytes rolls on the next write.
            if (!openNewFile && fileSizeLimit > 0 && _logFileStream != null && _logFileStream.Length > fileSizeLimit)
                openNewFile = true;

            if (openNewFile) {
                FileStream? newStream  = null;
                TextWriter? newWriter = null;

                try {
                    Directory.CreateDirectory(_currentLogDirectory!);
                    // A null name from the formatter falls back to "app.log".
                    _lastLogFileName = _fileNameFormatter(_lastLogFileName) ?? "app.log";
                    string logFile = Path.Combine(_currentLogDirectory!, _lastLogFileName);

                    // When the formatter returns the current file's name, e.g. twice within the
                    // same second, the open file is closed first so it can be reopened. With
                    // Append off, that file is then truncated.
                    if (_logFileStream?.Name == logFile) {
                        // roll over current log file
                        _logFileWriter?.Dispose();
                        _logFileStream?.Dispose();

                        _logFileWriter = null;
                        _logFileStream = null;
                    }

                    // OpenOrCreate followed by Seek or SetLength decides between append and
                    // truncate. FileShare.Read lets other processes read the file while it is
                    // written.
                    newStream = new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough);

                    if (_fileLoggerProvider.Options.Append)
                        newStream.Seek(0, SeekOrigin.End);
                    else
                        newStream.SetLength(0);

                    newWriter = new StreamWriter(newStream);

                    _logFileStart = DateTime.Now;
                }
                catch (Exception) {
                    // A failed open disposes any partial stream and leaves null writers. The swap
                    // below then closes the previous file, so output stops until a retry succeeds.
                    _openFailed = true;
                    newWriter?.Dispose();
                    newWriter = null;
                    newStream?.Dispose();
                    newStream = null;
                }

                // The new writer is installed before the old one is disposed, so the fields never
                // refer to a closed writer.
                FileStream? oldStream = _logFileStream;
                TextWriter? oldWriter = _logFileWriter;

                _logFileStream = newStream;
                _logFileWriter = newWriter;

                oldWriter?.Dispose();
                oldStream?.Dispose();
            }
        }

        private void CleanupOldLogfiles() {
            DateTime today = DateTime.Today;

            // Compares only the day of the month against the last run, so cleanup runs at most
            // once per calendar day change.
            if (today.Day == _lastCleanDate.Day)
                return;

            _lastCleanDate = today;

            try {
                var logDirInfo = new DirectoryInfo(_currentLogDirectory!);
                var logFiles   = logDirInfo.GetFiles();

                const double maxMaximumDaysValue = 10_000;
                // TimeSpan.MaxValue is about 10.7 million days, and subtracting that from today
                // would fall before year 1 and throw. Capping at 10 000 days keeps AddDays in
                // range.
                var maximumAges = today.AddDays(-Math.Min(maxMaximumDaysValue, _fileLoggerProvider.Options.MaximumLogFileAge.TotalDays));

                foreach (FileInfo logFile in logFiles) {
                    // Every file in the directory is considered, not only ones matching the log
                    // name pattern.
                    if (logFile.LastWriteTime < maximumAges)
                        logFile.Delete();
                }
            }
            catch (Exception) {
            }
        }
    }
}
