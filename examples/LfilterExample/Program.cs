// Designs a 2nd-order 5 Hz Butterworth low-pass for 100 Hz sampling, runs a 2 Hz sine with a
// 30 Hz ripple on it through the filter, and prints input and output side by side.
using System;
using Lfilter.Filters;

const double fs = 100;
var lowpass = FilterFactory.CreateLowpass(fs, 5, 2);

Console.WriteLine("  n      input     output");
for (int n = 0; n < 40; n++)
{
    double x = Math.Sin(2 * Math.PI * 2 * n / fs) + 0.5 * Math.Sin(2 * Math.PI * 30 * n / fs);
    Console.WriteLine($"{n,3} {x,10:F4} {lowpass.Process(x),10:F4}");
}
