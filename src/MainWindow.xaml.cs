/*
 * Main window whose click handler puts a newly built WriteASongView into the content area, so the
 * previous view's state is not kept.
 */
using System.Windows;
using System.Windows.Controls;
using ValviTec.Views;

namespace ValviTec;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void WriteASong_Click(object sender, RoutedEventArgs e)
    {
        MainContentControl.Content = new WriteASongView();
    }
}
