using System.Windows;

namespace ValviTec;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
