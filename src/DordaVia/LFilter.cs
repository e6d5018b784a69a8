/*
 * Designs a Butterworth IIR filter and runs blocks of samples through it. The constructor stores
 * the settings, then Butter computes numerator b and denominator a. For "low" and "high", Butter
 * maps an analog Butterworth polynomial from ButterPoly into powers of z^-1 using PolyPow and
 * PolyTimes. For "bandpass", it builds the denominator from complex trinomial factors and the
 * numerator from alternating binomial coefficients. ApplyFilter runs a difference equation and
 * keeps its history in pre_x and pre_y between calls, so successive blocks act as one continuous
 * signal.
 */
using System;
using System.Numerics;

namespace DordaVia
{
    internal class LFilter
    {
        /// <summary>
        /// Numerator coefficients for increasing powers of z^-1; ApplyFilter takes its tap count
        /// from this array's length.
        /// </summary>
        public double[] b;
        /// <summary>
        /// Denominator coefficients in the same order; the low, high and bandpass branches leave
        /// a[0] at 1, which ApplyFilter relies on since it never divides by it.
        /// </summary>
        public double[] a;
        /// <summary>
        /// Past inputs, newest at index 0, with b.Length - 1 entries; nothing in this class resets
        /// it.
        /// </summary>
        public double[] pre_x;
        public double[] pre_y;
        public int order;
        public double lowCutoff;
        public double highCutoff;
        public double samplingRate;
        public string filterType;        

        public LFilter(int order, double lowCutoff, double highCutoff, double samplingRate, string filterType)
        {
            this.order = order;
            this.lowCutoff = lowCutoff;
            this.highCutoff = highCutoff;
            this.samplingRate = samplingRate;
            this.filterType = filterType;

            // Must run before the delay lines are allocated because their size comes from b, which
            // has 2*order+1 entries for bandpass and order+1 otherwise.
            CalculateCoefficients();

            // Initialize delay line
            pre_x = new double[b.Length - 1];
            pre_y = new double[b.Length - 1];
        }

        private void CalculateCoefficients()
        {
            // Passes a fresh array because Butter normalizes the cutoffs in place, so lowCutoff
            // and highCutoff stay in Hz.
            var coefs = Butter(order, new double[] { lowCutoff, highCutoff }, samplingRate, filterType);
            b = coefs.Item1;
            a = coefs.Item2;
        }

