/*
 * Two singletons that drive instrument hardware through other functional singletons.
 * ExcitationWaveLengthSelectionTesting moves the excitation filter wheel through its test
 * positions, reads the dose meter at each one, and retries up to 15 times until every pair of
 * positions gives clearly separated readings; it reports the try count and the per-position mean
 * and difference. Functional_ChipRunStatus_Control sets the red and green status outputs and
 * buzzer patterns on Functional_IO_CONTROL, and RunSuccessful only acts after RunStarted has
 * turned green on. Both classes create their instance lazily with double-checked locking on a
 * static lock object.
 */
using System;


namespace Pelmemex.VelnoRia.FunctionalControls
{

    /// <summary>
    /// To validate whether the excitation LED's are stable 
    /// </summary>
    public class ExcitationWaveLengthSelectionTesting
    {
        private static Object syncLock = new Object(); // For thread safety
        private static Object instance = null;
        public int ValidWaveLengthSelection(ref string szReport)
        {
            // The result is 0 when the wheel needs no testing, the try count when validation
            // passed, and the negated try count when all tries failed.
            int iValidTries = 0;
            szReport = "";
            if (FunctionalExcitationFilterWheel.GetSingleton().RequireWaveLengthSelectionTesting())
            {
                System.Collections.ArrayList lastElements;
                bool bValid = perform_validate(out iValidTries, out lastElements);
                // lastElements holds mean and difference interleaved, so Count / 2 is the number
                // of positions; means 100 and 80 with differences 1 and 2 give "Mean/Diff:
                // 100.00/1.00; 80.00/2.00}".
                szReport = "WaveLength Testing = {" + "# of Tries:" + iValidTries.ToString() + "; " + "Mean/Diff: ";
                for (int iIndex = 0; iIndex < lastElements.Count / 2; iIndex++)
                {
                    szReport = szReport + ((double)lastElements[2 * iIndex + 0]).ToString("0.00") + "/" + ((double)lastElements[2 * iIndex + 1]).ToString("0.00");
                    // Leaves out the separator after the last pair.
                    if (iIndex != lastElements.Count / 2 - 1)
                        szReport = szReport + "; ";
                }
                szReport = szReport + "}";
                if (bValid == false)
                    iValidTries = -iValidTries;
            }
            return iValidTries;
        }

        /// <summary>
        /// Cycles the excitation filter through the test positions and checks
        /// that the dose meter readings of every pair of positions are clearly distinct.
        /// </summary>
        /// <param name="n_tries">number of tries performed</param>
        /// <param name="l_rets">mean and difference of the readings per position</param>
        /// <returns>true if all positions could be distinguished</returns>
        private bool perform_validate(out int n_tries, out System.Collections.ArrayList l_rets)
        {
            FunctionalExcitationFilterWheel excitationWheel = FunctionalExcitationFilterWheel.GetSingleton();
            FunctionalEmissionFilterWheel emissionWheel = FunctionalEmissionFilterWheel.GetSingleton();
            Functional_Shutter_Excitation.GetSingleton();
            bool bValid = true;
            l_rets = null;
            n_tries = 0;
            if (excitationWheel.RequireWaveLengthSelectionTesting())
            {
                System.Collections.ArrayList positions = excitationWheel.GetWaveLengthTestingFilterPositions();
                int nPositions = positions.Count;
                double[] means = new double[nPositions];
                double[] diffs = new double[nPositions];
                // Wavelengths are compared against a start of 0.0, so the emission wheel is set
                // for the largest wavelength among the test positions; a negative position from
                // the lookup leaves the emission wheel where it is.
                double maxWaveLength = 0.0;
                for (int iIndex = 0; iIndex < nPositions; iIndex++)
                {
                    double waveLength = excitationWheel.GetWavelengthFromPosition((int)positions[iIndex]);
                    if (waveLength > maxWaveLength)
                        maxWaveLength = waveLength;
                }
                int emissionPosition = emissionWheel.GetPositionWithHighestWavelength(maxWaveLength);
                if (emissionPosition >= 0)
                    emissionWheel.SetFilterPosition(emissionPosition);

                // Starts false so the retry loop runs at least once; it stops at the first try
                // where every pair is distinct.
                bValid = false;
                int maxTries = 15;
                for (int iTry = 0; iTry < maxTries && !bValid; iTry++)
                {
                    // two passes: first records the readings, second gives mean and difference
                    for (int iPass = 0; iPass < 2; iPass++)
                    {
                        for (int iIndex = 0; iIndex < nPositions; iIndex++)
                        {
                            excitationWheel.SetFilterPosition((int)positions[iIndex]);
                            System.Threading.Thread.Sleep(150);
                            double reading = Functional_IO_CONTROL.GetSingleton().GetDoseMeterReadingWithPulse(0.02);
                            // Pass 0 stores the raw reading in means; pass 1 turns it into the
                            // spread and the average, e.g. readings 100 then 104 give diff 4 and
                            // mean 102.
                            if (iPass == 0)
                            {
                                means[iIndex] = reading;
                            }
                            else
                            {
                                diffs[iIndex] = Math.Abs(reading - means[iIndex]);
                                means[iIndex] = (reading + means[iIndex]) / 2.0;
                            }
                        }
                    }

                    bValid = true;
                    for (int iFirst = 0; iFirst < nPositions; iFirst++)
                    {
                        for (int iSecond = 0; iSecond < nPositions; iSecond++)
                        {
                            if (iFirst == iSecond)
                                continue;
                            // The required gap is the largest of 1.0, the two spreads added, and
                            // 0.5% of each mean added; for means 102 and 90 with diffs 4 and 1 it
                            // is max(1, 5, 0.96) = 5, and the gap of 12 passes.
                            double threshold = Math.Max(1.0, Math.Max(diffs[iFirst] + diffs[iSecond], means[iFirst] * 0.005 + means[iSecond] * 0.005));
                            if (Math.Abs(means[iFirst] - means[iSecond]) < threshold)
                                bValid = false;
                        }
                    }

                    // Results are kept only from the passing try or from the last try, so the
                    // report shows the readings the verdict was based on.
                    if (bValid || iTry == maxTries - 1)
                    {
                        l_rets = new System.Collections.ArrayList();
                        for (int iIndex = 0; iIndex < nPositions; iIndex++)
                        {
                            l_rets.Add(means[iIndex]);
                            l_rets.Add(diffs[iIndex]);
                        }
                    }
                    n_tries = iTry + 1;
                }
            }
            // Runs whether or not testing was required, so every call waits one camera readout
            // time.
            System.Threading.Thread.Sleep((int)(FunctionalImageCapture.GetSingleton().GetReadoutTimeInSecs() * 1000.0));
            return bValid;
        }

