namespace Torverex.Base.Timing
{
  /// <summary>
  /// Event bits of poll(2) (pollfd.events / pollfd.revents) as used by <see cref="LinuxTimer"/>.
  /// </summary>
  [System.Flags]
  internal enum EventFlags : short
  {
    /// <summary>POLLIN: data to read.</summary>
    Read = 0x001,
    /// <summary>POLLPRI: urgent data to read.</summary>
    Priority = 0x002,
    /// <summary>POLLOUT: writing is possible.</summary>
    Write = 0x004,
    /// <summary>POLLERR: error condition.</summary>
    Error = 0x008,
    /// <summary>POLLHUP: hung up.</summary>
    HangUp = 0x010,
  }
}
