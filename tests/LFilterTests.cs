/*
 * Tests LFilter at 100 Hz sampling. Each test runs 1000 samples through a filter built from a
 * FilterParameter and checks the output once it has settled.
 */
using System;
using System.Linq;
using DordaVia;

namespace DordaVia.Tests
{
    public class LFilterTests
    {
        private const double Fs = 100;

        private static double[] Run(FilterParameter p, Func<int, double> signal, int n = 1000)
        {
            // The enum name is passed as the filter-type string, so the FilterType names must
            // match what LFilter accepts.
            var filter = new LFilter(p.Order, p.LowCutoff, p.HighCutoff, Fs, p.FilterType.ToString());
            return filter.ApplyFilter(Enumerable.Range(0, n).Select(signal).ToArray());
        }

        /// <summary>
        /// Only the second half of the output counts, so the start-up transient cannot raise the
        /// peak.
        /// </summary>
        private static double Peak(double[] y) => y.Skip(y.Length / 2).Max(Math.Abs);

        [Fact]
        public void LowPassKeepsAConstantAndHighPassRemovesIt()
        {
            var low = new FilterParameter { Order = 2, FilterType = FilterType.low, HighCutoff = 10 };
            var high = new FilterParameter { Order = 2, FilterType = FilterType.high, LowCutoff = 10 };

            // A constant is frequency zero. At zero a low-pass has gain one and a high-pass has
            // gain zero, checked here to six decimals.
            Assert.Equal(1.0, Run(low, i => 1.0).Last(), 6);
            Assert.Equal(0.0, Run(high, i => 1.0).Last(), 6);
        }

        [Fact]
        public void BandPassPassesASineInTheBandAndDampsOneFarOutside()
        {
            var band = new FilterParameter { Order = 2, FilterType = FilterType.bandpass, LowCutoff = 8, HighCutoff = 12 };

            // A 10 Hz sine sits in the middle of the 8 to 12 Hz band and keeps its full amplitude.
            // A 40 Hz sine falls far outside the band and drops below 0.05.
            Assert.InRange(Peak(Run(band, i => Math.Sin(2 * Math.PI * 10 * i / Fs))), 0.95, 1.05);
            Assert.InRange(Peak(Run(band, i => Math.Sin(2 * Math.PI * 40 * i / Fs))), 0.0, 0.05);
        }

        [Fact]
        public void OddOrderLowPassHalvesThePowerAtItsCutoff()
        {
            var low = new FilterParameter { Order = 3, FilterType = FilterType.low, HighCutoff = 10 };

            // Half the power means an amplitude of 1/sqrt(2), about 0.707, which lies inside the
            // 0.65 to 0.75 range.
            Assert.InRange(Peak(Run(low, i => Math.Sin(2 * Math.PI * 10 * i / Fs))), 0.65, 0.75);
        }
    }
}
