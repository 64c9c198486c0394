using System;
using Pelmemex.VelnoRia.AnalysisEngine.ExternalLib;

namespace Pelmemex.VelnoRia.AnalysisEngine.Framework
{
    /// <summary>
    /// Gamma Function
    /// </summary>
    public static class GammaFunction
    {
        /// <remarks>
        /// The Lanczos approximation with g=10.900511 and ncoeffs=11
        /// </remarks>
        private static readonly double[] GammaDk = new[]{
            +2.48574089138753565546e-5,
            +1.05142378581721974210,
            -3.45687097222016235469,
            +4.51227709466894823700,
            -2.98285225323576655721,
            +1.05639711577126713077,
            -1.95428773191645869583e-1,
            +1.70970543404441224307e-2,
            -5.71926117404305781283e-4,
            +4.63399473359905636708e-6,
            -2.71994908488607703910e-9 };

        /// <remarks>The Lanczos approximation</remarks>
        private const int GammaN = 10;

        /// <remarks>The Lanczos approximation</remarks>
        private const double GammaR = 10.900511;

        private static double LnPi = 1.1447298858494001741434; // Math.Log(Math.PI);
        private static double LogTwoSqrtEOverPi = 0.62078223763524522234551844578164721225153573070318; // Math.Log(2.0 * Math.Sqrt(Math.E / Math.PI));
        private static double TwoSqrtEOverPi = 1.8603827342052657173362492472666631120594218414085755; // 2.0 * Math.Sqrt(Math.E / Math.PI);

        /// <summary>
        /// Computes the natural log of gamma using the
        /// Lanczos approximation for specified z greater than or equal to 0.
        /// </summary>
        /// <param name="z">Specified z greater than or equal to 0.0</param>
        /// <returns>The natural log of gamma</returns>
        public static double GammaLn(double z)
        {
            // Below 0.5 the Lanczos series is applied to 1 - z and combined with the reflection
            // formula Gamma(z) * Gamma(1 - z) = pi / sin(pi z). The i - z denominators are the
            // series denominators z + i - 1 evaluated at 1 - z.
            if (z < 0.5)
            {
                double s = GammaDk[0];
                for (int i = 1; i <= GammaN; i++)
                {
                    s += GammaDk[i] / (i - z);
                }

                // ln Gamma(z) = ln pi - ln sin(pi z) - ln Gamma(1 - z), where the last three terms
                // together form ln Gamma(1 - z).
                return LnPi
                       - Math.Log(Math.Sin(Math.PI * z))
                       - Math.Log(s)
                       - LogTwoSqrtEOverPi
                       - ((0.5 - z) * Math.Log(((0.5 - z + GammaR) / Math.E)));
            }
            else
            {
                // Lanczos form: Gamma(z) is approximately s * 2 * sqrt(e / pi) * ((z - 0.5 + r) /
                // e)^(z - 0.5), with r = GammaR.
                double s = GammaDk[0];
                for (int i = 1; i <= GammaN; i++)
                {
                    s += GammaDk[i] / (z + i - 1.0);
                }

                return Math.Log(s)
                       + LogTwoSqrtEOverPi
                       + ((z - 0.5) * Math.Log(((z - 0.5 + GammaR) / Math.E)));
            }
        }

        /// <summary>
        /// Computes the gamma function using the
        /// Lanczos approximation for specified z greater than or equal to 0.
        /// </summary>
        /// <param name="z">Specified z</param>
        /// <returns>The gamma function</returns>
        public static double Gamma(double z)
        {
            // Same reflection as in GammaLn. At z = 0, sin is exactly 0, so the result is
            // infinite.
            if (z < 0.5)
            {
                var s = GammaDk[0];
                for (var i = 1; i <= GammaN; i++)
                {
                    s += GammaDk[i] / (i - z);
                }

                return Math.PI /
                       (Math.Sin(Math.PI * z) *
                        s *
                        TwoSqrtEOverPi *
                        Math.Pow((0.5 - z + GammaR) / Math.E, 0.5 - z));
            }
            else
            {
                var s = GammaDk[0];
                for (var i = 1; i <= GammaN; i++)
                {
                    s += GammaDk[i] / (z + i - 1.0);
                }

                // The power term overflows a double once its logarithm passes about 709.78, so
                // large z returns infinity. GammaLn stays finite there.
                return s *
                       TwoSqrtEOverPi *
                       Math.Pow((z - 0.5 + GammaR) / Math.E, z - 0.5);
            }
        }

