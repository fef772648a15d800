/*
 * Wraps the native vtrigU.dll entry points in static methods that turn every non-success status
 * into an exception. The expected flow is an optional SetConfigFile, then Init, then
 * ApplySettings, Record and GetRecordingResult. Init falls back to a default config path when none
 * was set. Readers of variable-length data first ask the library for a count of pairs or frequency
 * points, allocate managed arrays of that size, and let the native call fill them in place. The
 * only managed state is a static flag recording whether a config file was set.
 */
namespace vtrigU
{
    using System;

    /// <summary>
    /// Start and stop frequencies in MHz with the number of points between them; as a struct it has
    /// sequential layout, so field order matters when it is marshalled inside RecordingSettings.
    /// </summary>
    public struct FrequencyRange
    {
        public double freqStartMHz;
        public double freqStopMHz;
        public int numFreqPoints;

        public FrequencyRange(double freqStartMHz, double freqStopMHz, int numFreqPoints)
        {
            this.freqStartMHz = freqStartMHz;
            this.freqStopMHz = freqStopMHz;
            this.numFreqPoints = numFreqPoints;
        }

    }

    /// <summary>
    /// Marshalled by value to vtrigU_ApplySettings and vtrigU_ValidateSettings, so reordering or
    /// retyping its fields changes what the library reads; GetSettings rebuilds it from separate
    /// out parameters instead of receiving the struct.
    /// </summary>
    public struct RecordingSettings
    {
        public FrequencyRange freqRange;
        public double rbw_khz;
        public TxMode txMode;

        public RecordingSettings(FrequencyRange frequencyRange, double rbw_khz, TxMode txMode)
        {
            this.freqRange = frequencyRange;
            this.rbw_khz = rbw_khz;
            this.txMode = txMode;
        }

    }

    /// <summary>
    /// One transmit/receive antenna index pair, filled by GetAntennaPairs from two parallel native
    /// arrays.
    /// </summary>
    public struct AntennaPair
    {
        public int tx;
        public int rx;

        public AntennaPair(int tx, int rx)
        {
            this.tx = tx;
            this.rx = rx;
        }
    }

    /// <summary>
    /// Private externs return status codes and the public methods wrap them with ThrowOnFail.
    /// vtrigU_Record, vtrigU_ValidateSettings and the two limit getters are also public as raw
    /// externs, returning codes or structs without any check.
    /// </summary>
    public class vtrigU
    {
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_SetConfigFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_SetConfigFile(string configFile);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_Init", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_Init();

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_ApplySettings", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_ApplySettings(RecordingSettings settings);

        /// <summary>
        /// Settings come back as five separate out values rather than a struct; GetSettings
        /// assembles them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetSettings_NoStruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetSettings_NoStruct(out double freqStartMHz, out double freqStopMHz, out int numFreqPoints, out double rbw_khz, out TxMode mode);

        /// <summary>
        /// The caller allocates the buffer and passes its length in doubles; In/Out lets the native
        /// side write into the managed array.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetFreqVector_MHz", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetFreqVector_MHz(int sizeDouble, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] resultBuffer);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetFreqVectorSizeDouble", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetFreqVectorSizeDouble(out int sizeDouble);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetAntennaPairs", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetAntennaPairs(TxMode txMode, int nPairs,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] int[] tx, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] int[] rx);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetNPairs", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetNPairs(TxMode txMode, out int nPairs);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetPairId", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetPairId(TxMode txMode, int tx, int rx, out int pairId);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_Record", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern VTRIG_U_RESULT vtrigU_Record();

        /// <summary>
        /// Bound to the native vtrigU_GetResult_NoStruct entry; the buffer must already hold the
        /// size implied by the pair count and frequency count passed with it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetResult_NoStruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern VTRIG_U_RESULT vtrigU_GetRecordingResult([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] resultBuffer,
            TxMode mode, int nTxRxPairs, int nFrequenciesMeasured, SignalCalibration calibrationMode);

