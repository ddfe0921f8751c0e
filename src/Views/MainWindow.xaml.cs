/*
 * Code-behind for the main window; it only loads the XAML layout.
 */
using System.Windows;

namespace CaptainsDeckhand.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
