/*
 * Keeps the state for an exposure search built on the autofocus image stack: a valid exposure
 * range, a retry counter with its limit, and history arrays of SIZE_OF_HISTORY entries.
 * BeginAutoExposureTesting or ClearRetryCounter resets the counter and limit before a run.
 * GetNewExpTime turns one intensity reading into the next exposure time, clamped to the range set
 * by SetValidExposureTimeRange. GetRecommendedExposureTimeOnFocusedImage takes the image at
 * whatever BestFocusIndex the focus step left.
 */
using System.Runtime.InteropServices;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    public partial class AutoExposureManagedLayer: AutoFocuserManagedLayer
    {
		/// <summary>
		/// Compares one measured intensity with the target band; PreviousIntensityStatus starts at
		/// eBegin, so the first comparison has no earlier result.
		/// </summary>
		enum EIntensityTestStatus
		{
			eBegin = 0,
			eIntensityInRange = 1,
			eIntensityBelowRange = 2,
			eIntensityAboveRange = 3
		}

		public enum EAutoExposureStatusResults
		{
			eSuccess = 0,
			eTryAgain = 1,
			eFailedTooDim = 2,
			eFailedTooBright = 3,
			eFailedTooManyAttempts = 4,
			eWrongParameters = 5,
			eReconfirmationFailed = 6,
			// The names StateMachine.AutoExposureControl uses.
			eET_Success = eSuccess,
			eET_Pending = eTryAgain
		};
        int[] Histogram;
        double LowestExposureTime;
        double HighestExposureTime;
        int RetryCounter;
        int MaxRetryCount;
        /// <summary>
        /// Sets the length of both history arrays and is the ceiling ClearRetryCounter puts on
        /// MaxRetryCount.
        /// </summary>
        const int SIZE_OF_HISTORY = 16;

        double[] HistoryExposureTimes;
		double[] HistoryIntensities;

		bool[][,] TooBrightOrTooDimFlags;

		EIntensityTestStatus PreviousIntensityStatus;
		bool IsConsistentLowOrHigh;

		private void KillNativeObjects()
		{
		}

		// constructor
		public AutoExposureManagedLayer(int width, int height, int depth, int stackdepth) : base(width, height, depth, stackdepth)
		{
			LowestExposureTime = 0.0;
			// 1e99 leaves the upper clamp in GetNewExpTime open until SetValidExposureTimeRange
			// gives a real bound.
			HighestExposureTime = 1e99;
			MaxRetryCount = SIZE_OF_HISTORY;

			HistoryExposureTimes = new double[SIZE_OF_HISTORY];
			HistoryIntensities = new double[SIZE_OF_HISTORY];
			RetryCounter = 0;
			PreviousIntensityStatus = EIntensityTestStatus.eBegin;
			IsConsistentLowOrHigh = true;
			TooBrightOrTooDimFlags = null;
		}


		private void SafeKillNativeObject()
		{
		}

        /// <summary>
        /// There is no check that low &lt;= high. GetNewExpTime applies the high bound first and
        /// the low bound last, so low 5 with high 3 returns 5.
        /// </summary>
        public void SetValidExposureTimeRange(double low, double high)
        {
            LowestExposureTime = low;
            HighestExposureTime = high;
        }

        public void BeginAutoExposureTesting()
        {
            // Fixed at 10 here without the cap, which is below SIZE_OF_HISTORY.
            MaxRetryCount = 10;
            RetryCounter = 0;
            PreviousIntensityStatus = EIntensityTestStatus.eBegin;
			IsConsistentLowOrHigh = true;
		} //BeginAutoExposureTesting()


		public void ClearRetryCounter(int MaxCount)
        {
            RetryCounter = 0;
            MaxRetryCount = SIZE_OF_HISTORY;
            // Caps the limit at the history length: MaxCount 8 gives 8, and MaxCount 20 gives 16.
            if (MaxCount < SIZE_OF_HISTORY)
                MaxRetryCount = MaxCount;
        }

        public AutoExposureManagedLayer.EAutoExposureStatusResults
            GetRecommendedExposureTimeOnFocusedImage(double givenExpTime,
                                                     double targetIntensityLow,
                                                     double targetIntensityDesired,
                                                     double targetIntensityHigh,
                                                     [MarshalAs(UnmanagedType.U1)] bool wellUniformityExpected,
                                                     ref double recommendExpTime)
        {
            // The local copy shadows the field. It passes true as the third argument and gets the
            // result back through recommendExpTime by ref.
            int BestFocusIndex = this.BestFocusIndex;
            return this.GetRecommendedExposureTime(BMImageStack[BestFocusIndex],
                                                    givenExpTime,
                                                    true,
                                                    targetIntensityLow,
                                                    targetIntensityDesired,
                                                    targetIntensityHigh,
                                                    wellUniformityExpected,
                                                    ref recommendExpTime);
        }

        public int[] GetHistogram()
        {
            // Returns the field reference itself, so callers see later changes to it.
            return this.Histogram;
        }
		
		double GetNewExpTime(double targetIntensity, double currentIntensity, double currentExpoTime, [MarshalAs(UnmanagedType.U1)] bool imageIsSaturated)
		{
			double nextExpoTime;
			double candidate;

			// A ratio needs a positive intensity. Zero or negative intensity quadruples the time,
			// for example 10 to 40, before the same clamping. With target 128, current 64 and time
			// 10, the factor is 2 and the result is 20.
			if (currentIntensity > 0.0)
			{
				// normal non-checker, non-simple picture
				double exptimeFactor = targetIntensity / currentIntensity;
				nextExpoTime = exptimeFactor * currentExpoTime;
				// A saturated image never gets a longer exposure: the code takes the smaller of
				// the current and proposed times and divides by 1.05, so 10 and 20 give 10/1.05 ≈
				// 9.52.
				if (imageIsSaturated)
				{
					double candidate1;
					if (currentExpoTime < nextExpoTime)
						candidate1 = currentExpoTime;
					else
						candidate1 = nextExpoTime;
					nextExpoTime = candidate1 / 1.05;
				}
			}
			else
			{
				// we are probably using a checkerboard which has
				//high bright, flat dark => 0 average gray level.
				// Go for a definitively dim condition for now.
				nextExpoTime = currentExpoTime * 4.0;
			}

			if (nextExpoTime < HighestExposureTime)
					candidate = nextExpoTime;
				else
					candidate = HighestExposureTime;

			if (candidate > LowestExposureTime)
					return (candidate);
			else
				return (LowestExposureTime);
		}//GetNewExpTime()

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing true, the try returns at once but the finally still runs
            // base.Dispose(true), so the base.Dispose(false) block below is skipped.
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
            }
            finally
            {
                base.Dispose(false);
            }
        }

    }
}
