using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DordaVia
{
    /// <summary>
    /// FilterConfigWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterConfigWindow : Window
    {
        /// <summary>
        /// -1 means no row is selected. MainDataGrid_SelectedCellsChanged keeps it in step with the
        /// grid, and Delete uses it.
        /// </summary>
        private int _SelectedIndex= -1;

        ObservableCollection<FilterParameter> _FilterParameterList;

        public FilterConfigWindow()
        {
            _FilterParameterList= FilterManager.GetInstance().GetList();

            InitializeComponent();

            // 全く同じリストなので同期したように振る舞う！！
            MainDataGrid.ItemsSource = _FilterParameterList;

            // Disabled until a row is selected.
            DeleteButton.IsEnabled = false;
        }

        private void MainDataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            if(MainDataGrid.SelectedItem!=null)
            {
                // Position of the selected item in _FilterParameterList, which Delete removes; the
                // grid's view order differs from it once a column is sorted.
                _SelectedIndex = _FilterParameterList.IndexOf((FilterParameter)MainDataGrid.SelectedItem);
                DeleteButton.IsEnabled = true;
            }
            else
            {
                _SelectedIndex = -1;
                DeleteButton.IsEnabled = false;
            }
        }

        // フィルター情報群の追加
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            _FilterParameterList.Add(new FilterParameter());
        }

        // フィルター情報群の削除
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_SelectedIndex >= 0)
            {
                if (MessageBox.Show("選択行を削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    _FilterParameterList.RemoveAt(_SelectedIndex);
                    // Clears the selection so a later Delete needs a row to be chosen again.
                    MainDataGrid.UnselectAllCells();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValid(MainDataGrid))
            {
                MessageBox.Show("入力エラーがあります。", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 同じ名前がないことを確認する
            Dictionary<string, FilterParameter> oldNames = new Dictionary<string, FilterParameter>();
            // Names must be non-empty and unique. The dictionary's default comparison is
            // case-sensitive, so names differing only in case, such as filter and Filter, are both
            // accepted.
            foreach (var p in _FilterParameterList)
            {
                if(p.Name==null || p.Name.Length== 0)
                {
                    MessageBox.Show("Nameを入力してください。", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if(oldNames.ContainsKey(p.Name))
                {
                    MessageBox.Show("同じNameを入力しないでください。", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                oldNames.Add(p.Name, p);
            }

            try
            {
                // 更新して
                FilterManager.GetInstance().SetList(_FilterParameterList.ToList());

                // 保存して
                FilterManager.GetInstance().Save();

                // 閉じる
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存に失敗しました。:{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // 入力項目に入力エラーがないか確認する
        public static bool IsValid(DependencyObject parent)
        {
            // Walks the whole visual tree depth-first, and any element with a validation error
            // fails the check. An example is a grid cell whose text could not be converted to its
            // number property.
            if (System.Windows.Controls.Validation.GetHasError(parent))
                return false;

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                if (!IsValid(VisualTreeHelper.GetChild(parent, i)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
