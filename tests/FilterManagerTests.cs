/*
 * Tests that FilterManager saves and reloads its list and hands out copies. Each test points
 * XDG_DATA_HOME at one temporary folder made once for the class, so on Linux saves land there. The
 * singleton is shared by every test, so each test sets its own list before it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DordaVia;

namespace DordaVia.Tests
{
    public class FilterManagerTests
    {
        // On Linux the user's local application data folder is $XDG_DATA_HOME, so the manager's
        // file goes to a temporary folder. GetFolderPath gives an empty path for a folder that does
        // not exist, so it is created first.
        private static readonly string DataHome = Path.Combine(Path.GetTempPath(), "DordaViaTests-" + Guid.NewGuid());

        public FilterManagerTests()
        {
            // This comes before the environment change because the data folder has to exist before
            // it is used.
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        [Fact]
        public void SavedListIsReadBackByAFreshLoad()
        {
            var list = new List<FilterParameter>
            {
                new FilterParameter { Name = "lp", Order = 2, FilterType = FilterType.low, HighCutoff = 10 },
                new FilterParameter { Name = "bp", Order = 4, FilterType = FilterType.bandpass, LowCutoff = 1.5, HighCutoff = 20 },
            };
            FilterManager.GetInstance().SetList(list);
            FilterManager.GetInstance().Save();

            // nonPublic lets Activator call the private constructor. That gives a second manager
            // that loads the file just saved, as a new process would, while the shared singleton
            // loaded its list at first use.
            var fresh = (FilterManager)Activator.CreateInstance(typeof(FilterManager), nonPublic: true)!;
            var read = fresh.GetList();

            // The tuples compare field by field, so the check holds even though GetList returns
            // copies and not the saved objects.
            Assert.Equal(
                list.Select(p => (p.Name, p.Order, p.FilterType, p.LowCutoff, p.HighCutoff)),
                read.Select(p => (p.Name, p.Order, p.FilterType, p.LowCutoff, p.HighCutoff)));
        }

        [Fact]
        public void ChangesToATakenListAreNotKeptWithoutSetList()
        {
            FilterManager.GetInstance().SetList(new List<FilterParameter> { new FilterParameter { Name = "kept" } });

            var taken = FilterManager.GetInstance().GetList();
            taken.Add(new FilterParameter { Name = "added" });
            // Neither change reaches the kept list: the collection is new, and each item in it is
            // a copy.
            taken[0].Name = "renamed";

            Assert.Equal(new[] { "kept" }, FilterManager.GetInstance().GetList().Select(p => p.Name));
        }
    }
}
