/*
 * Builds ready-to-run cascaded filters by passing the requested frequencies to the matching design
 * in ButterworthDesigner and wrapping the returned coefficients in a new SosFilter. Argument
 * checks and their exceptions come from the design methods, and each filter starts with zeroed
 * section state.
 */
using Lfilter.Designers;
namespace Lfilter.Filters
{
    public static class FilterFactory
    {
        public static SosFilter CreateLowpass(double fs, double cutoff, int order)
        {
            var sos = ButterworthDesigner.DesignLowpassSos(fs, cutoff, order);
            return new SosFilter(sos);
        }

        public static SosFilter CreateHighpass(double fs, double cutoff, int order)
        {
            var sos = ButterworthDesigner.DesignHighpassSos(fs, cutoff, order);
            return new SosFilter(sos);
        }

        public static SosFilter CreateBandpass(double fs, double low, double high, int order)
        {
            var sos = ButterworthDesigner.DesignBandpassSos(fs, low, high, order);
            return new SosFilter(sos);
        }

        /// <summary>
        /// Q goes straight to the notch design, which always yields a single section.
        /// </summary>
        public static SosFilter CreateNotch(double fs, double f0, double Q)
        {
            var sos = ButterworthDesigner.DesignNotchSos(fs, f0, Q);
            return new SosFilter(sos);
        }
    }
}
