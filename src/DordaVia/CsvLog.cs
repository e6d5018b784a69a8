/*
 * Writes one CSV file per Open call: a header row built from a FileConfig's column list, then one
 * row per Frame with its measurement time and values. Open must come before Write, and Write does
 * nothing while no file is open. Close can be called any number of times.
 */
using DordaVia.Properties;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace DordaVia
{
    class CsvLog
    {
        private StreamWriter? _Writer;
        private FileConfig? _FileConfig;
        private string _FileNameTag;
        /// <summary>
        /// Reused line buffer, cleared after every header or row so text never carries over into
        /// the next line.
        /// </summary>
        private StringBuilder _LineBuffer = new StringBuilder();

        public CsvLog(string filenametag)
        {
            _FileNameTag = filenametag;
        }

        ~CsvLog()
        {
            Close();
        }

        public bool Open(string folder, FileConfig config)
        {
            _FileConfig = config;

            try
            {
                Close();    // 念のために、前のファイルを閉じてから開く

                // ファイル名作成し、開く
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // Shift_JIS needs the code-page provider registered just above; without it
                // GetEncoding throws and Open returns false.
                Encoding enc = Encoding.GetEncoding("Shift_JIS");
                // Opens in append mode, and the file name includes the time to the second. Two
                // opens with the same tag within one second therefore write into the same file,
                // each adding a header.
                _Writer = new StreamWriter(folder + "\\" + CreateFileName(), true, enc);
                _Writer.AutoFlush = true;

                // ファイルのヘッダ作成
                _LineBuffer.Append("Time");
                // Header example: a column AccX with unit G plus a column T with no unit gives
                // Time,AccX[G],T,Temp.
                foreach (ColConfig colconfig in _FileConfig.Cols)
                {
                    _LineBuffer.Append("," + colconfig.Name);
                    if (colconfig.Unit != string.Empty)
                    {
                        _LineBuffer.Append("[" + colconfig.Unit + "]");
                    }
                }
                _LineBuffer.Append(",Temp");
                _Writer.WriteLine(_LineBuffer.ToString());
                _LineBuffer.Clear();
                return true;
            }
            catch (System.Exception)
            {
                // Any failure, such as an unwritable folder, is reported only as false; the
                // exception itself is dropped.
                return false;
            }
        }

        private string CreateFileName()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss_") + _FileNameTag + ".csv";
        }

        public void Write(Frame frame)
        {
            if (_Writer == null) return;

            // The time comes from the frame's theoretical timestamp, with milliseconds, rather
            // than from the clock at write time.
            _LineBuffer.Append(frame.TheoreticalMeasurementDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));

            // 各列
            foreach (var value in frame.Values)
            {
                _LineBuffer.Append("," + value.ToString());
            }

            if (_Writer != null)
            {
                _Writer.WriteLine(_LineBuffer.ToString());
            }

            _LineBuffer.Clear();
        }

        public void Close()
        {
            if (_Writer != null)
            {
                _Writer.Close();
            }
            _Writer = null;
        }
    }
}
