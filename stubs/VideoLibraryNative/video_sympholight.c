/*
 * Stand-in for libvideo_sympholight, the native video library behind 023 Torverex.Content's
 * VideoLibraryEncodeWrapper and VideoLibraryDecoderWrapper (video import/transcoding and video
 * playback of media library items). No codec is here: every encoder and decoder the program asks
 * for is refused as unsupported, so a video import ends as a failed job with the media library's
 * "invalid input file" message and no video is decoded. Images in the media library do not use
 * this library.
 *
 * Build (see README.md): gcc -shared -fPIC -O2 -o libvideo_sympholight.so video_sympholight.c
 */
#include <stdbool.h>
/* Functions answering a bool return int 0 or 1, which reads right whether the caller marshals a
 * one-byte or a four-byte bool. */
#include <stddef.h>
#include <stdint.h>

/* VideoLibraryWrapperError */
enum { WRAPPER_OK = 0, WRAPPER_ERR_UNKNOWN = 1, WRAPPER_ERR_UNSUPPORTED = 2 };
/* DecoderStatus */
enum { DECODER_SUCCESS = 0, DECODER_ERR_UNKNOWN = 1, DECODER_ERR_NOT_FOUND = 2, DECODER_ERR_UNSUPPORTED = 3 };
/* VideoLibraryEncodingResult */
enum { ENCODING_ERR_NOT_IMPLEMENTED = -4 };

/* ---- encoder ---- */

int EncoderCreate(const char *name, const char *sourceFilePath, const char *transcodedFilePath,
                  int fixedWidth, int fixedHeight, void **outEncoder)
{
    (void)name; (void)sourceFilePath; (void)transcodedFilePath; (void)fixedWidth; (void)fixedHeight;
    if (outEncoder != NULL)
        *outEncoder = NULL;
    return WRAPPER_ERR_UNSUPPORTED;
}

void EncoderFree(void *encoder) { (void)encoder; }

int EncoderIsCompleted(void *encoder) { (void)encoder; return 1; }

int EncoderRunAsync(void *encoder) { (void)encoder; return 0; }

int EncoderEncodeNextFrame(void *encoder) { (void)encoder; return 0; }

void EncoderCancelAsync(void *encoder) { (void)encoder; }

int EncoderGetLastResult(void *encoder) { (void)encoder; return ENCODING_ERR_NOT_IMPLEMENTED; }

void EncoderGetProgress(void *encoder, int64_t *current, int64_t *total)
{
    (void)encoder;
    if (current != NULL) *current = 0;
    if (total != NULL) *total = 0;
}

void EncoderGetVideoInfo(void *encoder, void *info) { (void)encoder; (void)info; }

void EncoderSetLogFunction(void *logFunction) { (void)logFunction; }

/* ---- decoder ---- */

int DecoderGetRgbCapabilities(void) { return 0; /* None */ }

int DecoderGetLockingRequirements(bool *needsGlobalLocking, bool *needsGpuLocking)
{
    if (needsGlobalLocking != NULL) *needsGlobalLocking = false;
    if (needsGpuLocking != NULL) *needsGpuLocking = false;
    return 1;
}

int DecoderCreate(const char *name, const char *sourceFilePath, const char *transcodedFilePath,
                  int width, int height, double frameRate, double duration,
                  bool preferLibraryRgbConversion, void **outDecoder)
{
    (void)name; (void)sourceFilePath; (void)transcodedFilePath; (void)width; (void)height;
    (void)frameRate; (void)duration; (void)preferLibraryRgbConversion;
    if (outDecoder != NULL)
        *outDecoder = NULL;
    return DECODER_ERR_UNSUPPORTED;
}

void DecoderFree(void *decoder) { (void)decoder; }

int DecoderCanPlay(void *decoder) { (void)decoder; return 0; }

int DecoderGetTotalFrames(void *decoder) { (void)decoder; return 0; }

int DecoderGetFrameByTimeStamp(void *decoder, int64_t timeStamp, void *frameBuffer, int *bufferSize)
{
    (void)decoder; (void)timeStamp; (void)frameBuffer; (void)bufferSize;
    return 0;
}

int DecoderGetFrame(void *decoder, int position, void *frameBuffer, int *bufferSize)
{
    (void)decoder; (void)position; (void)frameBuffer; (void)bufferSize;
    return 0;
}

int DecoderGetImageLayout(void *decoder, int *format, void *a, void *b, void *c, void *d)
{
    (void)decoder; (void)a; (void)b; (void)c; (void)d;
    if (format != NULL) *format = 0;
    return 0;
}

void DecoderSetLogFunction(void *logFunction) { (void)logFunction; }