        /// <summary>
        /// Computes the upper incomplete regularized gamma function,
        /// Q(a, x) = 1 / Gamma(x) Int[x, Inf] e^(-t) t^(a-1) dt.
        /// </summary>
        /// <param name="a">Non negative floating point number (a &#8805; 0.0).</param>
        /// <param name="x">Floating point number (x &#8805; 0.0).</param>
        /// <returns>X.</returns>
        public static double GammaUpperRegularized(double a, double x)
        {
            // For x < 1 or x <= a the lower series converges quickly, so Q = 1 - P. Otherwise Q
            // comes from the continued fraction below.
            if ((x < 1.0) || (x <= a))
            {
                return 1.0 - GammaLowerRegularized(a, x);
            }

            // ax is ln(x^a * e^-x / Gamma(a)). -709.78... is -ln(double.MaxValue); below it the
            // prefactor is treated as zero.
            var ax = (a * Math.Log(x)) - x - GammaLn(a);
            if (ax < -709.78271289338400)
            {
                // At this point x >= 1 and x > a, so this always returns 0.
                return a < x ? 0.0 : 1.0;
            }

            ax = Math.Exp(ax);

            // Continued fraction for Q, evaluated through the three-term recurrence on numerators
            // p and denominators q. ans holds the current convergent p/q.
            double c;
            double y = 1.0 - a;
            double z = x + y + 1.0;
            double n = 0.0;
            double p3 = 1.0;
            double q3 = x;
            double p2 = x + 1.0;
            double q2 = z * x;
            double ans = p2 / q2;
            do
            {
                n += 1;
                y += 1;
                z += 2;
                double yc = y * n;

                double p1 = (p2 * z) - (p3 * yc);
                double q1 = (q2 * z) - (q3 * yc);

                // A zero denominator gives no new convergent; c = 1 forces another pass.
                if (q1 != 0)
                {
                    double nextans = p1 / q1;
                    c = Math.Abs((ans - nextans) / nextans);
                    ans = nextans;
                }
                else
                {
                    c = 1.0;
                }

                p3 = p2;
                p2 = p1;
                q3 = q2;
                q2 = q1;

                // 4.5036e15 is 2^52 and 2.22e-16 is 2^-52. Scaling all four terms by the same
                // factor leaves p/q unchanged and keeps the recurrence from overflowing.
                if (Math.Abs(p1) > 4.503599627370496E15)
                {
                    p3 *= 2.2204460492503131E-16;
                    p2 *= 2.2204460492503131E-16;
                    q3 *= 2.2204460492503131E-16;
                    q2 *= 2.2204460492503131E-16;
                }

            } while (c > 1E-15);

            // The loop ends once successive convergents differ by less than 1e-15 relatively.
            return ans * ax;
        }

        /// <summary>
        /// Computes the upper incomplete gamma function,
        /// Q(a, x) = Gamma(x) * Int[x, Inf] e^(-t) t^(a-1) dt.
        /// Implements by multiplying <see cref="GammaUpperRegularized"/> by <see cref="Gamma"/>.
        /// </summary>
        /// <param name="a">Non negative floating point number (a &#8805; 0.0).</param>
        /// <param name="x">Floating point number (x &#8805; 0.0).</param>
        /// <returns>Upper incomplete gamma.</returns>
        public static double GammaUpperIncomplete(double a, double x)
        {
            return GammaUpperRegularized(a, x) * Gamma(a);
        }

        /// <summary>
        /// Computes the lower incomplete gamma function,
        /// Gamma(a, x) = Int[0, x] e^(-t) t^(a-1) dt.
        /// Implements by multiplying <see cref="GammaLowerRegularized"/> by <see cref="Gamma"/>.
        /// </summary>
        /// <param name="a">Non negative floating point number (a &#8805; 0.0).</param>
        /// <param name="x">Floating point number (x &#8805; 0.0).</param>
        /// <returns>Lower incomplete gamma.</returns>
        public static double GammaLowerIncomplete(double a, double x)
        {
            return GammaLowerRegularized(a, x) * Gamma(a);
        }

