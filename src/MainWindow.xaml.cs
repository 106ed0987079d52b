using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MGSILauncher
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            UpdateSaveProfileList();
        }

        /// <summary>
        /// Refills the profile list from the profile file, keeping the chosen profile when it is still there.
        /// </summary>
        public void UpdateSaveProfileList()
        {
            object chosen = cmbSaveProfile.SelectedItem;
            var profiles = SavesWindow.Load();
            cmbSaveProfile.ItemsSource = profiles == null ? new List<string>() : profiles.Keys.ToList();
            cmbSaveProfile.SelectedItem = chosen;
            if (cmbSaveProfile.SelectedIndex == -1) { cmbSaveProfile.SelectedIndex = 0; }
        }

        private void OpenSavesWindow(object sender, RoutedEventArgs e)
        {
            new SavesWindow((App)Application.Current, this) { Owner = this }.ShowDialog(cmbSaveProfile.SelectedItem as string);
        }

        private void OpenPatchWindow(object sender, RoutedEventArgs e)
        {
            new PatchWindow { Owner = this }.ShowDialog();
        }
    }
}
