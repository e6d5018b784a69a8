/*
 * Settings dialog that starts a five-second BLE scan when constructed and fills three combo boxes
 * from fixed option lists, preselecting the saved choices. After the window loads it waits out the
 * scan, then lists named devices as checkboxes, ticking those whose addresses were saved. Save
 * requires at least one ticked device and an output folder that exists or can be created. It then
 * writes addresses, option values and the folder to application settings and closes with
 * DialogResult true. Saved addresses are 12-digit hex strings joined by semicolons, the same
 * format LoadSavedAddressSet reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DordaVia
{
    public partial class ConfigWindow : Window
    {
        /// <summary>
        /// Row model for one device checkbox; the checkbox's IsChecked binding writes ticks back
        /// into IsSelected, which SaveButton_Click then reads.
        /// </summary>
        public class BleDeviceItem
        {
            public ulong BluetoothAddress { get; set; }
            public string Name { get; set; } = "";
            public string MacAddress { get; set; } = "";

            public string DisplayText => $"{Name}  ({MacAddress})";
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// One combo box option: DisplayName is what the user sees and Value is what goes into
        /// settings.
        /// </summary>
        public class RangeComboBoxList
        {
            public string? DisplayName { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// Stays empty until Window_Loaded finishes, so pressing Save before the list appears fails
        /// the at-least-one-device check.
        /// </summary>
        List<BleDeviceItem> _deviceItems = new List<BleDeviceItem>();

        private readonly ObservableCollection<RangeComboBoxList> accRangeComboBoxList = new ObservableCollection<RangeComboBoxList>();
        private readonly ObservableCollection<RangeComboBoxList> gyroRangeComboBoxList = new ObservableCollection<RangeComboBoxList>();
        private readonly ObservableCollection<RangeComboBoxList> samplingRateComboBoxList = new ObservableCollection<RangeComboBoxList>();

        public ConfigWindow()
        {
            InitializeComponent();

            // BLE スキャン開始（並行で）
            BleDeviceWatcher.GetInstance().StartWatch(milliseconds: 5000, clearBeforeStart: true);

            AccRangeComboBox.ItemsSource = accRangeComboBoxList;
            // Setting values do not follow list order: the first three options map to 1, 2 and 3,
            // and the last maps to 0.
            accRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "2G", Value = 1 });
            accRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "4G", Value = 2 });
            accRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "8G", Value = 3 });
            accRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "16G", Value = 0 });
            // Maps a stored value back to an index: 0 selects the last item, and any other value v
            // selects index v-1. Example: AccRange 2 gives index 1 (4G), and AccRange 0 gives
            // index 3 (16G).
            AccRangeComboBox.SelectedIndex = (Properties.Settings.Default.AccRange == 0 ? 3 : Properties.Settings.Default.AccRange - 1);

            GyroRangeComboBox.ItemsSource = gyroRangeComboBoxList;
            gyroRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "250DPS", Value = 1 });
            gyroRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "500DPS", Value = 2 });
            gyroRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "1000DPS", Value = 3 });
            gyroRangeComboBoxList.Add(new RangeComboBoxList() { DisplayName = "2000DPS", Value = 0 });
            GyroRangeComboBox.SelectedIndex = (Properties.Settings.Default.GyroRange == 0 ? 3 : Properties.Settings.Default.GyroRange - 1);

            SamplingRateComboBox.ItemsSource = samplingRateComboBoxList;
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "20Hz", Value = 1 });
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "50Hz", Value = 2 });
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "100Hz", Value = 3 });
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "250Hz", Value = 4 });
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "500Hz", Value = 5 });
            samplingRateComboBoxList.Add(new RangeComboBoxList() { DisplayName = "1000Hz", Value = 0 });
            // Same rule over six items: SamplingRate 0 gives index 5 (1000Hz), and 4 gives index 3
            // (250Hz).
            SamplingRateComboBox.SelectedIndex = (Properties.Settings.Default.SamplingRate == 0 ? 5 : Properties.Settings.Default.SamplingRate - 1);

            // 保存済みの出力先フォルダ
            LogFolderTextBox.Text = Properties.Settings.Default.LogFolder;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 5秒スキャンしているので、少し待ってからリストを取る
            await Task.Delay(TimeSpan.FromMilliseconds(5000));

            // Only devices that advertised a local name during the scan are listed, so a nameless
            // device cannot be selected.
            var devices = BleDeviceWatcher.GetInstance().GetBleDevices(includeNameless: false);

            // 保存済みの選択を復元
            var savedSet = LoadSavedAddressSet(Properties.Settings.Default.BleDeviceName);

            // A device is ticked when its address, formatted as 12 uppercase hex digits with zero
            // padding, is in the saved set; the set ignores case.
            _deviceItems = devices.Select(d => new BleDeviceItem
            {
                BluetoothAddress = d.BluetoothAddress,
                Name = string.IsNullOrWhiteSpace(d.Name) ? "(no name)" : d.Name,
                MacAddress = d.MacAddress,
                IsSelected = savedSet.Contains(d.BluetoothAddress.ToString("X12")),
            }).ToList();

            DeviceItemsControl.ItemsSource = _deviceItems;
        }

        /// <summary>
        /// Returns an empty set for a blank setting. Otherwise the value is split on ';',
        /// surrounding spaces and empty tokens are ignored, and each 12-hex-digit token becomes one
        /// entry.
        /// </summary>
        private static HashSet<string> LoadSavedAddressSet(string? saved)
        {
            if (string.IsNullOrWhiteSpace(saved)) return new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var tokens = saved.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                              .Select(x => x.Trim())
                              .Where(x => x.Length > 0)
                              .ToList();

            // “単一アドレス”用の古い設定なら、これは捨てる
            if (!tokens.All(t => t.Length == 12 && t.All(Uri.IsHexDigit)))
            {
                // A single token that is not exactly 12 hex digits rejects the whole setting; it
                // is blanked and saved at once, so the old value is lost even if the user then
                // cancels.
                Properties.Settings.Default.BleDeviceName = "";
                Properties.Settings.Default.Save();
                return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            return new HashSet<string>(tokens, StringComparer.OrdinalIgnoreCase);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedList = _deviceItems.Where(d => d.IsSelected).ToList();

            if (selectedList.Count == 0)
            {
                MessageBox.Show("デバイスを1つ以上選択してください。", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (string.IsNullOrWhiteSpace(LogFolderTextBox.Text))
            {
                MessageBox.Show("CSV出力先フォルダーを指定してください。", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                LogFolderTextBox.Focus();
                return;
            }

            // A missing folder is created here; if that fails, the exception message is shown and
            // the dialog stays open.
            if (System.IO.Directory.Exists(LogFolderTextBox.Text) == false)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(LogFolderTextBox.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"CSV出力先フォルダーを作成できません。:{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    LogFolderTextBox.Focus();
                    return;
                }
            }

            // Uses the same X12 format that Window_Loaded compares against, so the selection
            // survives a round trip.
            Properties.Settings.Default.BleDeviceName =
                string.Join(";", selectedList.Select(d => d.BluetoothAddress.ToString("X12")));

            // Stores the option's Value, not its index; the constructor reverses this mapping when
            // the dialog reopens.
            Properties.Settings.Default.AccRange = accRangeComboBoxList[AccRangeComboBox.SelectedIndex].Value;
            Properties.Settings.Default.GyroRange = gyroRangeComboBoxList[GyroRangeComboBox.SelectedIndex].Value;
            Properties.Settings.Default.SamplingRate = samplingRateComboBoxList[SamplingRateComboBox.SelectedIndex].Value;
            Properties.Settings.Default.LogFolder = LogFolderTextBox.Text;
            // Nothing is persisted until every check above has passed, and then all settings are
            // saved together.
            Properties.Settings.Default.Save();

            this.DialogResult = true;
            this.Close();
        }

        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            dialog.Multiselect = false;
            dialog.Title = "CSV保存先フォルダーを選択してください";
            // The picker opens at whatever folder is typed so far; the text box changes only if
            // the user confirms.
            dialog.DefaultDirectory = LogFolderTextBox.Text;

            if (dialog.ShowDialog()==true)
            {
                LogFolderTextBox.Text= dialog.FolderName;
            }
        }
    }
}