        /// <summary>   
        /// Computes the lower gamma function with the normalizing constant so that
        ///  P(a, x) = 1/Gamma(a) * Int[0, x] @e^(-t) t^(a-1) dt.
        /// We assume a is positive, and x is non negative.
        /// Series expansion used if a &gt; x or x &lt; 1 otherwise the complement is calculated instead. 
        /// </summary>
        /// <param name="a">Non negative floating point number (a &#8805; 0.0).</param>
        /// <param name="x">Floating point number (x &#8805; 0.0).</param>
        /// <returns>The lower regularized incomplete Gamma function.</returns>
        public static double GammaLowerRegularized(double a, double x)
        {
            if (a < 0.0)
            {
                throw new System.ArgumentOutOfRangeException("Argument a can't be a negative number.");
            }

            if (x < 0.0)
            {
                throw new System.ArgumentOutOfRangeException("Argument x can't be a negative number.");
            }

            // a is tested before x, so P(0, 0) returns 1.
            if (Precision.AlmostEqual(a, 0.0))
            {
                return 1.0;
            }

            if (Precision.AlmostEqual(x, 0.0))
            {
                return 0.0;
            }

            var ax = (a * Math.Log(x)) - x - GammaLn(a);
            if (ax < -709.78271289338400)
            {
                // The prefactor underflowed: P is 1 when x lies beyond a, else 0.
                return a < x ? 1.0 : 0.0;
            }

            // Same continued fraction as GammaUpperRegularized, returned as 1 - Q.
            if ((x > 1.0) && (x > a))
            {
                int n = 0;

                double y = 1.0 - a;
                double z = x + y + 1.0;
                double p3 = 1.0;
                double q3 = x;

                var p2 = x + 1.0;
                var q2 = z * x;
                var ans = p2 / q2;

                double c;
                do
                {
                    n++;
                    y++;
                    z += 2.0;

                    double yc = y * n;

                    double p1 = (p2 * z) - (p3 * yc);
                    double q1 = (q2 * z) - (q3 * yc);

                    if (q1 != 0.0)
                    {
                        var nextans = p1 / q1;
                        var error = Math.Abs((ans - nextans) / nextans);
                        ans = nextans;
                        c = error;
                    }
                    else
                    {
                        // zero div, skip
                        c = 1.0;
                    }

                    // shift
                    p3 = p2;
                    p2 = p1;
                    q3 = q2;
                    q2 = q1;

                    // normalize fraction when the numerator becomes large
                    if (Math.Abs(p1) > 4.503599627370496E15)
                    {
                        p3 *= 2.2204460492503131E-16;
                        p2 *= 2.2204460492503131E-16;
                        q3 *= 2.2204460492503131E-16;
                        q2 *= 2.2204460492503131E-16;
                    }
                }
                while (c > 1E-15);

                return 1.0 - (Math.Exp(ax) * ans);
            }
            else
            {
                // Series P = x^a e^-x / Gamma(a + 1) * sum of x^n / ((a + 1)...(a + n)), and
                // Gamma(a + 1) = a * Gamma(a), hence the final / a. Example a = 1, x = 0.5:
                // exp(ax) = 0.3033 and the sum is 1.2974, giving 0.3935 = 1 - e^-0.5.
                var z = a;
                var c = 1.0;
                var n = 1.0;

                do
                {
                    z++;
                    c = c * x / z;
                    n += c;
                }
                while ((c / n) > 1E-15);

                return Math.Exp(ax) * n / a;
            }
        }

