/*
 * Stand-in for the native radar driver vtrigU.dll and its device; this is not the real driver.
 * It exports the entry points that the DllImports in src/ call, keeps a small driver state
 * (config file, initialized, applied settings, one recorded frame) and answers with the
 * VTRIG_U_RESULT and VTRIG_U_SETTINGS_STATUS codes. Recorded samples are computed from the
 * pair and point indexes, as no device is there to measure them.
 * Built by vtrigU.Stub.targets into libvtrigU.dll.so.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum
{
    VTRIG_U_SUCCESS = 0,
    VTRIG_U_USERERR__NOT_INITIALIZED = 1,
    VTRIG_U_USERERR__NO_SETTINGS_APPLIED = 3,
    VTRIG_U_USERERR__NO_RECORDING = 4,
    VTRIG_U_INPUTERR__OUT_OF_RANGE = 5,
    VTRIG_U_INPUTERR__INVALID_SETTINGS = 6,
    VTRIG_U_INPUTERR__BAD_RESULT_SIZE = 7,
    VTRIG_U_BAD_CONFIG = 11,
    VTRIG_U_GENERAL_ERROR = 12,
};

enum
{
    VTRIG_U_SETTINGS__VALID = 0,
    VTRIG_U_SETTINGS__FREQ_RANGE_MALFORMED = 1,
    VTRIG_U_SETTINGS__FREQ_OUT_OF_RANGE = 2,
    VTRIG_U_SETTINGS__FREQ_RANGE_TOO_SMALL = 3,
    VTRIG_U_SETTINGS__NPOINTS_OUT_OF_RANGE = 4,
    VTRIG_U_SETTINGS__RBW_OUT_OF_RANGE = 5,
};

enum { DEFAULT_CALIBRATION = 1 };

/* Same field order and types as the structs in src/. */
typedef struct { double freqStartMHz; double freqStopMHz; int numFreqPoints; } FrequencyRange;
typedef struct { FrequencyRange freqRange; double rbw_khz; int txMode; } RecordingSettings;
typedef struct { double min_MHz; double max_MHz; int nPointsMin; int nPointsMax; double minRangeLen_MHz; } FrequencyLimits;
typedef struct { double min_KHz; double max_KHz; } RbwLimits;

#define N_RX 20

static char configFile[4096];
static int initialized, settingsApplied, frameRecorded;
static RecordingSettings applied;
static FILE *logFile;

/* Appends the entry point's name and its result to the log, when one is enabled. */
static int done(const char *name, int result)
{
    if (logFile)
    {
        fprintf(logFile, "%s %d\n", name, result);
        fflush(logFile);
    }
    return result;
}

#define RETURN(result) return done(__func__, (result))
#define NEED_INIT() if (!initialized) RETURN(VTRIG_U_USERERR__NOT_INITIALIZED)
#define NEED_SETTINGS() NEED_INIT(); if (!settingsApplied) RETURN(VTRIG_U_USERERR__NO_SETTINGS_APPLIED)

/* Transmitters a mode uses: HIGH_RATE tx 1, MED_RATE tx 1 to 10, LOW_RATE tx 1 to 20; 0 for no mode. */
static int txCount(int mode)
{
    static const int counts[] = { 1, 10, 20 };
    return mode >= 0 && mode <= 2 ? counts[mode] : 0;
}

/* Every tx of the mode with every rx. */
static int pairCount(int mode)
{
    return txCount(mode) * N_RX;
}

FrequencyLimits vtrigU_GetFrequencyLimits(void)
{
    FrequencyLimits limits = { 60000, 70000, 2, 1000, 10 };
    return limits;
}

RbwLimits vtrigU_GetRbwLimits(void)
{
    RbwLimits limits = { 1, 1000 };
    return limits;
}

int vtrigU_ValidateSettings(RecordingSettings settings)
{
    FrequencyLimits f = vtrigU_GetFrequencyLimits();
    RbwLimits r = vtrigU_GetRbwLimits();
    FrequencyRange range = settings.freqRange;
    if (range.freqStartMHz >= range.freqStopMHz)
        return VTRIG_U_SETTINGS__FREQ_RANGE_MALFORMED;
    if (range.freqStartMHz < f.min_MHz || range.freqStopMHz > f.max_MHz)
        return VTRIG_U_SETTINGS__FREQ_OUT_OF_RANGE;
    if (range.freqStopMHz - range.freqStartMHz < f.minRangeLen_MHz)
        return VTRIG_U_SETTINGS__FREQ_RANGE_TOO_SMALL;
    if (range.numFreqPoints < f.nPointsMin || range.numFreqPoints > f.nPointsMax)
        return VTRIG_U_SETTINGS__NPOINTS_OUT_OF_RANGE;
    if (settings.rbw_khz < r.min_KHz || settings.rbw_khz > r.max_KHz)
        return VTRIG_U_SETTINGS__RBW_OUT_OF_RANGE;
    return VTRIG_U_SETTINGS__VALID;
}

