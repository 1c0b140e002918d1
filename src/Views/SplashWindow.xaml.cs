/*
 * Shows the logo at the given path and leaves Logo untouched when loading fails.
 */
using System.Windows;

namespace VelviRo.Views;

public partial class SplashWindow : Window
{
    public SplashWindow(string? logoYolu)
    {
        InitializeComponent();
        var kaynak = Gorsel.Yukle(logoYolu);
        if (kaynak != null)
        {
            Logo.Source = kaynak;
        }
    }
}
