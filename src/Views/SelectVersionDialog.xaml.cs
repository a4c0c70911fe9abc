/*
 * Lets the user pick one of the given version names; after ShowDialog returns true,
 * SelectedVersion holds the chosen item's text, while Cancel returns false.
 */
using System.Collections.Generic;
using System.Windows;

namespace ValviTec.Views
{
    public partial class SelectVersionDialog : Window
    {
        public string SelectedVersion { get; private set; }

        public SelectVersionDialog(List<string> versionNames)
        {
            InitializeComponent();
            VersionList.ItemsSource = versionNames;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Pressing OK with nothing selected keeps the dialog open and leaves SelectedVersion
            // null.
            if (VersionList.SelectedItem != null)
            {
                SelectedVersion = VersionList.SelectedItem.ToString();
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please select a version.");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