int vtrigU_SetConfigFile(const char *path)
{
    FILE *file = fopen(path, "r");
    if (!file)
        RETURN(VTRIG_U_BAD_CONFIG);
    fclose(file);
    snprintf(configFile, sizeof configFile, "%s", path);
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_Init(void)
{
    if (!configFile[0])
        RETURN(VTRIG_U_BAD_CONFIG);
    initialized = 1;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_ApplySettings(RecordingSettings settings)
{
    NEED_INIT();
    if (!txCount(settings.txMode))
        RETURN(VTRIG_U_INPUTERR__OUT_OF_RANGE);
    if (vtrigU_ValidateSettings(settings) != VTRIG_U_SETTINGS__VALID)
        RETURN(VTRIG_U_INPUTERR__INVALID_SETTINGS);
    applied = settings;
    settingsApplied = 1;
    frameRecorded = 0;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetSettings_NoStruct(double *freqStartMHz, double *freqStopMHz, int *numFreqPoints, double *rbw_khz, int *mode)
{
    NEED_SETTINGS();
    *freqStartMHz = applied.freqRange.freqStartMHz;
    *freqStopMHz = applied.freqRange.freqStopMHz;
    *numFreqPoints = applied.freqRange.numFreqPoints;
    *rbw_khz = applied.rbw_khz;
    *mode = applied.txMode;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetFreqVectorSizeDouble(int *sizeDouble)
{
    NEED_SETTINGS();
    *sizeDouble = applied.freqRange.numFreqPoints;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetFreqVector_MHz(int sizeDouble, double *resultBuffer)
{
    NEED_SETTINGS();
    FrequencyRange range = applied.freqRange;
    if (sizeDouble != range.numFreqPoints)
        RETURN(VTRIG_U_INPUTERR__BAD_RESULT_SIZE);
    double step = (range.freqStopMHz - range.freqStartMHz) / (range.numFreqPoints - 1);
    for (int i = 0; i < sizeDouble; i++)
        resultBuffer[i] = range.freqStartMHz + i * step;
    resultBuffer[sizeDouble - 1] = range.freqStopMHz;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetNPairs(int txMode, int *nPairs)
{
    NEED_INIT();
    if (!txCount(txMode))
        RETURN(VTRIG_U_INPUTERR__OUT_OF_RANGE);
    *nPairs = pairCount(txMode);
    RETURN(VTRIG_U_SUCCESS);
}

/* Pairs are ordered by tx, then rx, so pair k is tx k / N_RX + 1 with rx k % N_RX + 1. */
int vtrigU_GetAntennaPairs(int txMode, int nPairs, int *tx, int *rx)
{
    NEED_INIT();
    if (!txCount(txMode))
        RETURN(VTRIG_U_INPUTERR__OUT_OF_RANGE);
    if (nPairs != pairCount(txMode))
        RETURN(VTRIG_U_INPUTERR__BAD_RESULT_SIZE);
    for (int k = 0; k < nPairs; k++)
    {
        tx[k] = k / N_RX + 1;
        rx[k] = k % N_RX + 1;
    }
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetPairId(int txMode, int tx, int rx, int *pairId)
{
    NEED_INIT();
    if (tx < 1 || tx > txCount(txMode) || rx < 1 || rx > N_RX)
        RETURN(VTRIG_U_INPUTERR__OUT_OF_RANGE);
    *pairId = (tx - 1) * N_RX + (rx - 1);
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_Record(void)
{
    NEED_SETTINGS();
    frameRecorded = 1;
    RETURN(VTRIG_U_SUCCESS);
}

int vtrigU_GetResult_NoStruct(double *resultBuffer, int mode, int nPairs, int nFreqs, int calibration)
{
    NEED_SETTINGS();
    if (!frameRecorded)
        RETURN(VTRIG_U_USERERR__NO_RECORDING);
    if (mode != applied.txMode || nPairs != pairCount(mode) || nFreqs != applied.freqRange.numFreqPoints)
        RETURN(VTRIG_U_INPUTERR__BAD_RESULT_SIZE);
    if (calibration != 0 && calibration != DEFAULT_CALIBRATION)
        RETURN(VTRIG_U_INPUTERR__OUT_OF_RANGE);
    /* Without calibration the samples keep the stand-in's uncalibrated offset of 1.0. */
    double offset = calibration == DEFAULT_CALIBRATION ? 0.0 : 1.0;
    for (int p = 0; p < nPairs; p++)
        for (int i = 0; i < nFreqs; i++)
        {
            resultBuffer[2 * (p * nFreqs + i)] = p + offset;
            resultBuffer[2 * (p * nFreqs + i) + 1] = i + offset;
        }
    RETURN(VTRIG_U_SUCCESS);
}

/* Moves the sample of pair p, point i from 2*(p*nFreqs + i) to 2*(i*nPairs + p). */
void vtrigU_TransposeHelper(double *buf, int nPairs, int nFreqs)
{
    size_t size = (size_t)nPairs * nFreqs * 2 * sizeof(double);
    double *copy = malloc(size);
    if (!copy)
        return;
    memcpy(copy, buf, size);
    for (int p = 0; p < nPairs; p++)
        for (int i = 0; i < nFreqs; i++)
        {
            buf[2 * (i * nPairs + p)] = copy[2 * (p * nFreqs + i)];
            buf[2 * (i * nPairs + p) + 1] = copy[2 * (p * nFreqs + i) + 1];
        }
    free(copy);
}

int vtrigU_EnableLog(const char *path)
{
    FILE *file = fopen(path, "a");
    if (!file)
        RETURN(VTRIG_U_GENERAL_ERROR);
    if (logFile)
        fclose(logFile);
    logFile = file;
    return VTRIG_U_SUCCESS;
}

/* Keeps the config file, so that Init works again without a new SetConfigFile. */
int vtrigU_Shutdown(void)
{
    NEED_INIT();
    initialized = settingsApplied = frameRecorded = 0;
    RETURN(VTRIG_U_SUCCESS);
}