        public (double[], double[]) Butter(int filterOrder, double[] cutoffFreq, double samplingRate, string filterType)
        {
            //Normalize the cutofffrequency to Nyquist Frequency
            for (int i = 0; i < cutoffFreq.Length; i++)
            {
                // Converts to a fraction of the Nyquist frequency and writes it back into the
                // caller's array, e.g. 100 Hz at 1000 Hz sampling gives 0.2.
                cutoffFreq[i] = (cutoffFreq[i] / samplingRate) * 2;
            }

            var b = new double[filterOrder + 1];
            var a = new double[filterOrder + 1];
            var temp = new double[filterOrder + 1];

            // Other filterType strings match no branch and return b and a filled with zeros.
            if (filterType == "low")
            {

                ButterPoly(temp, filterOrder);
                // Low-pass uses the second cutoff (highCutoff), pre-warped for the bilinear
                // transform: 0.2 gives tan(0.1π) ≈ 0.325.
                double wcDigital = Math.Tan(Math.PI / 2 * cutoffFreq[1]);
                // Value of the transformed polynomial at z^-1 = 0; dividing every coefficient by
                // it makes a[0] exactly 1.
                double denominatorValue = 0;
                for (int i = 0; i <= filterOrder; i++)
                {
                    denominatorValue += temp[i] / Math.Pow(wcDigital, i);
                }

                // (1 + z^-1)^n puts all n zeros at Nyquist; writing b[1] needs filterOrder of at
                // least 1.
                b[0] = 1;
                b[1] = 1;

                PolyPow(b, filterOrder);

                for (int i = 0; i <= filterOrder; i++)
                {
                    b[i] = b[i] / denominatorValue;
                }


                // Each analog term temp[k]·(s/wc)^k becomes temp[k]/wc^k·(1 − z^-1)^k(1 +
                // z^-1)^(n−k) once the common (1 + z^-1)^n is cleared; the product has degree n,
                // so the truncating multiply drops nothing.
                for (int k = 0; k <= filterOrder; k++)
                {
                    var array1 = new double[filterOrder + 1];
                    var array2 = new double[filterOrder + 1];
                    array1[0] = 1;
                    array1[1] = -1;
                    array2[0] = 1;
                    array2[1] = 1;

                    PolyPow(array1, k);
                    PolyPow(array2, filterOrder - k);

                    PolyTimes(array2, array1);

                    for (int i = 0; i <= filterOrder; i++)
                    {
                        a[i] = a[i] + (temp[k] / Math.Pow(wcDigital, k) * array2[i] / denominatorValue);
                    }
                }


            }
            else if (filterType == "high")
            {
                ButterPoly(temp, filterOrder);
                // High-pass uses the first cutoff (lowCutoff), multiplies term k by wcDigital^k
                // instead of dividing, and swaps the roles of (1 − z^-1) and (1 + z^-1).
                double wcDigital = Math.Tan(Math.PI / 2 * cutoffFreq[0]);
                double denominatorValue = 0;
                for (int i = 0; i <= filterOrder; i++)
                {
                    denominatorValue += temp[i] * Math.Pow(wcDigital, i);
                }


                b[0] = 1;
                b[1] = -1;

                PolyPow(b, filterOrder);

                for (int i = 0; i <= filterOrder; i++)
                {
                    b[i] = b[i] / denominatorValue;
                }

                for (int k = 0; k <= filterOrder; k++)
                {
                    var array1 = new double[filterOrder + 1];
                    var array2 = new double[filterOrder + 1];
                    array1[0] = 1;
                    array1[1] = -1;
                    array2[0] = 1;
                    array2[1] = 1;

                    PolyPow(array2, k);
                    PolyPow(array1, filterOrder - k);

                    PolyTimes(array2, array1);

                    for (int i = 0; i <= filterOrder; i++)
                    {
                        a[i] = a[i] + (temp[k] * Math.Pow(wcDigital, k) * array2[i] / denominatorValue);
                    }
                }
            }
            else if (filterType == "bandpass")
            {
                // Method for bandpass filter

                var f1 = cutoffFreq[0];
                var f2 = cutoffFreq[1];

                // The denominator is built first because the numerator gain is scaled against it;
                // it comes back with 4*order entries and is cut to 2*order+1 here.
                a = ComputeDenCoeffs(filterOrder, f1, f2);
                b = ComputeNumCoeffs(filterOrder, f1, f2, a);
                Array.Resize(ref a, filterOrder * 2 + 1);

            }

            return (b, a);
        }

