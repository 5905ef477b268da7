/*
 * Stands in for the maker's AudioLib.dll signal decoder: a plain stand-in so that the managed
 * AudioLib runs. It decodes no radio signal: a WAV file's data is taken as frames already
 * demodulated, 256 bytes each, and handed to the frame callback in order; audio devices start
 * with no receiver to hear; DTMF tones are queued but never played; no dongle is present.
 * Built as libAudioLib.so, which Mono loads for DllImport("AudioLib.dll").
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <math.h>
#include <time.h>
#include <pthread.h>

#define FRAME_SIZE 256
#define FFT_SAMPLES 1024
#define NAME_SIZE 256

typedef void (*DecodeCallback)(const uint8_t *buffer, int size, float frequency, int errorCount);

static DecodeCallback callback;
static volatile int started;
static volatile int stopRequested;
static int threadRunning;
static pthread_t fileThread;
static FILE *file;
static uint32_t dataRemaining;
static uint32_t sampleRate = 48000;
static float centreFrequency = 12000.0f;
static float autoTuneLow, autoTuneHigh;
static int monitorAudio, removeDcOffset, trackingParam;

static pthread_mutex_t samplesLock = PTHREAD_MUTEX_INITIALIZER;
static int16_t samples[FFT_SAMPLES];
static int sampleCount;

static uint16_t dtmfDevice[NAME_SIZE];
static float dtmfOffset, dtmfAmplitude;
static uint16_t dtmfDuration, dtmfMarkSpace;
static int64_t dtmfQueued;

static int dongleFrequency;

static uint32_t le32(const uint8_t *p)
{
    return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24);
}

/* Copies a UTF-16 string into UTF-8, truncating at size. */
static void utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in; in++)
    {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        }
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (n + len >= size)
            break;
        if (len == 1)
        {
            out[n++] = (char)c;
            continue;
        }
        for (int i = len - 1; i > 0; i--)
            out[n + i] = (char)(0x80 | ((c >> (6 * (len - 1 - i))) & 0x3F));
        out[n] = (char)((len == 2 ? 0xC0 : len == 3 ? 0xE0 : 0xF0) | (c >> (6 * (len - 1))));
        n += len;
    }
    out[n] = 0;
}

static void copy_utf16(uint16_t *dest, const uint16_t *src)
{
    int i = 0;
    for (; src && src[i] && i < NAME_SIZE - 1; i++)
        dest[i] = src[i];
    dest[i] = 0;
}

/* Keeps the last FFT_SAMPLES samples read, the frame taken as 16-bit little-endian PCM. */
static void keep_samples(const uint8_t *frame)
{
    pthread_mutex_lock(&samplesLock);
    memmove(samples, samples + FRAME_SIZE / 2, (FFT_SAMPLES - FRAME_SIZE / 2) * sizeof(int16_t));
    for (int i = 0; i < FRAME_SIZE / 2; i++)
        samples[FFT_SAMPLES - FRAME_SIZE / 2 + i] = (int16_t)(frame[2 * i] | (frame[2 * i + 1] << 8));
    sampleCount = sampleCount + FRAME_SIZE / 2 > FFT_SAMPLES ? FFT_SAMPLES : sampleCount + FRAME_SIZE / 2;
    pthread_mutex_unlock(&samplesLock);
}

static void *file_thread(void *arg)
{
    uint8_t frame[FRAME_SIZE];
    struct timespec pause = { 0, 20 * 1000 * 1000 };
    (void)arg;
    while (!stopRequested && dataRemaining >= FRAME_SIZE && fread(frame, 1, FRAME_SIZE, file) == FRAME_SIZE)
    {
        dataRemaining -= FRAME_SIZE;
        keep_samples(frame);
        DecodeCallback cb = callback;
        if (cb)
            cb(frame, FRAME_SIZE, centreFrequency, 0);
        nanosleep(&pause, NULL);
    }
    fclose(file);
    file = NULL;
    if (!stopRequested)
    {
        started = 0;
        DecodeCallback cb = callback;
        if (cb)
            cb(NULL, 0, centreFrequency, 0);
    }
    return NULL;
}

static void stop_file_thread(void)
{
    if (threadRunning)
    {
        stopRequested = 1;
        pthread_join(fileThread, NULL);
        threadRunning = 0;
    }
    stopRequested = 0;
}

/* Opens a RIFF/WAVE file at the start of its data chunk, noting the sample rate from "fmt ". */
static FILE *open_wav(const char *path)
{
    uint8_t header[12], chunk[8], fmt[8];
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    if (fread(header, 1, 12, f) != 12 || memcmp(header, "RIFF", 4) || memcmp(header + 8, "WAVE", 4))
    {
        fclose(f);
        return NULL;
    }
    while (fread(chunk, 1, 8, f) == 8)
    {
        uint32_t size = le32(chunk + 4);
        if (!memcmp(chunk, "data", 4))
        {
            dataRemaining = size;
            return f;
        }
        if (!memcmp(chunk, "fmt ", 4) && size >= 8)
        {
            if (fread(fmt, 1, 8, f) != 8)
                break;
            sampleRate = le32(fmt + 4) ? le32(fmt + 4) : 48000;
            size -= 8;
        }
        if (fseek(f, size + (size & 1), SEEK_CUR))
            break;
    }
    fclose(f);
    return NULL;
}

int32_t Decode_Initialize(void) { return 1; }

int32_t Decode_Shutdown(void)
{
    stop_file_thread();
    started = 0;
    return 1;
}