        /// <summary>
        /// Inverse of the lower regularized incomplete Gamma function.
        /// That is given P(a,x), find @a x. The inverse is used to compute e.g. the
        /// cumulative and the inverse cumulative chi distributions.
        /// </summary>
        /// <remarks>
        /// Implementation Ported from Original Netlib Fortran Routine
        /// http://www.netlib.org/cephes/
        /// </remarks>
        /// <seealso href="http://en.wikipedia.org/wiki/Incomplete_gamma_function#Inverse_Incomplete_Gamma_function"/>
        /// <param name="a">The a parameter.</param>
        /// <param name="y0">P(a,x)</param>
        /// <returns>x.</returns>
        public static double GammaLowerRegularizedInv(double a, double y0)
        {
            double x, x0, x1, yl, yh, y, d, lgm;

            if (double.IsNaN(a) || double.IsNaN(y0))
            {
                return double.NaN;
            }

            // a must be strictly positive. NaN input returns NaN before any range check.
            if (a < 0.0 || Precision.AlmostEqual(a, 0.0))
            {
                throw new ArgumentOutOfRangeException("a");
            }

            if (y0 < 0.0 || y0 > 1.0)
            {
                throw new ArgumentOutOfRangeException("y0");
            }

            if (Precision.AlmostEqual(y0, 0.0))
            {
                return 0.0;
            }

            if (Precision.AlmostEqual(y0, 1.0))
            {
                return double.PositiveInfinity;
            }

            // From here on y0 and every y are upper-tail values Q = 1 - P, which decrease as x
            // grows.
            y0 = 1.0 - y0;


            // bracket the solution 
            x1 = 4.503599627370496E15;
            // The bracket is [x0, x1], with Q values yh at x0 and yl at x1. x1 = 2^52 marks "no
            // upper bound found yet" and is tested after the Newton loop.
            x0 = 0.0;
            yl = 0.0;
            yh = 1.0;

            // approximation to inverse function
            d = 1.0/(9.0*a);
            // Wilson–Hilferty cube-root normal approximation. sqrt(2) * ErfInv(2q - 1) is the
            // standard normal quantile of q.
            y = 1.0 - d - (0.98*Math.Sqrt(2.0)
                           *ErrorFunction.ErfInv(2.0*y0 - 1.0)
                           *Math.Sqrt(d));
            x = a*y*y*y;
            lgm = GammaLn(a);

            // At most 20 Newton steps. Each early break sets d = 0.0625 as the starting growth
            // rate for the expansion loop.
            for (int i = 0; i < 20; i++)
            {
                // stops when we are outside the region or the approximation becomes bad
                if ((x < x0) || (x > x1))
                {
                    d = 0.0625;
                    break;
                }

                y = 1.0 - GammaLowerRegularized(a, x);

                if ((y < yl) || (y > yh))
                {
                    d = 0.0625;
                    break;
                }

                // Q below target means x is too large, so x becomes the upper bound.
                if (y < y0)
                {
                    x1 = x;
                    yl = y;
                }
                else
                {
                    x0 = x;
                    yh = y;
                }

                // dQ/dx = -x^(a - 1) e^-x / Gamma(a). Its log is computed first, with the same
                // underflow cutoff as above.
                d = ((a - 1.0)*Math.Log(x)) - x - lgm;
                if (d < -709.78271289338400)
                {
                    d = 0.0625;
                    break;
                }

                d = -Math.Exp(d);
                d = (y - y0)/d;

                if (Math.Abs(d/x) < 1E-15)
                {
                    return x;
                }

                // A small target tail gives a flat Q and huge Newton steps, so the step is cut to
                // x / 10.
                if ((d > (x/4.0)) && (y0 < 0.05))
                {
                    // don't go crazy if near a singular point 
                    d = x/10.0;
                }

                x = x - d;
            }

            // No upper bound was found, so x grows by (1 + d) with d doubling each pass until Q
            // drops below target. From x = 1, d = 0.0625, this gives 1.0625, then 1.195, then
            // 1.494.
            if (x1 == 4.503599627370496E15)
            {
                // Boundary expansion loop
                if (x <= 0.0)
                {
                    x = 1.0;
                }

                for (;;)
                {
                    x = (1.0 + d)*x;

                    y = 1.0 - GammaLowerRegularized(a, x);
                    if (y < y0)
                    {
                        x1 = x;
                        yl = y;
                        break;
                    }

                    d *= 2; // expand the search
                }
            }

            // binary search
            d = 0.5;
            // Bisection mixed with linear interpolation inside [x0, x1]. dir counts consecutive
            // moves to the same side; a change of side resets d to the midpoint.
            int dir = 0;
            for (int i = 0; i < 400; i++)
            {
                x = x0 + (d*(x1 - x0));
                y = 1.0 - GammaLowerRegularized(a, x);

                // lgm is reused as scratch here: first the bracket width relative to x0 + x1, then
                // the relative error in Q.
                lgm = (x1 - x0)/(x0 + x1);
                if (Math.Abs(lgm) < 5.000000000000001E-15)
                {
                    return x;
                }

                lgm = (y - y0)/y0;
                if (Math.Abs(lgm) < 5.000000000000001E-15)
                {
                    return x;
                }

                if (x <= 0.0)
                {
                    return 0.0;
                }

                if (y >= y0)
                {
                    x0 = x;
                    yh = y;
                    if (dir < 0)
                    {
                        dir = 0;
                        d = 0.5;
                    }
                    else if (dir > 1)
                    {
                        // Three or more moves to the lower side push the next point toward x1; the
                        // mirror case at 511 halves d toward x0.
                        d = (0.5*d) + 0.5;
                    }
                    else
                    {
                        d = (y0 - yl)/(yh - yl);
                    }

                    dir += 1;
                }
                else
                {
                    x1 = x;
                    yl = y;
                    if (dir > 0)
                    {
                        dir = 0;
                        d = 0.5;
                    }
                    else if (dir < -1)
                    {
                        d *= 0.5;
                    }
                    else
                    {
                        d = (y0 - yl)/(yh - yl);
                    }

                    dir -= 1;
                }
            }

            // After 400 passes the last estimate is returned without a convergence test.
            return x;
        }

