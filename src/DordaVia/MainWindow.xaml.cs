/*
 * The window the app starts with: two buttons, each opening one of the app's dialogs as a modal
 * window owned by this one.
 */
using System.Windows;

namespace DordaVia
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ConfigButton_Click(object sender, RoutedEventArgs e)
        {
            new ConfigWindow { Owner = this }.ShowDialog();
        }

        private void FilterConfigButton_Click(object sender, RoutedEventArgs e)
        {
            new FilterConfigWindow { Owner = this }.ShowDialog();
        }
    }
}