int32_t Decode_StartFile(const uint16_t *fileName)
{
    char path[4096];
    stop_file_thread();
    if (!fileName)
        return 0;
    utf16_to_utf8(fileName, path, sizeof path);
    pthread_mutex_lock(&samplesLock);
    sampleCount = 0;
    pthread_mutex_unlock(&samplesLock);
    file = open_wav(path);
    if (!file)
        return 0;
    started = 1;
    if (pthread_create(&fileThread, NULL, file_thread, NULL))
    {
        fclose(file);
        file = NULL;
        started = 0;
        return 0;
    }
    threadRunning = 1;
    return 1;
}

int32_t Decode_StartByIndex(int inDevice, int outDevice, int32_t stereoIn, int32_t isFCDongle)
{
    (void)inDevice; (void)outDevice; (void)stereoIn; (void)isFCDongle;
    stop_file_thread();
    started = 1;
    return 1;
}

int32_t Decode_Stop(void)
{
    stop_file_thread();
    started = 0;
    return 1;
}

int32_t Decode_SetOnDataCallback(DecodeCallback callbackFunc)
{
    callback = callbackFunc;
    return 1;
}

float Decode_GetCentreFrequency(void) { return centreFrequency; }
void Decode_SetCentreFrequency(float frequency) { centreFrequency = frequency; }

void Decode_SetAutoTuneFrequencyRange(float low, float high)
{
    autoTuneLow = low;
    autoTuneHigh = high;
}

void Decode_EnableMonitorAudio(int32_t enabled) { monitorAudio = enabled; }
void Decode_RemoveDCOffset(int32_t remove) { removeDcOffset = remove; }
int32_t Decode_RefreshAudioDevices(void) { return 1; }
int32_t Decode_IsStarted(void) { return started; }

int32_t Decode_SetTrackingParams(int param)
{
    trackingParam = param;
    return 1;
}

/* Magnitude of the last samples read at evenly spaced frequencies, by Goertzel's recurrence. */
int32_t Decode_CollectFftOutputByRange(float freqStart, float freqEnd, float *buffer, uint32_t *bufferSize)
{
    uint32_t bins = *bufferSize;
    pthread_mutex_lock(&samplesLock);
    const int16_t *x = samples + FFT_SAMPLES - sampleCount;
    for (uint32_t b = 0; b < bins; b++)
    {
        double f = bins > 1 ? freqStart + (double)(freqEnd - freqStart) * b / (bins - 1) : freqStart;
        double coeff = 2.0 * cos(2.0 * M_PI * f / sampleRate), s1 = 0, s2 = 0;
        for (int n = 0; n < sampleCount; n++)
        {
            double s = x[n] + coeff * s1 - s2;
            s2 = s1;
            s1 = s;
        }
        double power = s1 * s1 + s2 * s2 - coeff * s1 * s2;
        buffer[b] = sampleCount ? (float)(sqrt(power > 0 ? power : 0) / sampleCount) : 0.0f;
    }
    pthread_mutex_unlock(&samplesLock);
    return 1;
}

int32_t Dtmf_Initialise(const uint16_t *outAudioDevice, float freqOffset, float amplitude, uint16_t duration, uint16_t markToSpace)
{
    copy_utf16(dtmfDevice, outAudioDevice);
    dtmfOffset = freqOffset;
    dtmfAmplitude = amplitude;
    dtmfDuration = duration;
    dtmfMarkSpace = markToSpace;
    dtmfQueued = 0;
    return 1;
}

int32_t Dtmf_Shutdown(void)
{
    dtmfQueued = 0;
    return 1;
}

uint16_t Dtmf_GetMarkSpaceRatio(void) { return dtmfMarkSpace; }
void Dtmf_SetMarkSpaceRatio(uint16_t newVal) { dtmfMarkSpace = newVal; }
uint16_t Dtmf_GetDurationMs(void) { return dtmfDuration; }
void Dtmf_SetDurationMs(uint16_t newVal) { dtmfDuration = newVal; }
float Dtmf_GetFrequencyOffsetPercent(void) { return dtmfOffset; }
void Dtmf_SetFrequencyOffsetPercent(float newVal) { dtmfOffset = newVal; }
float Dtmf_GetAmplitude(void) { return dtmfAmplitude; }
void Dtmf_SetAmplitude(float newVal) { dtmfAmplitude = newVal; }
int64_t Dtmf_GetQueuedTonesCount(void) { return dtmfQueued; }

/* Queues every key if all are DTMF keys (0-9, A-D, * and #); otherwise queues none. */
int32_t Dtmf_PlayTone(const uint16_t *keys)
{
    int64_t count = 0;
    for (; keys && keys[count]; count++)
    {
        uint16_t k = keys[count];
        if (!((k >= '0' && k <= '9') || (k >= 'A' && k <= 'D') || (k >= 'a' && k <= 'd') || k == '*' || k == '#'))
            return 0;
    }
    dtmfQueued += count;
    return 1;
}

int32_t Dtmf_PlayFrequency(float frequency, float amplitude, uint16_t channel)
{
    (void)frequency; (void)amplitude; (void)channel;
    return 1;
}

int32_t Dtmf_SetAudioDevice(const uint16_t *outAudioDevice)
{
    copy_utf16(dtmfDevice, outAudioDevice);
    return 1;
}

uint64_t Library_GetVersion(void) { return 827; }
int32_t Library_CheckFftwExists(void) { return 1; }

int32_t Dongle_Exists(uint16_t *name, int capacity)
{
    if (name && capacity > 0)
        name[0] = 0;
    return 0;
}

int32_t Dongle_SetFrequency(int frequencyInHz)
{
    dongleFrequency = frequencyInHz;
    return 0;
}