        /// <summary>
        /// Computes the Digamma function which is mathematically defined as
        /// the derivative of the logarithm of the gamma function. In this
        /// implementation is is computed using Bernoulli numbers.
        /// </summary>
        /// <param name="x">The argument.</param>
        /// <returns>The value of the DiGamma function at <paramref name="x"/>.</returns>
        public static double DiGamma(double x)
        {
            if (double.IsNegativeInfinity(x) || double.IsNaN(x))
            {
                return double.NaN;
            }

            // Zero and negative integers are poles; they return negative infinity.
            if (x <= 0.0 && Math.Floor(x) == x)
            {
                return double.NegativeInfinity;
            }

            if (x < 0.0)
            {
                // Reflection: psi(x) = psi(1 - x) - pi cot(pi x), written with tan(-pi x).
                return DiGamma(1.0 - x) + (Math.PI / Math.Tan(-Math.PI * x));
            }

            double result = 0.0;

            if (x <= 1e-6)
            {
                // Near zero, psi(x) is approximately -gamma - 1/x + (pi^2 / 6) x, using Euler's
                // constant and pi^2 / 6.
                return -0.5772156649015329 - (1.0/x) + (1.6449340668482264 * x);
            }

            // The recurrence psi(x) = psi(x + 1) - 1/x lifts x to at least 12, where the
            // asymptotic series is accurate. For example, 10.5 subtracts 1/10.5 and 1/11.5, then
            // evaluates at 12.5.
            while (x < 12.0)
            {
                result -= 1.0/x;
                x++;
            }

            if (x >= 12.0)
            {
                double inv = 1.0/x;
                result += Math.Log(x) - (0.5*inv);
                inv = inv*inv;

                // ln x - 1/(2x) minus the Bernoulli terms 1/12, 1/120, 1/252, 1/240 and 1/132 in
                // powers of 1/x^2.
                result -= inv*(0.08333333333333333 - (inv*(0.008333333333333333333 - (inv*(0.003968253968253968253 - (inv*(0.004166666666666666667 - (inv*((0.007575757575757575758))))))))));
            }

            return result;
        }

        /// <summary>
        /// Computes the inverse of the Digamma function, that is, it solves
        /// for y in x = Digamma(y) using a second order approximation to
        /// supply a starting solution for a fixed point solver.
        /// </summary>
        /// <param name="p">The argument for the inverse of the Digamma function to be evaluated.</param>
        /// <returns>The value inverse Digamma of <paramref name="p"/>.</returns>
        public static double DiGammaInv(double p)
        {
            if (double.IsNaN(p))
            {
                return double.NaN;
            }

            if (double.IsNegativeInfinity(p))
            {
                return 0.0;
            }

            if (double.IsPositiveInfinity(p))
            {
                return double.PositiveInfinity;
            }

            // Starting point for the fixed point iteration
            double x = Math.Exp(p);

            // Step sizes 1, 1/2, 1/4, ... move x toward DiGamma(x) = p. Their total is under 2, so
            // the result stays within 2 of Exp(p), the start chosen because psi(x) is close to ln
            // x. An exact match gives Math.Sign = 0 and no step.
            for (double i = 1.0; i > 1E-15; i /= 2.0)
            {
                x += i * Math.Sign(p - DiGamma(x));
            }

            return x;
        }
    }
}
