namespace Lfilter.Filters
{
    /// <summary>
    /// 2차 IIR 필터 (Direct Form II Transposed)
    /// H(z) = (b0 + b1 z^-1 + b2 z^-2) / (a0 + a1 z^-1 + a2 z^-2)
    /// </summary>
    public sealed class Biquad
    {
        private readonly double b0, b1, b2, a1, a2;
        private double z1, z2;

        public Biquad(double b0, double b1, double b2, double a0, double a1, double a2)
        {
            // a0 정규화
            this.b0 = b0 / a0;
            this.b1 = b1 / a0;
            this.b2 = b2 / a0;
            this.a1 = a1 / a0;
            this.a2 = a2 / a0;

            z1 = z2 = 0.0;
        }

        public double Process(double x)
        {
            double y = b0 * x + z1;
            z1 = b1 * x - a1 * y + z2;
            z2 = b2 * x - a2 * y;
            return y;
        }

        public void Reset(double z1, double z2)
        {
            this.z1 = z1;
            this.z2 = z2;
        }
    }
}
