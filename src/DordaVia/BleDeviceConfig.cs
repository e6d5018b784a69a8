/*
 * Data classes describing what a device outputs: each FileConfig has a name, Frame and Interval
 * numbers and an ordered list of ColConfig columns. Each column holds its sign flag, scaling
 * coefficient, unit, length and graph bounds. CsvLog builds its header from Cols in list order.
 */
using System.Collections.Generic;

namespace DordaVia
{
    public class BleDeviceConfig
    {
        public List<FileConfig> Files { get; set; } = new List<FileConfig>();
    }

    public class FileConfig
    {
        public string Name { get; set; } = string.Empty;
        public List<ColConfig> Cols { get; set; } = new List<ColConfig>();
        public int Frame { get; set; }
        public int Interval { get; set; }
    }

    public class ColConfig
    {
        public string Name { get; set; } = string.Empty;
        public bool IsSigned { get; set; } = true;
        public double Coefficient { get; set; } = 1.0;
        public string Unit { get; set; } = string.Empty;
        public int Length { get; set; }

        // グラフ用の最大値列
        public double GraphMaximum { get; set; }

        // グラフ用の最小値列
        public double GraphMinimum { get; set; }
    }
}
