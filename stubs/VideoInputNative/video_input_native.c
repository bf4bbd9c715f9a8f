/*
 * Stand-in for the native video capture library behind 034 Torverex.VideoInput's
 * VideoInputLibrary (LibraryWrapper/VideoInputLibrary.cs, entry points named "VideoInputNative").
 * The real library is absent and unnamed. This stand-in has no capture hardware and lists no
 * capture devices: VideoInput_Initialize reports that through the log callback and succeeds, and
 * the wrapper then lists only its managed frame generators (test card, frame generator), which
 * deliver the generated frames.
 *
 * Build (see README.md): gcc -shared -fPIC -O2 -o libVideoInputNative.so video_input_native.c
 */

typedef void (*video_input_log_callback)(int level, const char *message);

/* Log levels of the wrapper's VideoInputLibraryLogLevel: Fatal 0, Error 1, Warn 2, Info 3, Debug 4. */
#define LOG_LEVEL_INFO 3

static video_input_log_callback log_callback;

/* Starts the library; 0 means success. */
int VideoInput_Initialize(video_input_log_callback callback)
{
    log_callback = callback;
    if (log_callback != 0)
    {
        log_callback(LOG_LEVEL_INFO, "Video capture stand-in: no capture devices.");
    }
    return 0;
}

void VideoInput_Shutdown(void)
{
    log_callback = 0;
}