        /// <summary>
        /// Retrieve the singleton object for other classes to reference
        /// </summary>
        /// <returns></returns>
        public static ExcitationWaveLengthSelectionTesting GetSingleton()
        {
            // Double-checked locking: the unlocked test skips the lock once the instance exists,
            // and the second test stops two threads that both saw null from each creating one.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ExcitationWaveLengthSelectionTesting();
                    }
                }
            }
            return (ExcitationWaveLengthSelectionTesting)(instance);
        }

        /// <summary>
        /// After this, the next GetSingleton call creates a fresh instance.
        /// </summary>
        public static void ReleaseSingleton()
        {
            lock (syncLock)
            {
                instance = null;
            }
        }

        /// <summary>
        /// The constructor is public, so instances can also be made directly, apart from the
        /// singleton.
        /// </summary>
        public ExcitationWaveLengthSelectionTesting() { }
    }

    /// <summary>
    /// Used to enable/disable various status during Chip Run
    /// </summary>
    public class Functional_ChipRunStatus_Control
    {
        #region singleton creation and destructions
        private static Object syncLock = new Object(); // For thread safety
        private static Object instance = null;


        /// <summary>
        /// Avoid class being newed from outside scope
        /// </summary>
        private Functional_ChipRunStatus_Control() { }

        #endregion singleton creation and destructions
        /// <summary>
        /// Turns both status lights off.
        /// </summary>
        public void ResetRunStatus()
        {
            Functional_IO_CONTROL io = Functional_IO_CONTROL.GetSingleton();
            io.DO_STATUS_RED = false;
            io.DO_STATUS_GREEN = false;
        }


        public void RunStarted()             // Green
        {
            Functional_IO_CONTROL io = Functional_IO_CONTROL.GetSingleton();

            io.DO_STATUS_RED = false;
            io.DO_STATUS_GREEN = true;

        }



        /// <summary>
        /// Returns at once if red is already on, so repeated errors do not repeat the buzzer;
        /// otherwise it beeps 5 times for 300, 600, 900, 1200 and 1500 ms, each followed by a 1 s
        /// pause, blocking the caller for about 9.5 s.
        /// </summary>
        public void RunError()               // Red
        {
            Functional_IO_CONTROL io = Functional_IO_CONTROL.GetSingleton();

            if (io.DO_STATUS_RED == true)
                return;

            io.DO_STATUS_RED = true;
            io.DO_STATUS_GREEN = false;

            for (int i = 0; i < 5; i++)
            {
                io.DO_BUZZER_ENABLE = true;
                System.Threading.Thread.Sleep((i + 1) * 300);
                io.DO_BUZZER_ENABLE = false;
                System.Threading.Thread.Sleep(1000);
            }

        }


        /// <summary>
        /// Acts only while green is on, as RunStarted leaves it; it flashes green with a 100 ms
        /// beep three times, about 1.2 s in all, and ends with green off, so a second call does
        /// nothing.
        /// </summary>
        public void RunSuccessful()          // Green
        {
            Functional_IO_CONTROL io = Functional_IO_CONTROL.GetSingleton();
            if (io.DO_STATUS_GREEN != true)
                return;

            for (int i = 0; i < 3; i++)
            {
                io.DO_STATUS_GREEN = true;
                io.DO_BUZZER_ENABLE = true;
                System.Threading.Thread.Sleep(100);
                io.DO_BUZZER_ENABLE = false;
                io.DO_STATUS_GREEN = false;
                System.Threading.Thread.Sleep(300);
            }

            io.DO_STATUS_GREEN = false;
        }

        #region public methods

        /// <summary>
        /// Retrieve the singleton object for other classes to reference
        /// </summary>
        /// <returns></returns>
        public static Functional_ChipRunStatus_Control GetSingleton()
        {
            // Same double-checked locking as ExcitationWaveLengthSelectionTesting; this class has
            // no release method and its constructor is private.
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new Functional_ChipRunStatus_Control();
                    }
                }
            }
            return (Functional_ChipRunStatus_Control)instance;
        }
        #endregion
    }

}
