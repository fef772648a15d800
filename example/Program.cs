/*
 * Calls the driver in the order its state needs: an optional config path before Init, Init before
 * any settings, ApplySettings before reading the settings, frequency vector or antenna pairs, and
 * Record before GetRecordingResult. A failing call throws, so the first failure skips the
 * remaining steps and the run exits with 1.
 */
namespace vtrigU.Example
{
    using System;

    /// <summary>
    /// Opens the driver, applies settings, records one frame and shuts the driver down, printing
    /// what each step hands back.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // Without a config path, Init falls back to the driver's default config file.
                if (args.Length > 0)
                {
                    vtrigU.SetConfigFile(args[0]);
                }
                vtrigU.Init();
                // Arguments are start MHz, stop MHz, point count, RBW in kHz and mode, in the
                // order GetSettings reads them back: 62000 to 69000 MHz over 150 points at 80 kHz.
                vtrigU.ApplySettings(62000, 69000, 150, 80, TxMode.HIGH_RATE);

                RecordingSettings settings = vtrigU.GetSettings();
                Console.WriteLine("Settings: {0} to {1} MHz, {2} points, RBW {3} kHz, {4}",
                    settings.freqRange.freqStartMHz, settings.freqRange.freqStopMHz,
                    settings.freqRange.numFreqPoints, settings.rbw_khz, settings.txMode);

                double[] freqVector = vtrigU.GetFreqVector_MHz();
                Console.WriteLine("Frequency vector: {0} values, {1} to {2} MHz",
                    freqVector.Length, freqVector[0], freqVector[freqVector.Length - 1]);

                AntennaPair[] pairs = vtrigU.GetAntennaPairs(settings.txMode);
                Console.WriteLine("Antenna pairs: {0}", pairs.Length);
                // Reading three pairs relies on the mode having at least three; the tests expect
                // 20 for HIGH_RATE.
                for (int i = 0; i < 3; i++)
                {
                    Console.WriteLine("  tx {0}, rx {1}: pair id {2}", pairs[i].tx, pairs[i].rx,
                        vtrigU.GetPairId(settings.txMode, pairs[i].tx, pairs[i].rx));
                }

                vtrigU.Record();
                // With 20 pairs and 150 points the tests expect 20 * 150 * 2 = 6000 doubles here.
                double[] result = vtrigU.GetRecordingResult(SignalCalibration.DEFAULT_CALIBRATION);
                Console.WriteLine("Recording result: {0} doubles", result.Length);
                for (int i = 0; i < 3; i++)
                {
                    // Each sample is two doubles, real then imaginary, so sample i sits at 2i and
                    // 2i+1.
                    Console.WriteLine("  sample {0}: {1} + {2}i", i, result[2 * i], result[2 * i + 1]);
                }

                // Shutdown returns a result code, which is printed as it stands.
                Console.WriteLine("Shutdown: {0}", vtrigU_Hidden.Shutdown());
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