        private static void ButterPoly(double[] c, int n)
        {
            // One quadratic factor; its length n+1 is at least 3 whenever the loop runs, since Np
            // ≥ 1 needs n ≥ 2.
            var Pn_x = new double[n + 1];

            // Coefficients are in ascending powers of s, and c must be zero past index 1 on entry.
            c[0] = 1;
            if (n % 2 == 1) c[1] = 1;   // odd orders have the real pole factor (s + 1)
            int Np = n % 2 == 1 ? (n - 1) / 2 : n / 2;

            // One quadratic 1 − 2cos(...)s + s^2 per conjugate pole pair; for n = 2 the single
            // factor is 1 + 1.414s + s^2.
            for (int i = 1; i <= Np; i++)
            {
                Pn_x[0] = 1;
                Pn_x[2] = 1;
                Pn_x[1] = -2 * Math.Cos(Math.PI * (2 * i + n - 1) / (2 * n));

                PolyTimes(c, Pn_x);
            }
        }
        /// <summary>
        /// Multiplies x by y in place, keeping only the first x.Length coefficients; y must be at
        /// least as long as x, and the scratch array r is needed because x is read throughout.
        /// </summary>
        private static void PolyTimes(double[] x, double[] y)
        {
            int n = x.Length;
            double[] r = new double[n];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < (n - i); j++)
                {
                    r[i + j] = r[i + j] + x[i] * y[j];
                }
            }
            for (int j = 0; j < n; j++)
            {
                x[j] = r[j];
            }
        }
        /// <summary>
        /// Replaces x with x^p truncated to its own length; p = 0 leaves 1, 0, 0, ...
        /// </summary>
        private static void PolyPow(double[] x, int p)
        {
            int n = x.Length;
            double[] r = new double[n];

            r[0] = 1;
            for (int i = 0; i < p; i++)
            {
                PolyTimes(r, x);
            }

            for (int j = 0; j < n; j++)
            {
                x[j] = r[j];
            }
        }

        private static double[] ComputeNumCoeffs(int filterOrder, double lcutoff, double ucutoff, double[] denCoeffs)
        {
            // Alternating binomials of (1 − z^-1)^n placed at even indices give (1 − z^-2)^n with
            // zeros between.
            var temp = ComputeHp(filterOrder);
            var a = new double[2 * filterOrder + 1];

            for (int i = 0; i < filterOrder; i++)
                a[2 * i] = temp[i];

            a[2 * filterOrder] = temp[filterOrder];

            // Both edges are pre-warped, and their geometric mean is mapped back to a digital
            // angle omega0; the factor 4 appears in both directions, so it cancels.
            var omega = 4 * Math.Tan(Math.PI * lcutoff / 2);
            double omega1 = 4 * Math.Tan(Math.PI * ucutoff / 2);

            var omega0 = Math.Sqrt(omega * omega1);
            omega0 = 2 * Math.Atan2(omega0, 4);

            var array1 = new Complex[2 * filterOrder + 1];

            for (int i = 0; i < 2 * filterOrder + 1; i++)
            {
                // Complex.Sqrt(-1) is i, so entry k is e^(−i·omega0·k).
                array1[i] = Complex.Exp(-Complex.Sqrt(-1) * omega0 * i);
            }

            double value1 = 0;
            double value2 = 0;

            // Only the real parts, cos(omega0·i), are summed; denCoeffs must have at least
            // 2*order+1 entries.
            for (int i = 0; i < 2 * filterOrder + 1; i++)
            {
                value1 += array1[i].Real * a[i];
                value2 += array1[i].Real * denCoeffs[i];
            }

            // Scales the numerator so that its real-part sum equals the denominator's at omega0.
            for (int i = 0; i < 2 * filterOrder + 1; i++)
            {
                a[i] = a[i] * value2 / value1;
            }

            return a;
        }

        private static double[] ComputeDenCoeffs(int filterOrder, double lcutoff, double ucutoff)
        {
            // get the cornerfrequecny in standard domain
            var cornerFreq = Math.Cos(Math.PI * (ucutoff + lcutoff) / 2);
            // theta is half the band width in radians per sample; by double-angle identities,
            // tanTheta holds sin(2θ) and tan2Theta holds cos(2θ).
            var theta = Math.PI * (ucutoff - lcutoff) / 2;

            var sinTheta = Math.Sin(theta);
            var cosTheta = Math.Cos(theta);
            var tanTheta = 2 * sinTheta * cosTheta;
            var tan2Theta = 2 * cosTheta * cosTheta - 1;

            var U = new double[filterOrder * 2];
            var V = new double[filterOrder * 2];

            for (int k = 0; k < filterOrder; k++)
            {
                // Pole angle k of the prototype; each k yields one complex trinomial stored as
                // real/imaginary pairs, with V as its middle coefficient and U as its last.
                var phi = Math.PI * (2 * k + 1) / (2 * filterOrder);
                var sinPhi = Math.Sin(phi);
                var cosPhi = Math.Cos(phi);

                var w1 = 1 + tanTheta * sinPhi;

                U[2 * k] = tan2Theta / w1;
                U[2 * k + 1] = tanTheta * cosPhi / w1;


                V[2 * k] = -2 * cornerFreq * (cosTheta + sinTheta * sinPhi) / w1;
                V[2 * k + 1] = -2 * cornerFreq * sinTheta * cosPhi / w1;
            }

            // Returns 2*order complex coefficients following an implicit leading 1, interleaved
            // real then imaginary.
            var a = TrinomialMultiply(filterOrder, V, U);
            // Keeps only real parts, shifted one place to make room for the leading 1. a[1] must
            // be copied before a[0] is overwritten. The ascending loop is correct because it reads
            // index 2i−2, which lies ahead of every index written so far, and index 2 already
            // holds the second real part.
            a[1] = a[0];
            a[0] = 1;
            for (int i = 3; i <= 2 * filterOrder; i++)
            {
                a[i] = a[2 * i - 2];
            }

            return a;
        }

        private static double[] TrinomialMultiply(int filterOrder, double[] b, double[] c)
        {
            // Product polynomial after its leading 1: entry m has its real part at 2m and its
            // imaginary part at 2m+1, starting as the first trinomial.
            var lpoly_coefs = new double[4 * filterOrder];
            lpoly_coefs[2] = c[0];
            lpoly_coefs[3] = c[1];
            lpoly_coefs[0] = b[0];
            lpoly_coefs[1] = b[1];

            // Each pass multiplies in trinomial i using (p + qi)(r + si) = pr − qs + (ps + qr)i.
            for (int i = 1; i < filterOrder; i++)
            {
                // The new highest entry 2i+1 starts at zero, so only c times entry 2i−1 reaches
                // it.
                lpoly_coefs[2 * (2 * i + 1)] += c[2 * i] * lpoly_coefs[2 * (2 * i - 1)] - c[2 * i + 1] * lpoly_coefs[2 * (2 * i - 1) + 1];
                lpoly_coefs[2 * (2 * i + 1) + 1] += c[2 * i] * lpoly_coefs[2 * (2 * i - 1) + 1] + c[2 * i + 1] * lpoly_coefs[2 * (2 * i - 1)];
                // Runs downwards so that each entry reads lower entries still holding the previous
                // product.
                for (int j = 2 * i; j > 1; j--)
                {
                    lpoly_coefs[2 * j] += b[2 * i] * lpoly_coefs[2 * (j - 1)] - b[2 * i + 1] * lpoly_coefs[2 * (j - 1) + 1] + c[2 * i] * lpoly_coefs[2 * (j - 2)] - c[2 * i + 1] * lpoly_coefs[2 * (j - 2) + 1];
                    lpoly_coefs[2 * j + 1] += b[2 * i] * lpoly_coefs[2 * (j - 1) + 1] + b[2 * i + 1] * lpoly_coefs[2 * (j - 1)] + c[2 * i] * lpoly_coefs[2 * (j - 2) + 1] + c[2 * i + 1] * lpoly_coefs[2 * (j - 2)];
                }

                // Entries 1 and 0 also receive c and b directly, from multiplying by the implicit
                // leading 1.
                lpoly_coefs[2] += b[2 * i] * lpoly_coefs[0] - b[2 * i + 1] * lpoly_coefs[1] + c[2 * i];
                lpoly_coefs[3] += b[2 * i] * lpoly_coefs[1] + b[2 * i + 1] * lpoly_coefs[0] + c[2 * i + 1];
                lpoly_coefs[0] += b[2 * i];
                lpoly_coefs[1] += b[2 * i + 1];
            }
            return lpoly_coefs;
        }

        private static double[] ComputeHp(int filterOrder)
        {
            // Negating odd indices turns C(n, i) into the coefficients of (1 − x)^n.
            var numCoeffs = ComputeLp(filterOrder);
            for (int i = 0; i <= filterOrder; i++)
            {
                if (i % 2 != 0)
                {
                    numCoeffs[i] = -numCoeffs[i];
                }
            }

            return numCoeffs;
        }

        private static double[] ComputeLp(int filterOrder)
        {
            var numCoeffs = new double[filterOrder + 1];
            // Builds C(n, i) as C(n, i−1)·(n − i + 1)/i and mirrors it, so n = 4 gives 1, 4, 6, 4,
            // 1; writing index 1 requires n ≥ 1.
            numCoeffs[0] = 1;
            numCoeffs[1] = filterOrder;
            int m = filterOrder / 2;

            for (int i = 2; i <= m; i++)
            {
                numCoeffs[i] = ((filterOrder - i + 1) * numCoeffs[i - 1]) / i;
                numCoeffs[filterOrder - i] = numCoeffs[i];
            }

            // Sets both upper ends explicitly, which covers n = 1 and n = 3, where the loop adds
            // nothing.
            numCoeffs[filterOrder - 1] = filterOrder;
            numCoeffs[filterOrder] = 1;

            return numCoeffs;
        }

        public double[] ApplyFilter(double[] x)
        {
            int n = x.Length;
            var y = new double[n];

            for (int i = 0; i < n; i++)
            {
                // y = b0·x + Σ b_j·x[i−j] − Σ a_j·y[i−j], with a[0] taken as 1, so a must be at
                // least as long as b.
                y[i] = b[0] * x[i];
                for (int j = 1; j <= b.Length - 1; j++)
                {
                    y[i] = y[i] + (b[j] * pre_x[j - 1]) - (a[j] * pre_y[j - 1]);
                }
                // Shifts history by one step from the oldest end, so no value is overwritten
                // before it is copied; the oldest falls off.
                for (int j = b.Length - 2; j > 0; j--)
                {
                    pre_x[j] = pre_x[j - 1];
                    pre_y[j] = pre_y[j - 1];
                }

                // The newest input and output go to index 0 after the shift and carry over into
                // the next call.
                this.pre_x[0] = x[i];
                this.pre_y[0] = y[i];
            }

            return y;
        }
    }
}
