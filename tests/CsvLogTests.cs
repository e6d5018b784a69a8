/*
 * Tests CsvLog against a temporary folder that Dispose deletes with its contents. The checks cover
 * the header built from the column settings, one row per frame, a write before Open and an Open
 * into a folder that does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DordaVia;

namespace DordaVia.Tests
{
    public class CsvLogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string _Dir = Directory.CreateTempSubdirectory("DordaViaCsv").FullName;

        private static readonly FileConfig Config = new FileConfig
        {
            Cols = new List<ColConfig> { new ColConfig { Name = "AccX", Unit = "G" }, new ColConfig { Name = "T" } },
        };

        public void Dispose() => Directory.Delete(_Dir, true);

        [Fact]
        public void OpenWritesTheHeaderAndWriteAddsARow()
        {
            var log = new CsvLog("acc");
            Assert.True(log.Open(Path.Combine(_Dir, "log"), Config));
            log.Write(new Frame { TheoreticalMeasurementDateTime = new DateTime(2026, 1, 2, 3, 4, 5, 67), Values = new double[] { 2, 3, 25 } });
            log.Close();

            // CsvLog joins folder and name with a backslash, so off Windows the file lands beside
            // the folder with the backslash in its name.
            var file = Assert.Single(Directory.GetFiles(_Dir, "*acc.csv"));
            // The header is Time, then each column name with its unit in brackets if it has one,
            // then Temp. The three values fill AccX, T and Temp, and 67 milliseconds shows as
            // .067.
            Assert.Equal(new[] { "Time,AccX[G],T,Temp", "2026/01/02 03:04:05.067,2,3,25" }, File.ReadAllLines(file));
        }

        [Fact]
        public void WriteBeforeOpenWritesNothingAndAnUnwritableFolderFailsToOpen()
        {
            var log = new CsvLog("acc");
            log.Write(new Frame { Values = new double[] { 1 } });
            // The folder is still empty, so a Write with no open file creates nothing.
            Assert.Empty(Directory.GetFileSystemEntries(_Dir));

            // The folder named missing is never created, so Open returns false.
            Assert.False(log.Open(Path.Combine(_Dir, "missing", "log"), Config));
        }
    }
}
