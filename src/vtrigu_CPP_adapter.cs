/*
 * Declares the value types and int-backed enums shared with the native library. The structs use
 * sequential layout, so their field order mirrors what the library reads or writes. The enum
 * numbers are the codes the library returns or accepts, so none of them may be reordered or
 * renumbered.
 */
namespace vtrigU
{
    /// <summary>
    /// A complex sample.
    /// </summary>
    public struct Complex
    {
        /// <summary>
        /// Two consecutive doubles, real part first.
        /// </summary>
        public double real;
        public double imag;
    }

    /// <summary>
    /// Limits of the measurable frequency span.
    /// </summary>
    public struct FrequencyLimits
    {
        /// <summary>
        /// Returned by value from GetFrequencyLimits, so its fields must keep this order and these
        /// types.
        /// </summary>
        public double min_MHz;
        public double max_MHz;
        public int nPointsMin;
        public int nPointsMax;
        public double minRangeLen_MHz;
    }

    /// <summary>
    /// Limits of the resolution bandwidth.
    /// </summary>
    public struct RbwLimits
    {
        public double min_KHz;
        public double max_KHz;
    }

    /// <summary>
    /// Passed to the recording-result call to choose whether calibration is applied.
    /// </summary>
    public enum SignalCalibration : int
    {
        NO_CALIBRATION = 0,
        DEFAULT_CALIBRATION = 1,
    }

    public enum TxMode : int
    {
        HIGH_RATE = 0,
        MED_RATE = 1,
        LOW_RATE = 2,
    }

    /// <summary>
    /// Zero is the only value ThrowOnFail accepts; every other code becomes an exception message
    /// naming the member.
    /// </summary>
    public enum VTRIG_U_RESULT : int
    {
        VTRIG_U_SUCCESS = 0,
        VTRIG_U_USERERR__NOT_INITIALIZED = 1,
        VTRIG_U_USERERR__NO_ACTIVE_APPLICATION = 2,
        VTRIG_U_USERERR__NO_SETTINGS_APPLIED = 3,
        VTRIG_U_USERERR__NO_RECORDING = 4,
        VTRIG_U_INPUTERR__OUT_OF_RANGE = 5,
        VTRIG_U_INPUTERR__INVALID_SETTINGS = 6,
        VTRIG_U_INPUTERR__BAD_RESULT_SIZE = 7,
        VTRIG_U_INSTRUMENT_NOT_FOUND = 8,
        VTRIG_U_DEVICE_ERROR = 9,
        VTRIG_U_INIT_FAILED = 10,
        VTRIG_U_BAD_CONFIG = 11,
        VTRIG_U_GENERAL_ERROR = 12,
    }

    public enum VTRIG_U_SETTINGS_STATUS : int
    {
        VTRIG_U_SETTINGS__VALID = 0,
        VTRIG_U_SETTINGS__FREQ_RANGE_MALFORMED = 1,
        VTRIG_U_SETTINGS__FREQ_OUT_OF_RANGE = 2,
        VTRIG_U_SETTINGS__FREQ_RANGE_TOO_SMALL = 3,
        VTRIG_U_SETTINGS__NPOINTS_OUT_OF_RANGE = 4,
        VTRIG_U_SETTINGS__RBW_OUT_OF_RANGE = 5,
    }
}
