/*
 * Computes summary statistics of an array (median, mean, sample standard deviation, minimum and
 * maximum) and fits a least-squares straight line. Both methods report bad input through an
 * eAnalysisERROR code rather than an exception. Results go into caller-supplied ref outputs.
 */
using System;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    public class AlgHelper
    {
        /// <summary>
        ///  compute the simple statistics
        /// </summary>
        public static eAnalysisERROR BasicSatistics(double[] vInput, ref double dMedian, ref double dAve, ref double dStd, ref double dLow, ref double dHigh)
        {
            // Median, mean and deviation are reset before any check, so an empty input leaves them
            // at zero. A single value sets median and mean to that value and leaves dLow and dHigh
            // as the caller passed them.
            int totalItems = vInput.Length;
            dMedian = 0.0;
            dAve = 0.0;
            dStd = 0.0;
            double[] value = new double[totalItems];
            if (totalItems == 0)
            {
                return eAnalysisERROR.ERR_WRONG_INPUT_PARAM_VALUE;
            }
            if (totalItems == 1)
            {
                dMedian = vInput[0];
                dAve = vInput[0];
                return eAnalysisERROR.EA_SUCCESS;
            }
            dLow = vInput[0];
            dHigh = vInput[0];
            for (int i = 0; i < totalItems; i++)
            {
                value[i] = vInput[i];
                if (vInput[i] > dHigh)
                {
                    dHigh = vInput[i];
                }
                if (vInput[i] < dLow)
                {
                    dLow = vInput[i];
                }
            }
            // Sorting a copy leaves vInput untouched, and the median is taken from the middle of
            // the sorted copy. For example, [3,1,2] gives 2 and [4,1,3,2] gives (2+3)/2 = 2.5.
            Array.Sort(value); //it starts from 0
            if (totalItems % 2 != 0)//if the number is odd
            {
                dMedian = value[(totalItems / 2)];
            }
            else
            {
                dMedian = ((value[(totalItems / 2) - 1]) + value[totalItems / 2]) / 2;
            }
            int low = 0;
            int high = totalItems;
            double myAve = 0.0;
            double myStd = 0.0;
            for (int i = low; i < high; ++i)
            {
                myAve += value[i];
                myStd += value[i] * value[i];
            }
            // The sample deviation comes from the running sums. For 1,2,3 the sum is 6, the sum of
            // squares is 14 and the mean is 2, so (14 − 6·2)/(3 − 1) = 1 and dStd = 1.
            dAve = myAve / (high - low);
            dStd = 0.0;
            if ((high - low - 1) > 0)
            {
                dStd = Math.Sqrt((myStd - myAve * dAve) / (high - low - 1));
            }
            return eAnalysisERROR.EA_SUCCESS;
        }

        /// <summary>
        /// Compute a least square fit of a straight linear with parameter:
        /// px[], an area of the x-axis coordinators;
        /// py[], an area of the y-axis coordinators;
        /// </summary>
        public static eAnalysisERROR LeastSquareFitLine(double[] px, double[] py, ref double[] pRet)
        {
            int nNum = px.Length;
            // check the input parameter
            if (nNum == 0 || py.Length == 0 || nNum != py.Length)
            {
                return eAnalysisERROR.ERR_WRONG_INPUT_PARAM_VALUE;
            }
            // allocate the return variable
            if (pRet == null)
            {
                pRet = new double[4];
            }
            // pRet[0] holds the intercept, pRet[1] the slope, pRet[2] the residual standard
            // deviation, and pRet[3] stays 0. A single point yields a flat line through y[0]. A
            // pRet passed in is reused without resizing.
            pRet[0] = py[0];
            pRet[1] = pRet[2] = pRet[3] = 0.0;
            if (nNum == 1)
            {
                return eAnalysisERROR.EA_SUCCESS; // all values are default
            }
            double Sx = 0.0, Sy = 0.0, Sxx = 0.0, Sxy = 0.0, Syy = 0.0;
            bool bSameX = true;
            for (int i = 0; i < nNum; ++i)
            {
                if (px[i] != px[0])
                {
                    bSameX = false;
                }
                Sx += px[i];
                Sy += py[i];
                Sxx += px[i] * px[i];
                Sxy += px[i] * py[i];
                Syy += py[i] * py[i];
            }
            // compute the Beta which satisfy the equation: A'(Y-A*Beta) = 0;
            if (bSameX)
            {
                // If every x is equal, the slope denominator Sxx − Sx²/n is zero, so the input is
                // rejected; pRet[0] has already been set to y[0] by then.
                return eAnalysisERROR.ERR_WRONG_INPUT_PARAM_VALUE;
            }
            // Example: x = 0,1,2 and y = 1,3,5 give Sx 3, Sy 9, Sxx 5 and Sxy 13, so B = (13 −
            // 9)/(5 − 3) = 2 and A = (9 − 2·3)/3 = 1.
            double B = (Sxy - (Sx * Sy / nNum)) / (Sxx - (Sx * Sx / nNum));
            pRet[1] = B;
            double A = (Sy - (B * Sx)) / nNum;
            pRet[0] = A;
            // The expression under the root is the expanded sum of squared residuals Σ(y − A −
            // Bx)², divided by n − 1; in the example above it is 0.
            pRet[2] = Math.Sqrt((Syy + (nNum * A * A) + (B * B * Sxx) - (2 * A * Sy) - (2 * B * Sxy) + (2 * A * B * Sx)) / (nNum - 1));
            return eAnalysisERROR.EA_SUCCESS;
        }
    }
}
