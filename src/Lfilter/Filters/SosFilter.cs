/*
 * Runs each sample through a chain of Biquad sections, feeding each section's output into the next
 * in the order the coefficients were supplied. Section state carries over between Process calls,
 * so one instance should follow one continuous signal, and Reset zeroes the state of every
 * section.
 */
using System;
using System.Collections.Generic;

namespace Lfilter.Filters
{
    /// <summary>
    /// 여러 개의 Biquad를 직렬로 연결하는 SOS 필터
    /// </summary>
    public sealed class SosFilter
    {
        private readonly Biquad[] sections;

        public SosFilter(IEnumerable<(double b0, double b1, double b2, double a0, double a1, double a2)> sos)
        {
            if (sos == null) throw new ArgumentNullException(nameof(sos));

            var list = new List<Biquad>();
            // An empty sequence yields no sections, in which case Process returns its input
            // unchanged.
            foreach (var s in sos)
                list.Add(new Biquad(s.b0, s.b1, s.b2, s.a0, s.a1, s.a2));

            sections = list.ToArray();
        }

        public double Process(double x)
        {
            double y = x;
            for (int i = 0; i < sections.Length; i++)
            {
                y = sections[i].Process(y);
            }
            return y;
        }

        public void Reset()
        {
            for (int i = 0; i < sections.Length; i++)
                sections[i].Reset(0, 0);
        }
    }
}
