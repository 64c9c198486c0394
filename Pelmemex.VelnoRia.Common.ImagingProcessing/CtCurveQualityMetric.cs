/*
 * Scores how closely the per-sample steps of a curve follow bell-shaped templates around their
 * steepest rise. GetQualityMetric takes differences of the input and finds the largest positive
 * step. It brackets that step with a start sample and an end sample, then correlates the steps
 * with two Gaussian templates for each candidate start. A corner set beforehand through the
 * write-only Corner property can widen the range of candidate starts. The best score is returned,
 * or zero when the curve never rises.
 */
using System;
using System.Linq;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    public class CtCurveQualityMetric
    {
        #region Constructor
        /// <summary>
        /// Sample count of the most recent input, reassigned at the start of each GetQualityMetric
        /// call.
        /// </summary>
        private int N;
        /// <summary>
        /// Optional start sample for the rise, where -1 means unset. It is used only when it lies
        /// from 1 up to the index of the largest step; any other value falls back to the automatic
        /// start.
        /// </summary>
        protected int corner;

        public CtCurveQualityMetric()
        {
            N = 0;
            this.corner = -1;
        }

        public int Corner
        {
            set { this.corner = value; }
        }
        #endregion

        #region public method
        /// <summary>
        /// Returns 0 when no step is positive, which includes a single-sample input whose step
        /// array is empty.
        /// </summary>
        public double GetQualityMetric(double[] data)
        {
            double maxAmplitude = 0;
            double maxIncrement = 0;
            int maxIndex = -1;

            N = data.Length;

            // increment[i] is the step from sample i to i+1, so the array holds one element fewer
            // than data.
            double[] increment = new double[N - 1];
            for (int i = 0; i < N - 1; ++i)
            {
                increment[i] = data[i + 1] - data[i];
            }

            // The strict comparison keeps the first occurrence of the largest step, and maxIndex
            // stays -1 when no step exceeds zero.
            for (int i = 0; i < N - 1; ++i)
            {
                if (increment[i] > maxIncrement)
                {
                    maxIncrement = increment[i];
                    maxIndex = i;
                }
            }

            if (maxIndex >= 0)
            {
                // End of the rise is the first step at or after the peak that falls to 10% of it,
                // or the last step if none does. For steps [0,1,4,1,0], the peak 4 is at index 2
                // and D becomes 4.
                int D = N - 1;
                for (int i = maxIndex; i < N - 1; ++i)
                {
                    if (increment[i] <= 0.1 * maxIncrement)
                    {
                        D = i;
                        break;
                    }
                }
		
                // Start of the rise is found by searching back from the peak for a step at or
                // below 2% of it, defaulting to 0. A positive peak never qualifies itself, so in
                // the example F is 0.
                int F = 0;
                for (int i = maxIndex; i >= 0; --i)
                {
                    if (increment[i] <= 0.02 * maxIncrement)
                    {
                        F = i;
                        break;
                    }
                }

                bool useUserCorner = false;
                if(this.corner >= 1 && this.corner <= maxIndex)
                {
                    useUserCorner = true;
                } 

                int start_SamplerangeC;
                int end_SamplerangeC;
                // With a usable corner, every sample between it and F is tried as the start;
                // otherwise only F is tried.
                if(useUserCorner)
                {
	                start_SamplerangeC = Math.Min(F,this.corner)	;
	                end_SamplerangeC = Math.Max(F,this.corner)	;
                }
                else
                {
	                start_SamplerangeC = F	;
	                end_SamplerangeC = F	;
                }

                for (int sampleIndex = start_SamplerangeC; sampleIndex <= end_SamplerangeC; ++sampleIndex)
                {
                    double[] G = new double[N - 1];
                    double[] H = new double[N - 1];

                    // G is centred midway between the start and D, with a width of a quarter of
                    // their span. H peaks at the largest step, with separate widths for the rising
                    // and falling sides. With start 0 and D 4, C is 2 and E, J and K are all 1,
                    // then each is raised to the floor of 3.
                    double C = (D + sampleIndex) * 0.5;
                    double A = maxIndex;
                    double B = maxIndex;
		

                    double E = (D - sampleIndex) * 0.5 * 0.5;
                    double J = (A - sampleIndex) * 0.5;
                    double K = (D - B) * 0.5;

                    E = Math.Max(E, 3);
                    J = Math.Max(J, 3);
                    K = Math.Max(K, 3);

                    double U = 0;
                    double V = 0;
                    double W = 0;
                    double Z = 0;
                    double X = 0;
                    double Y = 0;
                    double L = 0;
                    double M = 0;

                    // When the centre plus 2.5 widths lies before N - 5, the last three steps are
                    // left out of every sum.
                    int end_index = N-1;
                    if (N - 5 > C + 2.5 * E)
                    {
                        end_index = N - 5 + 1;
                    }

                    // These running sums supply the means, the sums of squares and the cross
                    // products that the correlation needs.
                    for (int i = 0; i < end_index; ++i)
                    {
                        G[i] = Math.Exp(-(i - C) * (i - C) / E / E);
                        if (i <= maxIndex)
                        {
                            H[i] = Math.Exp(-(i - A) * (i - A) / J / J);
                        }
                        else
                        {
                            H[i] = Math.Exp(-(i - B) * (i - B) / K / K);
                        }

                        U += G[i];
                        V += G[i] * G[i];

                        W += H[i];
                        Z += H[i] * H[i];

                        X += increment[i];
                        Y += increment[i] * increment[i];

                        L += G[i] * increment[i];
                        M += H[i] * increment[i];
                    }

                    double P = U / end_index;
                    double Q = W / end_index;
                    double R = X / end_index;

                    // Each value is the squared correlation between a template and the steps, so
                    // its square root is the absolute correlation.
                    double T1 = (L - end_index * R * P) * (L - end_index * R * P) / (V - end_index * P * P) / (Y - end_index * R * R);
                    double T2 = (M - end_index * R * Q) * (M - end_index * R * Q) / (Z - end_index * Q * Q) / (Y - end_index * R * R);

                    T1 = Math.Sqrt(T1);
                    T2 = Math.Sqrt(T2);

                    // The centred template counts alone when it fits better; otherwise the two
                    // fits are averaged.
                    double T3 = 0;
                    if (T1 > T2)
                    {
                        T3 = T1;
                    }
                    else
                    {
                        T3 = 0.5 * (T1 + T2);
                    }

                    if (T3 > maxAmplitude)
                    {
                        maxAmplitude = T3;
                    }
                }
            }
            return maxAmplitude;
        }
        #endregion
    }
}