        /// <summary>
        /// Rearranges buf in place using its pair and frequency dimensions; it returns no status,
        /// so nothing is checked after it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_TransposeHelper", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void Reorder_TransposeForMatlab([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] buf,
            int nPairs, int nFreqs);

        // Helper, not intended to be public (so Callign this function yourself will ignore your "validation" check
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_ValidateSettings", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern VTRIG_U_SETTINGS_STATUS vtrigU_ValidateSettings(RecordingSettings settings);

        // Not intended for public (end user) consumption
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetFrequencyLimits", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern FrequencyLimits GetFrequencyLimits();
        // Not intended for public (end user) consumption
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_GetRbwLimits", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern RbwLimits GetRbwLimits();

        /// <summary>
        /// Used by Init only when SetConfigFile has not succeeded earlier.
        /// </summary>
        private const string DEFAULT_CONFIG_FILE = "C:/Program Files/Dorrotor/vtrigU/bin/.config";

        /// <summary>
        /// Process-wide flag, set only after the native call succeeded, because ThrowOnFail throws
        /// before the assignment on any failure.
        /// </summary>
        private static bool _setConfigFile = false;

        public static void SetConfigFile(string configFile)
        {
            ThrowOnFail(vtrigU_SetConfigFile(configFile));
            _setConfigFile = true;
        }

        /// <summary>
        /// When no config file was set, the default path is applied first, so a rejected default
        /// config throws before vtrigU_Init runs.
        /// </summary>
        public static void Init()
        {
            if(!_setConfigFile)
            {
                SetConfigFile(DEFAULT_CONFIG_FILE);
            }
            ThrowOnFail(vtrigU_Init());
        }

        /// <summary>
        /// Packs the five values into the nested structs the native call expects; whether they are
        /// acceptable is decided by the library and reported as an exception.
        /// </summary>
        public static void ApplySettings(double freqStartMHz, double freqStopMHz, int numFreqPoints,
            double rbw_khz, TxMode txMode)
        {
            ThrowOnFail(vtrigU_ApplySettings(new RecordingSettings(
                new FrequencyRange(freqStartMHz, freqStopMHz, numFreqPoints), rbw_khz, txMode)));
        }

        public static void Record()
        {
            ThrowOnFail(vtrigU_Record());
        }

        /// <summary>
        /// Reads the active settings back from the library instead of taking them as arguments, so
        /// the buffer is sized from what the library currently reports.
        /// </summary>
        public static double[] GetRecordingResult(SignalCalibration calibrationMode)
        {
            RecordingSettings settings = GetSettings();
            int numPairs = GetNPairs(settings.txMode);
            int numFreqPoints = settings.freqRange.numFreqPoints;
            // Two doubles per pair and frequency point; for example 20 pairs and 150 points give
            // 20 * 150 * 2 = 6000 doubles.
            double[] result = new double[numPairs * numFreqPoints * 2];

            ThrowOnFail(vtrigU_GetRecordingResult(result, settings.txMode, numPairs, numFreqPoints, calibrationMode));
            // Runs after the fill and reuses the same pair and point counts that sized the buffer;
            // the reordered array is what callers receive.
            Reorder_TransposeForMatlab(result, numPairs, numFreqPoints);

            return result;
        }

        public static RecordingSettings GetSettings()
        {
            double rbw;
            int numFreqPoints;
            double freqStartMHz;
            double freqStopMHz;
            TxMode mode;

            ThrowOnFail(vtrigU_GetSettings_NoStruct(out freqStartMHz,
                out freqStopMHz, out numFreqPoints, out rbw,
                out mode));

            return new RecordingSettings(new FrequencyRange(freqStartMHz, freqStopMHz, numFreqPoints), rbw, mode);
        }

        /// <summary>
        /// Two native calls: the first reports the length, the second fills a buffer of exactly
        /// that length, so the returned array's length is the size the library reported.
        /// </summary>
        public static double[] GetFreqVector_MHz()
        {
            int sizeDouble;
            ThrowOnFail(vtrigU_GetFreqVectorSizeDouble(out sizeDouble));

            double[] freqVector = new double[sizeDouble];
            ThrowOnFail(vtrigU_GetFreqVector_MHz(sizeDouble, freqVector));

            return freqVector;
        }

        public static int GetNPairs(TxMode txMode)
        {
            int nPairs;

            ThrowOnFail(vtrigU_GetNPairs(txMode, out nPairs));

            return nPairs;
        }

        public static int GetPairId(TxMode txMode, int tx, int rx)
        {
            int pairId;
            ThrowOnFail(vtrigU_GetPairId(txMode, tx, rx, out pairId));
            return pairId;
        }

        /// <summary>
        /// Both arrays are sized from GetNPairs for the same mode, and index i of tx and rx
        /// describes the same pair; with zero pairs the loop adds nothing.
        /// </summary>
        public static AntennaPair[] GetAntennaPairs(TxMode txMode)
        {
            int nPairs = GetNPairs(txMode);

            int[] tx = new int[nPairs];
            int[] rx = new int[nPairs];

            ThrowOnFail(vtrigU_GetAntennaPairs(txMode, nPairs, tx, rx));

            AntennaPair[] pairs = new AntennaPair[nPairs];
            for (int i = 0; i < nPairs; i++)
            {
                pairs[i].tx = tx[i];
                pairs[i].rx = rx[i];
            }

            return pairs;
        }

        /// <summary>
        /// Uses the settings-status overload of ThrowOnFail, so any status other than valid becomes
        /// an exception naming that status.
        /// </summary>
        public static void ValidateSettings(RecordingSettings settings)
        {
            ThrowOnFail(vtrigU_ValidateSettings(settings));
        }

        /// <summary>
        /// Any code other than VTRIG_U_SUCCESS throws a plain Exception whose message is "Failure:
        /// " plus the enum name, e.g. "Failure: VTRIG_U_DEVICE_ERROR"; a code with no enum member
        /// shows as its number.
        /// </summary>
        private static void ThrowOnFail(VTRIG_U_RESULT call_res)
        {
            if (call_res != VTRIG_U_RESULT.VTRIG_U_SUCCESS)
            {
                throw new Exception("Failure: " + call_res.ToString());
            }
        }

        /// <summary>
        /// Same pattern for settings validation, where only VTRIG_U_SETTINGS__VALID passes.
        /// </summary>
        private static void ThrowOnFail(VTRIG_U_SETTINGS_STATUS call_res)
        {
            if (call_res != VTRIG_U_SETTINGS_STATUS.VTRIG_U_SETTINGS__VALID)
            {
                throw new Exception("Failure: " + call_res.ToString());
            }
        }
    }

    // vtrigU hidden functions that aren't in the original C++ wrapper
    public class vtrigU_Hidden
    {
        /// <summary>
        /// These two return raw status codes without ThrowOnFail, so callers must check the result
        /// themselves.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_EnableLog", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern VTRIG_U_RESULT EnableLog(string pathLogFile);

        [System.Runtime.InteropServices.DllImport("vtrigU.dll", EntryPoint = "vtrigU_Shutdown", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern VTRIG_U_RESULT Shutdown();
    }

}
