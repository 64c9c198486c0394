/*
 * Converts a number of positive chambers (hits) out of a fixed chamber total into an estimated
 * true count, together with percentiles, ratios and differences of such estimates. For each hit
 * count, GetHistogram uses EstimationProb to build an unnormalized weight for every candidate
 * count k and caches the result. The public methods read either a weighted mean or a cumulative
 * percentile from that array. Ratio and difference distributions pair up two count histograms
 * between the bounds found by Get99p9pLocations, and they are cached as well. All three caches
 * belong to one chamber total and OpID; changing either property drops them so they are rebuilt on
 * the next call.
 */
using System;
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// Cache entry for one capped hit count: p[k] is the weight of a true count k, and dSum is the
    /// total of p.
    /// </summary>
    class ProbabilityHistogram
    {
        public int nCount = 0;
        public double[] p = null;
        public double dSum = 0;
    }
    /// <summary>
    /// Cache entry for a pair of hit counts: bin k of p stands for the ratio dStart + k·dInc.
    /// </summary>
    class RatioProbabilityHistogram
    {
        public int nCount1 = 0;
        public int nCount2 = 0;
        public double[] p = null;
        public double dSum = 0;
        public double dStart = 0.0;
        public double dInc = 0.0;
    }
    /// <summary>
    /// Cache entry for a pair of hit counts: index k of p stands for the difference dStart + k.
    /// </summary>
    class DifferenceProbabilityHistogram
    {
        public int nCount1 = 0;
        public int nCount2 = 0;
        public double[] p = null;
        public double dSum = 0;
        public double dStart = 0.0;
    }

    public class PoissonStatistics
    {
        private const int nMinProbabilityHistSize = 10000;
        private const double dProbabilityThre = 1E-10;
        private const int nRatioProbabilityHistSize = 2000;
        private const int nLargestMultipleRatio = 100;
        /// <summary>
        /// Length of every single-count histogram: at least 10000, or five times the chamber total
        /// when that is larger. Get99p9pLocations scans exactly this many entries.
        /// </summary>
        private int nProbabilityHistSize = 10000;

        private int m_nTotalNumChamber;
        private List<ProbabilityHistogram> m_Histograms = null;
        private List<RatioProbabilityHistogram> m_RatioHistograms = null;
        private List<DifferenceProbabilityHistogram> m_DiffHistograms = null;

        private int m_nOpID = -1;
        public int OpID
        {
            set
            {
                // Setting a different OpID discards every cached histogram, while setting the same
                // value keeps them.
                if (m_nOpID != value)
                {
                    m_Histograms = null;
                    m_RatioHistograms = null;
                    m_DiffHistograms = null;
                }
                m_nOpID = value;
            }
        }

        public PoissonStatistics(int nTotalNumChamber)
        {
            m_nTotalNumChamber = nTotalNumChamber;
            // Example: 100 chambers keep the size at 10000, while 4000 chambers raise it to 20000.
            nProbabilityHistSize = Math.Max(nMinProbabilityHistSize, nTotalNumChamber * 5);
        }
        public int TotalNumChamber
        {
            get
            {
                return m_nTotalNumChamber;
            }
            set
            {
                // A different count discards all cached histograms and resizes the histogram length.
                if (m_nTotalNumChamber != value)
                {
                    m_Histograms = null;
                    m_RatioHistograms = null;
                    m_DiffHistograms = null;
                }
                m_nTotalNumChamber = value;
                nProbabilityHistSize = Math.Max(nMinProbabilityHistSize, value * 5);
            }
        }

        public int CalculatePoissonCorrectedCount(int nNumHits)
        {
            // Zero hits return 0 at once without building a histogram.
            if (nNumHits == 0) return 0;

            double dSum = 0;
            double[] counts = GetHistogram(nNumHits, ref dSum);

            double dMeanCopyNum = GetMeanOfHistogram(counts);

            // The weighted mean of the candidate counts is rounded half up, so 69.5 becomes 70.
            return (int)(dMeanCopyNum + 0.5);
        }

        public int CalculatePoissonCorrectedCountPercentile(int nNumHits, double percentile)
        {
            if (nNumHits == 0) return 0;

            double dSum = 0;
            double[] counts = GetHistogram(nNumHits, ref dSum);

            // The threshold is that share of the histogram total; for example, percentile 50 with
            // dSum 2.0 gives 1.0.
            double dThre = dSum * percentile / 100.0;

            return GetPercentileIndex(counts, dThre);
        }

        public double CalculatePoissonCorrectedRatio(int nCount1, int nCount2)
        {
            double dRatio = -1.0;
            // The result is −1 whenever nCount2 is 0, 0 when only nCount1 is 0, and otherwise the
            // quotient of the two rounded corrected counts.
            if (nCount2 > 0 && nCount1 > 0)
            {
                dRatio = (double)CalculatePoissonCorrectedCount(nCount1) / CalculatePoissonCorrectedCount(nCount2);
            }
            //Ensure that if the value is zero, we remain zero
            else if (nCount2 > 0 && nCount1 == 0)
            {
                dRatio = 0;
            }
            if (dRatio > 0)
            {
                //Truncate the copy number to 3 decimals
                dRatio = (int)(dRatio * 1000 + 0.5) / 1000.0;
            }
            return dRatio;
        }

        public double CalculatePoissonCorrectedRatioPercentile(int nCount1, int nCount2, double percentile)
        {
            double dRatio = -1.0;
            if (nCount2 > 0 && nCount1 > 0)
            {
                double dSum = 0;
                double dStart = 0;
                double dInc = 0;
                double[] ratios = GetRatioHistogram(nCount1, nCount2, ref dSum, ref dStart, ref dInc);

                double dThre = dSum * percentile / 100.0;

                // The percentile bin is mapped back to a ratio value using the bin start and bin
                // width.
                dRatio = GetPercentileIndex(ratios, dThre) * dInc + dStart;
            }
            //Ensure that if the value is zero, we remain zero
            else if (nCount2 > 0 && nCount1 == 0)
            {
                dRatio = 0;
            }
            if (dRatio > 0)
            {
                //Truncate the copy number to 3 decimals
                dRatio = (int)(dRatio * 1000 + 0.5) / 1000.0;
            }
            return dRatio;
        }

        public double CalculatePoissonCorrectedDifference(int nCount1, int nCount2)
        {
            // Each count is rounded separately before subtracting, so the result is always a whole
            // number.
            return (CalculatePoissonCorrectedCount(nCount1) - CalculatePoissonCorrectedCount(nCount2));
        }

        public double CalculatePoissonCorrectedDifferencePercentile(int nCount1, int nCount2, double percentile)
        {
            double dDifference = -1.0;
            // If either count is 0 there is no difference histogram, so each side's percentile is
            // taken on its own, and a zero side contributes 0.
            if (nCount1 == 0 || nCount2 == 0)
            {
                dDifference = CalculatePoissonCorrectedCountPercentile(nCount1, percentile) -
                              CalculatePoissonCorrectedCountPercentile(nCount2, percentile);
            }
            else
            {
                double dSum = 0;
                double dStart = 0;
                double[] differences = GetDifferenceHistogram(nCount1, nCount2, ref dSum, ref dStart);

                double dThre = dSum * percentile / 100.0;

                // Adding dStart turns the bin index back into a signed difference.
                dDifference = GetPercentileIndex(differences, dThre) + dStart;
            }

            return dDifference;
        }

        private double[] GetHistogram(int nCount, ref double dSum)
        {
            double[] p = null;

            // Hits are capped at 95% of the chambers, rounded, so the log below never sees 1 −
            // dProb = 0. With 100 chambers, any count above 95 is treated as 95.
            nCount = Math.Min(nCount, (int)((double)m_nTotalNumChamber * 0.95 + 0.5));

            if (m_Histograms != null)
            {
                // Linear search of the cache; if several entries matched, the last one would win.
                for (int i = 0; i < m_Histograms.Count; i++)
                {
                    ProbabilityHistogram ph = m_Histograms[i];
                    if (ph != null && ph.nCount == nCount)
                    {
                        p = ph.p;
                        dSum = ph.dSum;
                    }
                }
            }

            if (p == null)
            {
                dSum = 0;

                p = new double[nProbabilityHistSize];

                double dProb = (double)nCount / m_nTotalNumChamber;

                // nNum is the count whose expected occupancy equals the observed fraction, which
                // is the peak of EstimationProb. For example, 100 chambers with 50 hits give
                // −100·ln 0.5 ≈ 69.3, so nNum is 69.
                int nNum = (int)(-1 * m_nTotalNumChamber * Math.Log(1 - dProb)); //poisson value
                nNum = Math.Min(nNum, nProbabilityHistSize - 1);

                // Entries are filled outward from the peak, and each walk stops after the first
                // value below 1e-10 of the peak value, leaving the far tails at zero.
                double dIncremental = EstimationProb(nNum, nCount) * dProbabilityThre;

                for (int i = 0; i < nProbabilityHistSize; i++) p[i] = 0.0;

                for (int i = nNum; i >= 0; --i)
                {
                    p[i] = EstimationProb(i, nCount);
                    dSum += p[i];
                    if (p[i] < dIncremental) break;
                }
                for (int i = nNum + 1; i < nProbabilityHistSize; i++)
                {
                    p[i] = EstimationProb(i, nCount);
                    dSum += p[i];
                    if (p[i] < dIncremental) break;
                }
                //
                ProbabilityHistogram ph = new ProbabilityHistogram();
                ph.nCount = nCount;
                ph.dSum = dSum;
                ph.p = p;

                if (m_Histograms == null) m_Histograms = new List<ProbabilityHistogram>();
                m_Histograms.Add(ph);
            }

            return p;
        }

        private double[] GetRatioHistogram(int nCount1, int nCount2, ref double dSum, ref double dStart, ref double dInc)
        {
            double[] p = null;

            if (nCount1 == 0 || nCount2 == 0)
            {
                return null;
            }

            nCount1 = Math.Min(nCount1, (int)((double)m_nTotalNumChamber * 0.95 + 0.5));
            nCount2 = Math.Min(nCount2, (int)((double)m_nTotalNumChamber * 0.95 + 0.5));

            if (m_RatioHistograms != null)
            {
                for (int i = 0; i < m_RatioHistograms.Count; i++)
                {
                    RatioProbabilityHistogram ph = m_RatioHistograms[i];
                    if (ph != null && ph.nCount1 == nCount1 && ph.nCount2 == nCount2)
                    {
                        p = ph.p;
                        dSum = ph.dSum;
                        dStart = ph.dStart;
                        dInc = ph.dInc;
                    }
                }
            }

            if (p == null)
            {
                double dSum1 = 0, dSum2 = 0;
                double[] p1 = GetHistogram(nCount1, ref dSum1);
                double[] p2 = GetHistogram(nCount2, ref dSum2);
                int nIndex1, nIndex2;
                double p99_9pV, p0_01pV;
                // These calls find the bounds of each histogram's central mass: nIndex1..nIndex2
                // for the first count and nIndex3..nIndex4 for the second.
                Get99p9pLocations(p1, dSum1, out nIndex1, out p0_01pV, out nIndex2, out p99_9pV);

                int nIndex3, nIndex4;
                double p99_9pV1, p0_01pV1;
                Get99p9pLocations(p2, dSum2, out nIndex3, out p0_01pV1, out nIndex4, out p99_9pV1);

                // The smallest ratio is the first count's low bound over the second count's high
                // bound; bounds 40..60 and 20..30 give 40/30 ≈ 1.333.
                dStart = (double)nIndex1 / nIndex4;

                double dRatio = 0;
                // The largest ratio is the first high bound over the second low bound, 60/20 = 3
                // in the example. If the second low bound is 0, the top instead falls back to 100
                // times the ratio of the corrected counts.
                if (nIndex3 > 0) dRatio = (double)nIndex2 / nIndex3;
                else if (nCount1 > 0 && nCount2 > 0)
                {
                    var Poisson1 = CalculatePoissonCorrectedCount(nCount1);
                    var Poisson2 = CalculatePoissonCorrectedCount(nCount2);

                    double cpRatio = (double)Poisson1 / (double)Poisson2;

                    dRatio = cpRatio * nLargestMultipleRatio;
                }
                // 2000 equal bins span from start to top, each about 0.000833 wide in the example.
                dInc = (dRatio - dStart) / nRatioProbabilityHistSize;

                p = new double[nRatioProbabilityHistSize];
                for (int k = 0; k < nRatioProbabilityHistSize; k++) p[k] = 0;

                for (int i = nIndex1; i <= nIndex2; i++)
                {
                    for (int j = nIndex3; j <= nIndex4; j++)
                    {
                        // A pair with j = 0 has no finite ratio and is placed at the top value.
                        // Rounding picks the nearest bin, and anything beyond the last bin lands
                        // in that last bin.
                        double dRatio1 = dRatio; if (j > 0) dRatio1 = (double)i / j;
                        int k = (int)((dRatio1 - dStart) / dInc + 0.5);
                        if (k >= nRatioProbabilityHistSize) k = nRatioProbabilityHistSize - 1;
                        // The two counts are combined as independent, so each pair adds the
                        // product of its two weights.
                        p[k] += p1[i] * p2[j];
                    }
                }

                dSum = 0;
                for (int k = 0; k < nRatioProbabilityHistSize; k++) dSum += p[k];

                //
                RatioProbabilityHistogram ph = new RatioProbabilityHistogram();
                ph.nCount1 = nCount1;
                ph.nCount2 = nCount2;
                ph.p = p;
                ph.dSum = dSum;
                ph.dStart = dStart;
                ph.dInc = dInc;
                if (m_RatioHistograms == null) m_RatioHistograms = new List<RatioProbabilityHistogram>();
                m_RatioHistograms.Add(ph);
            }

            return p;
        }

        private double[] GetDifferenceHistogram(int nCount1, int nCount2, ref double dSum, ref double dStart)
        {
            double[] p = null;

            if (nCount1 == 0 || nCount2 == 0)
            {
                return null;
            }

            // These counts are limited to one below the chamber total for the cache key;
            // GetHistogram still applies its own 95% cap.
            nCount1 = Math.Min(nCount1, m_nTotalNumChamber - 1);
            nCount2 = Math.Min(nCount2, m_nTotalNumChamber - 1);

            if (m_DiffHistograms != null)
            {
                for (int i = 0; i < m_DiffHistograms.Count; i++)
                {
                    DifferenceProbabilityHistogram ph = m_DiffHistograms[i];
                    if (ph != null && ph.nCount1 == nCount1 && ph.nCount2 == nCount2)
                    {
                        p = ph.p;
                        dSum = ph.dSum;
                        dStart = ph.dStart;
                    }
                }
            }

            if (p == null)
            {
                double dSum1 = 0, dSum2 = 0;
                double[] p1 = GetHistogram(nCount1, ref dSum1);
                double[] p2 = GetHistogram(nCount2, ref dSum2);
                int nIndex1, nIndex2;
                double p99_9pV, p0_01pV;
                Get99p9pLocations(p1, dSum1, out nIndex1, out p0_01pV, out nIndex2, out p99_9pV);

                int nIndex3, nIndex4;
                double p99_9pV1, p0_01pV1;
                Get99p9pLocations(p2, dSum2, out nIndex3, out p0_01pV1, out nIndex4, out p99_9pV1);

                // Differences run from low1 − high2 to high1 − low2. Bounds 40..60 and 20..30 give
                // nInter 10 and nSize 60 − 20 − 10 + 1 = 31, covering differences 10 to 40.
                int nInter = nIndex1 - nIndex4;
                int nSize = nIndex2 - nIndex3 - nInter + 1;
                p = new double[nSize];
                for (int k = 0; k < nSize; k++) p[k] = 0;

                dStart = nInter;

                for (int i = nIndex1; i <= nIndex2; i++)
                {
                    for (int j = nIndex3; j <= nIndex4; j++)
                    {
                        // k = i − j − nInter always stays within 0..nSize − 1, because i and j
                        // stay inside their bounds.
                        int k = i - j - nInter;
                        p[k] += p1[i] * p2[j];
                    }
                }

                dSum = 0;
                for (int k = 0; k < nSize; k++) dSum += p[k];

                //
                DifferenceProbabilityHistogram ph = new DifferenceProbabilityHistogram();
                ph.nCount1 = nCount1;
                ph.nCount2 = nCount2;
                ph.p = p;
                ph.dSum = dSum;
                ph.dStart = nInter;
                if (m_DiffHistograms == null) m_DiffHistograms = new List<DifferenceProbabilityHistogram>();
                m_DiffHistograms.Add(ph);
            }

            return p;
        }

        private int GetPercentileIndex(double[] p, double dThre)
        {
            double dSum = 0;
            for (int i = 0; i < p.Length; ++i)
            {
                dSum += p[i];
                // Returns the index just before the one where the running total first exceeds the
                // threshold, floored at 0. For p = 0.2, 0.5, 0.3 with threshold 0.5, the total
                // exceeds at index 1 and 0 is returned; if the total never exceeds the threshold,
                // the result is −1.
                if (dSum > dThre) return Math.Max(0, i - 1);
            }

            // should notbe able to get here, but just in case
            return -1;
        }

        private double GetMeanOfHistogram(double[] p)
        {
            double dMeanCopyNum = 0;
            double dSum = 0;

            for (int i = 0; i < p.Length; i++) //Added for mean value.
            {
                dMeanCopyNum += i * p[i];
                dSum += p[i];
            }

            // The weights need not sum to 1, so the index-weighted sum is divided by their total;
            // an all-zero array yields −1.
            if (dSum > 0) dMeanCopyNum = dMeanCopyNum / dSum;
            else dMeanCopyNum = -1;

            return dMeanCopyNum;
        }

        private void Get99p9pLocations(double[] p, double dSum, out int nL, out double dLP, out int nU, out double dUP)
        {
            // The bounds keep the middle 99.9% of the mass. nL is the last index whose running
            // total is still below 0.05%, and nU is the first index whose running total exceeds
            // 99.95%; each stays 0 if not reached.
            var l = dSum * 0.0005;
            var u = dSum * 0.9995;

            nL = nU = 0;
            dLP = 0.0;
            dUP = 0.0;

            double tmpSum = 0;

            for (int i = 0; i < nProbabilityHistSize; i++)
            {
                tmpSum += p[i];
                if (tmpSum < l)
                {
                    dLP = tmpSum;
                    nL = i;
                }
                else if (tmpSum > u)
                {
                    nU = i;
                    // dLP is the mass up to and including nL, and dUP is the mass from nU upward.
                    dUP = dSum - tmpSum + p[i];
                    break;
                }
            }
        }

        private double EstimationProb(int k, int nHits)
        {
            // dLambda is the fraction of chambers expected to be occupied when k copies spread at
            // random. The weight is a Gaussian in dLambda around the observed fraction, with
            // binomial spread, multiplied by 1 − dLambda. For example, 100 chambers and 50 hits
            // give dStd = sqrt(0.25/100) = 0.05.
            double dLambda = 1 - Math.Exp(-1.0 * k / m_nTotalNumChamber);

            double dProb = (double)nHits / m_nTotalNumChamber;
            double dStd = Math.Sqrt(dProb * (1 - dProb) / m_nTotalNumChamber);

            double prob = Math.Exp(-1.0 * (dLambda - dProb) * (dLambda - dProb) / (2.0 * dStd * dStd)) * (1 - dLambda);

            return prob;
        }

        private double PoissonProb(double dLambda, int k)
        {
            double dExtra = 0;

            // For k ≥ 2, dExtra approximates ln k! as k ln k − k + ln(k(1 + 4k(1 + 2k)))/6 + ln π
            // / 2; for 0 and 1, ln k! is exactly 0.
            if (k >= 2)
            {
                double dPart1 = k * Math.Log((double)k) - k;
                double dPart2 = Math.Log(k * (1.0 + 4.0 * k * (1.0 + 2.0 * k)))
                                / 6.0;
                double dPart3 = Math.Log(Math.PI) / 2.0;
                dExtra = dPart1 + dPart2 + dPart3;
            }

            // Returns the Poisson probability e^−λ·λ^k / k!, evaluated in log space.
            return Math.Exp(-dLambda + k * Math.Log(dLambda) - dExtra);
        }
    }
}
