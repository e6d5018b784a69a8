/*
 * One measurement row: the time it was taken and its values, in column order. CsvLog.Write writes
 * it as one CSV line.
 */
using System;

namespace DordaVia
{
    class Frame
    {
        public DateTime TheoreticalMeasurementDateTime { get; set; }
        public double[] Values { get; set; } = Array.Empty<double>();
    }
}
