/*
 * Settings for one signal filter: a name, an order, the filter type (band-pass by default) and low
 * and high cutoff frequencies. Copy returns a new instance with the same values. Every member is a
 * value or a string, so changing the copy leaves the original untouched.
 */
using Microsoft.Win32;
using OxyPlot;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace DordaVia
{
    class FilterParameter
    {
        public int Order { get; set; }
        public string Name { get; set; } = string.Empty;

        // ローパス・ハイパス・バンドパス・バンドストップ
        public FilterType FilterType { get; set; } = FilterType.bandpass;

        // カットオフ周波数（低域側）
        public double LowCutoff { get; set; }
        // カットオフ周波数（高域側）
        public double HighCutoff { get; set; }

        public FilterParameter Copy()
        {
            return new FilterParameter()
            {
                Name = this.Name,
                Order = this.Order,
                LowCutoff = this.LowCutoff,
                HighCutoff = this.HighCutoff,
                FilterType = this.FilterType,
            };
        }
    }
}
