/*
 * Designs digital IIR filters as cascades of second-order sections, returned as coefficient tuples
 * with a0 equal to 1. Lowpass, highpass and bandpass designs pre-warp their edge frequencies and
 * take normalized analog Butterworth poles from the left half of the unit circle. They map those
 * poles to the wanted filter type and move them into the z-plane with the bilinear transform. The
 * z-poles are grouped into conjugate or real pairs, and each pair becomes a section with zeros at
 * fixed points (-1, +1 or both). The first section's numerator is then scaled so the cascade has
 * unit magnitude at DC, Nyquist or band center. The notch design skips this path and builds one
 * section directly from its center frequency and Q.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Lfilter.Designers
{
    public static class ButterworthDesigner
    {
        /// <summary>
        /// Carries one section's numerator (b) and denominator (a) coefficients through the
        /// internal steps; the public methods turn sections into tuples only at their final step.
        /// </summary>
        public readonly struct Sos
        {
            public readonly double b0, b1, b2, a0, a1, a2;
            public Sos(double b0, double b1, double b2, double a0, double a1, double a2)
            {
                this.b0 = b0; this.b1 = b1; this.b2 = b2;
                this.a0 = a0; this.a1 = a1; this.a2 = a2;
            }
        }

        // -------------------- Public API --------------------

        /// <summary>
        /// 2차 섹션(bilinear) 설계.
        /// (b0,b1,b2,a0,a1,a2) 튜플 배열 반환 (a0==1 정규화).
        /// </summary>
        public static (double b0, double b1, double b2, double a0, double a1, double a2)[] DesignLowpassSos(
           double fs, double fc, int order)
        {
            ValidateFsOrder(fs, order);
            // Rejects fc at or above fs/2, where tan(π·fc/fs) would reach or pass π/2 and blow up,
            // and also rejects NaN, since every comparison with NaN is false.
            if (!(0 < fc && fc < fs * 0.5)) throw new ArgumentException("Need 0 < fc < fs/2");

            // Pre-warps the cutoff so the bilinear transform places it exactly at fc; for example
            // fs=1000 and fc=250 give tan(π/4)=1, so Wc=2000 rad/s.
            double Wc = 2.0 * fs * Math.Tan(Math.PI * fc / fs);

            // 아날로그 Butterworth 역정규화(극점 × Wc)
            var sPoles = ButterworthPoles(order).Select(p => p * Wc).ToList();

            // 디지털 변환
            var zPoles = sPoles.Select(s => Bilinear(fs, s)).ToList();

            // 섹션 구성: z-영점을 -1에 배치
            var secs = PolesToSosWithFixedZeros(zPoles, order, zeroAtPlusOne: false);

            // DC 이득 1로 정규화
            secs = NormalizeGain(secs, w: 0.0, targetMag: 1.0);

            return secs.Select(s => (s.b0, s.b1, s.b2, s.a0, s.a1, s.a2)).ToArray();
        }

        public static (double b0, double b1, double b2, double a0, double a1, double a2)[] DesignHighpassSos(
            double fs, double fc, int order)
        {
            ValidateFsOrder(fs, order);
            if (!(0 < fc && fc < fs * 0.5)) throw new ArgumentException("Need 0 < fc < fs/2");

            double Wc = 2.0 * fs * Math.Tan(Math.PI * fc / fs);

            // 아날로그 Butterworth 역정규화(p → Wc/p), 영점은 원점
            var sPoles = ButterworthPoles(order).Select(p => Wc / p).ToList();

            // 디지털 변환
            var zPoles = sPoles.Select(s => Bilinear(fs, s)).ToList();

            // 섹션 구성: s-영점 at 0 ⇒ z-영점을 +1에 배치
            var secs = PolesToSosWithFixedZeros(zPoles, order, zeroAtPlusOne: true);

            // Nyquist에서 이득 1로 정규화
            secs = NormalizeGain(secs, w: Math.PI, targetMag: 1.0);

            return secs.Select(s => (s.b0, s.b1, s.b2, s.a0, s.a1, s.a2)).ToArray();
        }

        public static (double b0, double b1, double b2, double a0, double a1, double a2)[] DesignBandpassSos(
        double fs, double f1, double f2, int order)
        {
            ValidateFsOrder(fs, order);
            // The strict f1 < f2 check rules out a zero bandwidth, which would make Bw zero and
            // collapse every bandpass pole pair onto ±j·W0.
            if (!(0 < f1 && f1 < f2 && f2 < fs * 0.5))
                throw new ArgumentException("Need 0 < f1 < f2 < fs/2");

            // 1) Pre-warp
            double W1 = 2.0 * fs * Math.Tan(Math.PI * f1 / fs);
            double W2 = 2.0 * fs * Math.Tan(Math.PI * f2 / fs);
            double Bw = W2 - W1;                // 밴드폭
            // W0 is the geometric mean of the pre-warped edges, the center that the
            // lowpass-to-bandpass mapping is symmetric about.
            double W0 = Math.Sqrt(W1 * W2);   // 중심각주파수

            // 2) LP 프로토타입 Butterworth 극점(차수 N)
            var pLP = ButterworthPoles(order).ToList(); // |p|=1, 좌반평면

            // 3) LP→BP 역변환: s^2 - (Bw*pLP)*s + W0^2 = 0 → s에서 2차식 풀기
            //    s = [ (Bw*p) ± sqrt( (Bw*p)^2 - 4*W0^2 ) ] / 2
            var sPoles = new List<Complex>(2 * order);
            // Each prototype pole gives two bandpass poles, so N prototype poles become 2N poles
            // and later N second-order sections.
            foreach (var p in pLP)
            {
                var ap = Bw * p;                      // 복소
                // The complex square root keeps the formula valid for any discriminant; the two
                // roots multiply to W0^2, so their magnitudes sit on either side of W0.
                var disc = Complex.Sqrt(ap * ap - 4.0 * (W0 * W0)); // 복소
                var s1 = 0.5 * (ap + disc);
                var s2 = 0.5 * (ap - disc);
                sPoles.Add(s1);
                sPoles.Add(s2);
            }

            // 4) s-극점 2N개를 z로 변환
            var zPoles = sPoles.Select(s => Bilinear(fs, s)).ToList();

            // 5) SOS 구성: 복소쌍 또는 실수쌍마다 2차 섹션, 영점은 {+1, -1}
            var secs = PolesToSosBandpass(zPoles, order);

            // 6) 중심 주파수에서 이득 1로 정규화
            var wTarget = 2.0 * Math.PI * Math.Sqrt(f1 * f2) / fs;
            // The target uses the geometric mean of the unwarped edges, so unit gain holds exactly
            // at sqrt(f1·f2) Hz rather than at the pre-warped W0.
            secs = NormalizeGain(secs, w: wTarget, targetMag: 1.0);

            // 7) 결과 반환
            return secs.Select(s => (s.b0, s.b1, s.b2, s.a0, s.a1, s.a2)).ToArray();
        }

        public static (double b0, double b1, double b2, double a0, double a1, double a2)[]
        DesignNotchSos(double fs, double f0, double q)
        {
            if (fs <= 0) throw new ArgumentOutOfRangeException(nameof(fs));
            if (!(0 < f0 && f0 < fs * 0.5)) throw new ArgumentException("Need 0 < f0 < fs/2");
            // The notch has no order parameter because it is always a single section; Q alone sets
            // its width.
            if (q <= 0) throw new ArgumentOutOfRangeException(nameof(q));

            double w = 2 * Math.PI * f0 / fs;
            // A larger q gives a smaller alpha, which pulls the poles toward the zeros and narrows
            // the notch.
            double alpha = Math.Sin(w) / (2 * q);
            double cos_w0 = Math.Cos(w);

            // The numerator 1 - 2cos(w)·z^-1 + z^-2 factors as (1 - e^{jw}z^-1)(1 - e^{-jw}z^-1),
            // so its zeros lie on the unit circle exactly at f0.
            double b0 = 1;
            double b1 = -2 * cos_w0;
            double b2 = 1;

            // The denominator shares a1 with the numerator, so the poles lie at the same angle as
            // the zeros, and their product is (1 - alpha)/(1 + alpha).
            double a0 = 1 + alpha;
            double a1 = -2 * cos_w0;
            double a2 = 1 - alpha;

            // 정규화
            b0 /= a0; b1 /= a0; b2 /= a0; a1 /= a0; a2 /= a0;
            a0 = 1;

            // Returned as a one-element array so callers receive the same shape as the cascade
            // designs.
            return new[] { (b0, b1, b2, a0, a1, a2) };
        }



        // -------------------- Helpers --------------------

        static void ValidateFsOrder(double fs, int order)
        {
            if (fs <= 0) throw new ArgumentOutOfRangeException(nameof(fs));
            if (order < 1) throw new ArgumentOutOfRangeException(nameof(order));
        }

        /// <summary>
        /// Maps an analog pole to z = (2fs + s)/(2fs - s): s = 0 goes to z = 1, very large |s|
        /// approaches z = -1, and any left-half-plane s lands inside the unit circle.
        /// </summary>
        static Complex Bilinear(double fs, Complex s)
        {
            double k = 2.0 * fs;
            return (k + s) / (k - s);
        }

        static IEnumerable<Complex> ButterworthPoles(int order)
        {
            for (int k = 0; k < order; k++)
            {
                // The angles are spread evenly over (π/2, 3π/2); for order 3 they are 2π/3, π and
                // 4π/3, so the middle pole is real, and only odd orders produce a real pole.
                double theta = Math.PI / 2.0 + Math.PI * (2.0 * k + 1.0) / (2.0 * order);
                yield return Complex.FromPolarCoordinates(1.0, theta);
            }
        }

        /// <summary>
        /// z-극점을 공액/실수 쌍으로 묶어 SOS 섹션 생성.
        /// z-영점: zeroAtPlusOne에 따라 +1 또는 -1에 배치 (2차 섹션은 중복근).
        /// 실수 홀수개면 짝 없는 실수 1개는 1차(a2=0)로 포함.
        /// </summary>
        static List<Sos> PolesToSosWithFixedZeros(List<Complex> zPoles, int order, bool zeroAtPlusOne)
        {
            // 홀수 실수극점을 1차(2계수), 나머지는 2차(복소쌍/실수쌍)
            int expected = (order + 1) / 2;   // 4→2, 5→3, 2→1 ...
            // For order 5 the pairing gives two conjugate pairs plus one lone real pole, which
            // matches expected = 3.
            var pairs = PairPoles(zPoles);
            var secs = new List<Sos>(expected);

            // Stopping at expected means any pairs beyond that count get no section.
            for (int i = 0, k = 0; k < pairs.Count && i < expected; i++, k++)
            {
                var (p1, p2, isFirstOrder) = pairs[k];     // p2는 실수 1차일 때 0

                var A1 = (Complex)1.0;
                // Expanding (1 - p1 z^-1)(1 - p2 z^-1): for conjugate or real pairs the imaginary
                // parts cancel, so only the real parts are kept; for a lone pole p2 is 0, so A3 is
                // 0.
                var A2 = -(p1 + p2);
                var A3 = (p1 * p2);

                double a0 = A1.Real, a1 = A2.Real, a2 = A3.Real;
                double b0, b1, b2;

                if (isFirstOrder)
                {
                    // 1차: 1 ∓ z^-1
                    b0 = 1;
                    b1 = zeroAtPlusOne ? -1.0 : 1.0; // HPF는 영점 +1, LPF는 영점 -1
                    b2 = 0;
                    a2 = 0;                       // 형식상
                }
                else
                {
                    // 2차: (1 ∓ z^-1)^2
                    b0 = 1;

                    // 2차 섹션: 중복근에만 ±1 배치
                    b1 = zeroAtPlusOne ? -2.0 : 2.0;
                    b2 = 1;
                }

                secs.Add(new Sos(b0, b1, b2, a0, a1, a2));
            }

            // Catches a pairing that produced too few sections, for example when poles were split
            // differently than the order implies.
            if (secs.Count != expected)
                throw new InvalidOperationException($"Expected {expected} SOS sections, got {secs.Count}");

            return secs;
        }


        /// <summary>
        /// 밴드패스 전용: z-평면 복소쌍 또는 실수쌍마다 2차 섹션 (영점 +1, -1)
        /// </summary>
        static List<Sos> PolesToSosBandpass(List<Complex> zPoles, int order)
        {
            // Shared by FindConjIndex and the loop, so a pole already taken as a partner is
            // skipped when the outer index reaches it.
            var used = new bool[zPoles.Count];
            var secs = new List<Sos>(order);

            int FindConjIndex(int i)
            {
                var target = Complex.Conjugate(zPoles[i]);
                for (int j = 0; j < zPoles.Count; j++)
                    if (!used[j] && j != i && Complex.Abs(zPoles[j] - target) < 1e-7) return j;
                return -1;
            }

            for (int i = 0; i < zPoles.Count; i++)
            {
                if (used[i]) continue;
                var p = zPoles[i];

                // Poles with an imaginary part up to 1e-10 count as real; conjugate matches use a
                // looser 1e-7 distance to absorb rounding from the bilinear map.
                if (Math.Abs(p.Imaginary) > 1e-10)
                {
                    int j = FindConjIndex(i);
                    if (j < 0) throw new InvalidOperationException("Conjugate pole not found (numerical issue).");
                    var q = zPoles[j];
                    used[i] = used[j] = true;
                    // 2차: (1 - (p+q) z^-1 + (pq) z^-2)
                    var A1 = (Complex)1.0;
                    var A2 = -(p + q);
                    var A3 = (p * q);

                    // a1, a2
                    double a0 = A1.Real, a1 = A2.Real, a2 = A3.Real;

                    // 1 - z^-2 equals (1 - z^-1)(1 + z^-1), placing one zero at DC and one at
                    // Nyquist in every bandpass section.
                    double b0 = 1, b1 = 0, b2 = -1;
                    secs.Add(new Sos(b0, b1, b2, a0, a1, a2));

                }
                else
                {
                    // 실수 극점은 짝을 찾는다
                    int j = -1;
                    // A real pole is partnered with the next unused real pole by position, not by
                    // value.
                    for (int t = i + 1; t < zPoles.Count; t++)
                        if (!used[t] && Math.Abs(zPoles[t].Imaginary) <= 1e-10) { j = t; break; }

                    // A bandpass design has no first-order section, so a lone real pole cannot be
                    // placed and the design fails.
                    if (j < 0) throw new InvalidOperationException("Unpaired real pole (numerical issue).");

                    // 실수극점이 2개인 경우 (일반적 2차)
                    var q = zPoles[j];
                    used[i] = used[j] = true;
                    var A1 = (Complex)1.0;
                    var A2 = -(p + q);
                    var A3 = (p * q);
                    double a0 = A1.Real, a1 = A2.Real, a2 = A3.Real;
                    double b0 = 1, b1 = 0, b2 = -1;
                    secs.Add(new Sos(b0, b1, b2, a0, a1, a2));
                }
                // Stops once order sections exist; any poles left over are not examined.
                if (secs.Count == order) break;
            }

            if (secs.Count != order)
                throw new InvalidOperationException($"Expected {order} SOS sections, got {secs.Count}");

            return secs;
        }

        /// <summary>
        /// 주어진 주파수(rad/sample)에서의 전체 SOS 이득을 targetMag으로 정규화
        /// </summary>
        static List<Sos> NormalizeGain(List<Sos> sections, double w, double targetMag)
        {
            Complex ej1 = Complex.FromPolarCoordinates(1.0, -w);       // e^{-jw}
            Complex ej2 = Complex.FromPolarCoordinates(1.0, -2 * w);   // e^{-j2w}

            Complex H = 1.0;
            foreach (var s in sections)
            {
                Complex num = s.b0 + s.b1 * ej1 + s.b2 * ej2;
                Complex den = s.a0 + s.a1 * ej1 + s.a2 * ej2;
                // Multiplies each section's response at z = e^{jw} to get the cascade's overall
                // complex gain.
                H *= (num / den);
            }
            double mag = H.Magnitude;
            // A zero exactly at w gives zero magnitude, which no scale factor can lift to
            // targetMag.
            if (mag <= 0) throw new InvalidOperationException("Gain normalization failed.");

            // Example: a single lowpass section at w = 0 has numerator 1+2+1 = 4, so scale = (1 +
            // a1 + a2)/4, giving unit DC gain.
            double scale = targetMag / mag;
            var first = sections[0];
            // Only the first section's numerator is scaled, which is enough because the cascade
            // gain is the product of all sections; the list is changed in place and returned.
            sections[0] = new Sos(first.b0 * scale, first.b1 * scale, first.b2 * scale, first.a0, first.a1, first.a2);
            return sections;
        }

        /// <summary>
        /// 임의 복소 극점 리스트를 켤레/실수 짝으로 묶어 (bool 1차여부) 튜플 리스트로 반환
        /// </summary>
        static List<(Complex root1, Complex root2, bool first)> PairPoles(List<Complex> poles)
        {
            var used = new bool[poles.Count];
            int FindConjIndex(int i)
            {
                var target = Complex.Conjugate(poles[i]);
                for (int j = 0; j < poles.Count; j++)
                    if (!used[j] && j != i && Complex.Abs(poles[j] - target) < 1e-7) return j;
                return -1;
            }
            var res = new List<(Complex, Complex, bool)>();
            for (int i = 0; i < poles.Count; i++)
            {
                if (used[i]) continue;
                var p = poles[i];
                if (Math.Abs(p.Imaginary) > 1e-10)
                {
                    int j = FindConjIndex(i);
                    if (j < 0) throw new InvalidOperationException("Conjugate pole not found (numerical issue).");
                    var q = poles[j];
                    used[i] = used[j] = true;
                    res.Add((p, q, false));
                }
                else
                {
                    int j = -1;
                    for (int t = i + 1; t < poles.Count; t++)
                        if (!used[t] && Math.Abs(poles[t].Imaginary) <= 1e-10) { j = t; break; }
                    // A real pole takes the next unused real pole as its partner; if none is left,
                    // it becomes a first-order entry whose partner is 0.
                    if (j >= 0)
                    {
                        var q = poles[j];
                        used[i] = used[j] = true;
                        res.Add((p, q, false)); // 실수 극점 2개 → "2차"
                    }
                    else
                    {
                        used[i] = true;
                        res.Add((p, (Complex)0.0, true)); // 홀수 개면 "1차"
                    }
                }
            }
            return res;
        }
    }
}
