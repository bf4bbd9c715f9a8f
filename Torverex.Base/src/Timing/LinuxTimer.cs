/*
 * Raises a Tick event periodically on Linux by arming a monotonic timerfd and running a dedicated
 * thread that polls it alongside a self-pipe. Start creates the timerfd, sets its first expiry and
 * repeat interval from Period, opens the pipe and launches the thread. Stop writes one byte into
 * the pipe to wake the thread, joins it, then closes all descriptors. Tick handlers run on that
 * background thread. Changing Period while running restarts the whole sequence, and Dispose stops
 * the timer before freeing the two native buffers the thread uses.
 */
namespace Torverex.Base.Timing {
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    sealed class LinuxTimer : ITimer, IDisposable {
        [DllImport("libc", EntryPoint = "timerfd_create")]
        private static extern int timerfd_create(int clockid, int flags);
        [DllImport("libc", EntryPoint = "timerfd_settime", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int timerfd_settime(int fd, int flags, in Timespec new_value, Timespec* old_value);
        [DllImport("libc", EntryPoint = "read")]
        private static extern IntPtr read(int fd, IntPtr buf, IntPtr count);
        [DllImport("libc", EntryPoint = "write")]
        private static extern unsafe IntPtr write(int fd, void* buf, IntPtr count);

        [DllImport("libc", EntryPoint = "pipe2")]
        private static extern unsafe int pipe2(int* pipefd, int flags);

        [DllImport("libc", EntryPoint = "poll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int poll(Pollfd* fds, IntPtr nfds, int timeout);


        [DllImport("libc", EntryPoint = "close", CallingConvention = CallingConvention.Cdecl)]
        private static extern int close(int fd);

        // please keep up-to-date with the implementation in ThreadingTimer
        private volatile bool disposed;


        // See timerfd_create(2)
        // it's a yuuge mess of interop but at least the actual API is minimal

        private const int CLOCK_MONOTONIC = 1;

        private const int TFD_NONBLOCK = 0x800;

        /// <summary>
        /// Laid out as the kernel's itimerspec: the first pair is the initial expiration and the
        /// second pair the repeat interval, each as seconds plus nanoseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Timespec {
            public long tv_sec;
            public long tv_nsec;

            public long it_interval_tv_sec;
            public long it_interval_tv_nsec;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Pollfd {
            public int fd;
            public short events;
            public short revents;
        }

        /// <summary>
        /// Receives the 8-byte expiration count that each read of the timerfd returns; reading it
        /// resets the count, so poll stops reporting the descriptor readable until the next expiry.
        /// </summary>
        readonly IntPtr expirations = Marshal.AllocHGlobal(8);
        /// <summary>
        /// Filled by pipe2 with two descriptors: index 0 is the read end polled by the thread,
        /// index 1 the write end that Stop signals through; zero marks an end as closed.
        /// </summary>
        readonly unsafe int* pipefd = (int*)Marshal.AllocHGlobal(8);

        /// <summary>
        /// Milliseconds between ticks, starting at 1.
        /// </summary>
        private volatile int period;
        private int fd;

        private Thread thread;

        public unsafe LinuxTimer() {
            this.period = 1;
            this.IsRunning = false;
        }

        public int Period {
            get {
                if (this.disposed) {
                    throw new ObjectDisposedException(null);
                }

                return this.period;
            }
            set {
                if (this.disposed) {
                    throw new ObjectDisposedException(null);
                }

                this.period = value;

                if (this.IsRunning) {
                    this.Stop();
                    this.Start();
                }
            }
        }

        public bool IsRunning {
            get;
            private set;
        }

        public event EventHandler Tick;

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe bool Start() {
            if (this.disposed) {
                throw new ObjectDisposedException(null);
            }

            if (this.IsRunning) {
                return true;
            }

            // Non-blocking, so a read that finds no expirations fails instead of stalling the
            // polling thread.
            this.fd = timerfd_create(CLOCK_MONOTONIC, TFD_NONBLOCK);

            if (this.fd == -1) {
                return false;
            }

            // Splits milliseconds into whole seconds and the remaining nanoseconds, e.g. 2500 ms
            // gives 2 s and 500 * 1,000,000 = 500,000,000 ns. The same split is used for the first
            // expiry and the interval, so the first tick comes one period after Start.
            int seconds = this.period / 1000;
            int nanoseconds = (this.period - seconds * 1000) * 1_000_000;

            Timespec its = new Timespec {
                tv_sec = seconds,
                tv_nsec = nanoseconds
            };

            its.it_interval_tv_sec = seconds;
            its.it_interval_tv_nsec = nanoseconds;

            // Failures before the thread starts close the timerfd and return false, leaving
            // IsRunning false.
            if (timerfd_settime(this.fd, 0, in its, null) == -1) {
                close(this.fd);

                return false;
            }

            // The pipe is the wake-up channel for Stop; without it the thread would stay blocked
            // in poll with no way to be told to exit.
            if (pipe2(pipefd, TFD_NONBLOCK) == -1) {
                close(this.fd);

                return false;
            }

            // IsRunning is set before the thread starts, so a Stop from another thread right after
            // Start still signals and joins it.
            this.IsRunning = true;

            this.thread = new Thread(this.ThreadProc);
            this.thread.Start();

            return true;
        }

        public unsafe void Stop() {
            if (this.disposed) {
                throw new ObjectDisposedException(null);
            }

            if (!this.IsRunning) {
                return;
            }

            // Writing a byte makes the pipe's read end readable, which breaks ThreadProc out of
            // its loop; this must come before Join, or Join would wait on a thread still blocked
            // in poll.
            if (pipefd[1] != 0) {
                byte* data = stackalloc byte[1];

                data[0] = (byte)'*';

                write(pipefd[1], data, 1);
            }

            this.thread?.Join();

            // Descriptors are closed only after the thread has exited, so it never polls or reads
            // a closed descriptor.
            if (pipefd[0] != 0) {
                close(pipefd[0]);
                pipefd[0] = 0;
            }

            if (pipefd[1] != 0) {
                close(pipefd[1]);
                pipefd[1] = 0;
            }

            close(this.fd);

            this.IsRunning = false;
        }

        ~LinuxTimer() {
            this.Dispose(false);
        }

        /// <summary>
        /// Blocks in poll with no timeout on both the pipe and the timerfd. The pipe is checked
        /// first, so a pending stop wins over a due tick in the same wake-up. Each timer wake-up
        /// raises Tick once, even when several expirations built up in the count. A failed read
        /// ends the thread.
        /// </summary>
        private unsafe void ThreadProc() {
            const int pollFdCount = 2;

            Pollfd* pollFds = stackalloc Pollfd[pollFdCount];

            IntPtr eightBytes = new IntPtr(8);
            IntPtr minusOne = new IntPtr(-1);

            pollFds[0].fd = pipefd[0];
            pollFds[1].fd = this.fd;

            pollFds[0].events = (short)EventFlags.Read;
            pollFds[1].events = (short)EventFlags.Read;

            pollFds[0].revents = 0;
            pollFds[1].revents = 0;

            while (poll(pollFds, pollFdCount, -1) != 0) {
                if ((pollFds[0].revents & (int)EventFlags.Read) != 0) {
                    break;
                }

                if ((pollFds[1].revents & (int)EventFlags.Read) != 0) {
                    IntPtr readResult = read(this.fd, this.expirations, eightBytes);
                    if (readResult == minusOne) {
                        return;
                    }

                    this.Tick?.Invoke(this, EventArgs.Empty);
                }

                // revents is cleared before the next poll so flags from this round are not read
                // again.
                pollFds[0].revents = 0;
                pollFds[1].revents = 0;
            }
        }

        private unsafe void Dispose(bool explicitly) {
            if (explicitly && this.disposed) {
                return;
            }

            // Stop joins the thread first, so the buffers freed below are no longer in use.
            if (this.IsRunning) {
                this.Stop();
            }

            Marshal.FreeHGlobal(this.expirations);
            Marshal.FreeHGlobal((IntPtr)this.pipefd);

            this.disposed = true;
        }
    }
}
