/*
 * Tests the Lfilter library directly at 100 Hz sampling. Each factory filter gets a constant or a
 * sine, and its settled output is checked. The tests also check the designer's argument errors and
 * show that Reset clears the state carried between samples.
 */
using System;
using System.Linq;
using Lfilter.Designers;
using Lfilter.Filters;

namespace DordaVia.Tests
{
    public class LfilterLibraryTests
    {
        private const double Fs = 100;

        /// <summary>
        /// Process is called once for each sample, in order, so state stays in the filter object
        /// from one call to the next.
        /// </summary>
        private static double[] Run(SosFilter filter, Func<int, double> signal, int n = 1000) =>
            Enumerable.Range(0, n).Select(i => filter.Process(signal(i))).ToArray();

        private static double Peak(double[] y) => y.Skip(y.Length / 2).Max(Math.Abs);

        private static double Sine(double f, int i) => Math.Sin(2 * Math.PI * f * i / Fs);

        [Fact]
        public void FactoryFiltersBehaveAsTheirNamesSay()
        {
            // Each check builds a new filter, so no state carries over. A 10 Hz low-pass keeps a
            // constant and damps 40 Hz, and the high-pass below does the reverse.
            Assert.Equal(1.0, Run(FilterFactory.CreateLowpass(Fs, 10, 3), i => 1.0).Last(), 6);
            Assert.InRange(Peak(Run(FilterFactory.CreateLowpass(Fs, 10, 3), i => Sine(40, i))), 0.0, 0.05);

            Assert.Equal(0.0, Run(FilterFactory.CreateHighpass(Fs, 10, 2), i => 1.0).Last(), 6);
            Assert.InRange(Peak(Run(FilterFactory.CreateHighpass(Fs, 10, 2), i => Sine(40, i))), 0.95, 1.05);

            Assert.InRange(Peak(Run(FilterFactory.CreateBandpass(Fs, 8, 12, 2), i => Sine(10, i))), 0.95, 1.05);
            Assert.InRange(Peak(Run(FilterFactory.CreateBandpass(Fs, 8, 12, 2), i => Sine(40, i))), 0.0, 0.05);

            // The notch takes out 10 Hz to within 0.01, yet it passes a constant with gain one.
            Assert.InRange(Peak(Run(FilterFactory.CreateNotch(Fs, 10, 2), i => Sine(10, i))), 0.0, 0.01);
            Assert.Equal(1.0, Run(FilterFactory.CreateNotch(Fs, 10, 2), i => 1.0).Last(), 6);
        }

        [Fact]
        public void DesignerRejectsACutoffAtNyquistAndAnOrderBelowOne()
        {
            // 50 Hz is half of the 100 Hz sampling rate, which is the Nyquist limit. Order zero is
            // rejected with the more specific out-of-range exception.
            Assert.Throws<ArgumentException>(() => ButterworthDesigner.DesignLowpassSos(Fs, 50, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => ButterworthDesigner.DesignHighpassSos(Fs, 10, 0));
        }

        [Fact]
        public void ResetMakesASecondRunGiveTheSameOutput()
        {
            var filter = FilterFactory.CreateBandpass(Fs, 8, 12, 2);
            var first = Run(filter, i => Sine(10, i), 50);
            // Without Reset, the second run would start from the state left by the first 50
            // samples. Exact equality needs that state fully cleared.
            filter.Reset();

            Assert.Equal(first, Run(filter, i => Sine(10, i), 50));
        }
    }
}
