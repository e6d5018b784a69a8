/*
 * Keeps the one list of filter settings for the whole process. The list is read from a JSON file
 * under the user's local application data when the manager is first used; no file means an empty
 * list. GetList hands out copies, so edits count only once they are given back with SetList, and
 * Save writes the kept list to the file, letting its exceptions through to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DordaVia
{
    class FilterManager
    {
        private static readonly string FilePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DordaVia", "filters.json");

        private static readonly FilterManager _Instance = new FilterManager();

        private List<FilterParameter> _FilterParameterList = new List<FilterParameter>();

        public static FilterManager GetInstance()
        {
            return _Instance;
        }

        private FilterManager()
        {
            if (File.Exists(FilePath))
            {
                _FilterParameterList = JsonSerializer.Deserialize<List<FilterParameter>>(File.ReadAllText(FilePath)) ?? new List<FilterParameter>();
            }
        }

        public ObservableCollection<FilterParameter> GetList()
        {
            return new ObservableCollection<FilterParameter>(_FilterParameterList.Select(p => p.Copy()));
        }

        public void SetList(List<FilterParameter> list)
        {
            _FilterParameterList = list;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_FilterParameterList));
        }
    }
}
