/*
 * Checks the driver wrapper through its public calls: most tests first run Open, which writes a
 * fresh temporary config file, points the driver at it and calls Init, then apply settings and
 * compare what the driver reports or the exact failure message. AssertFails and Settings keep
 * those checks short, the latter fixing the mode to LOW_RATE so only frequency and RBW vary.
 */
namespace vtrigU.Tests
{
    using System;
    using System.IO;
    using Xunit;

    /// <summary>
    /// The driver keeps one state per process, so all tests stand in this one class, which xunit
    /// runs one test at a time, and each test opens the driver itself.
    /// </summary>
    public class vtrigUTests
    {
        private static void Open()
        {
            string configFile = Path.GetTempFileName();
            File.WriteAllText(configFile, "config");
            vtrigU.SetConfigFile(configFile);
            vtrigU.Init();
        }

        private static void AssertFails(string message, Action call)
        {
            // Assert.Throws passes only for the exact type Exception, not a subclass, and returns
            // it so its Message can be compared.
            Assert.Equal(message, Assert.Throws<Exception>(call).Message);
        }

        private static RecordingSettings Settings(double freqStartMHz, double freqStopMHz, int numFreqPoints, double rbw_khz)
        {
            return new RecordingSettings(new FrequencyRange(freqStartMHz, freqStopMHz, numFreqPoints), rbw_khz, TxMode.LOW_RATE);
        }

        [Fact]
        public void OpenDevice()
        {
            // A missing config file is rejected by SetConfigFile itself, before Init is reached.
            AssertFails("Failure: VTRIG_U_BAD_CONFIG", () => vtrigU.SetConfigFile("/nonexistent/vtrigU.config"));
            Open();
            Assert.Equal(20, vtrigU.GetNPairs(TxMode.HIGH_RATE));
        }

        [Fact]
        public void ApplyAndReadBackSettings()
        {
            Open();
            vtrigU.ApplySettings(62000, 69000, 150, 80, TxMode.MED_RATE);
            RecordingSettings settings = vtrigU.GetSettings();
            Assert.Equal(62000, settings.freqRange.freqStartMHz);
            Assert.Equal(69000, settings.freqRange.freqStopMHz);
            Assert.Equal(150, settings.freqRange.numFreqPoints);
            Assert.Equal(80, settings.rbw_khz);
            Assert.Equal(TxMode.MED_RATE, settings.txMode);

            // A start above the stop is rejected by ApplySettings with this message.
            AssertFails("Failure: VTRIG_U_INPUTERR__INVALID_SETTINGS", () => vtrigU.ApplySettings(69000, 62000, 150, 80, TxMode.MED_RATE));
        }

        [Fact]
        public void ValidateSettingsWithoutApplying()
        {
            Open();
            vtrigU.ApplySettings(62000, 69000, 150, 80, TxMode.HIGH_RATE);
            vtrigU.ValidateSettings(Settings(61000, 65000, 100, 50));
            // ValidateSettings leaves the applied settings alone: the start stays 62000, not the
            // validated 61000.
            Assert.Equal(62000, vtrigU.GetSettings().freqRange.freqStartMHz);

            AssertFails("Failure: VTRIG_U_SETTINGS__RBW_OUT_OF_RANGE", () => vtrigU.ValidateSettings(Settings(61000, 65000, 100, 5000)));
        }

        [Fact]
        public void SettingsAtTheDeviceLimits()
        {
            FrequencyLimits freq = vtrigU.GetFrequencyLimits();
            RbwLimits rbw = vtrigU.GetRbwLimits();
            // The exact limits pass while one MHz over the maximum fails, so the limits are
            // inclusive; this test reads the limits without calling Open.
            vtrigU.ValidateSettings(Settings(freq.min_MHz, freq.max_MHz, freq.nPointsMax, rbw.max_KHz));

            AssertFails("Failure: VTRIG_U_SETTINGS__FREQ_OUT_OF_RANGE", () => vtrigU.ValidateSettings(Settings(freq.min_MHz, freq.max_MHz + 1, freq.nPointsMax, rbw.max_KHz)));
        }

        [Fact]
        public void FrequencyVector()
        {
            Open();
            vtrigU.ApplySettings(62000, 69000, 150, 80, TxMode.HIGH_RATE);
            double[] freqVector = vtrigU.GetFreqVector_MHz();
            Assert.Equal(150, freqVector.Length);
            // Both endpoints are among the 150 values, the first and the last.
            Assert.Equal(62000, freqVector[0]);
            Assert.Equal(69000, freqVector[149]);
        }

        [Fact]
        public void AntennaPairs()
        {
            Open();
            AntennaPair[] pairs = vtrigU.GetAntennaPairs(TxMode.MED_RATE);
            Assert.Equal(vtrigU.GetNPairs(TxMode.MED_RATE), pairs.Length);
            for (int i = 0; i < pairs.Length; i++)
            {
                // A pair's id is its index in the order GetAntennaPairs returns.
                Assert.Equal(i, vtrigU.GetPairId(TxMode.MED_RATE, pairs[i].tx, pairs[i].rx));
            }

            // Transmitter 2 with receiver 1 is not accepted as a HIGH_RATE pair.
            AssertFails("Failure: VTRIG_U_INPUTERR__OUT_OF_RANGE", () => vtrigU.GetPairId(TxMode.HIGH_RATE, 2, 1));
        }

        [Fact]
        public void RecordAndFetch()
        {
            Open();
            vtrigU.ApplySettings(62000, 69000, 150, 80, TxMode.HIGH_RATE);
            // Applied settings alone are not enough; fetching before Record fails.
            AssertFails("Failure: VTRIG_U_USERERR__NO_RECORDING", () => vtrigU.GetRecordingResult(SignalCalibration.DEFAULT_CALIBRATION));

            vtrigU.Record();
            double[] calibrated = vtrigU.GetRecordingResult(SignalCalibration.DEFAULT_CALIBRATION);
            double[] uncalibrated = vtrigU.GetRecordingResult(SignalCalibration.NO_CALIBRATION);
            // 20 pairs times 150 points times 2 doubles gives 6000.
            Assert.Equal(20 * 150 * 2, calibrated.Length);
            // Transposed: pair 3, point 7 stands at 2 * (7 * 20 + 3).
            Assert.Equal(3, calibrated[2 * (7 * 20 + 3)]);
            // The test expects the real part to hold the pair index and the imaginary part the
            // point index.
            Assert.Equal(7, calibrated[2 * (7 * 20 + 3) + 1]);
            Assert.NotEqual(calibrated, uncalibrated);
        }

        [Fact]
        public void LogAndShutdown()
        {
            Open();
            string logFile = Path.GetTempFileName();
            Assert.Equal(VTRIG_U_RESULT.VTRIG_U_SUCCESS, vtrigU_Hidden.EnableLog(logFile));
            vtrigU.GetNPairs(TxMode.LOW_RATE);
            // The log file is read back after one call and must hold an entry for it.
            Assert.Contains("vtrigU_GetNPairs 0", File.ReadAllText(logFile));

            Assert.Equal(VTRIG_U_RESULT.VTRIG_U_SUCCESS, vtrigU_Hidden.Shutdown());
            // After Shutdown, calls fail until Init runs again; LOW_RATE then reports 400 pairs.
            AssertFails("Failure: VTRIG_U_USERERR__NOT_INITIALIZED", () => vtrigU.Record());
            vtrigU.Init();
            Assert.Equal(400, vtrigU.GetNPairs(TxMode.LOW_RATE));
        }
    }
}
