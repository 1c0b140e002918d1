/*
 * Loads images from disk for display and returns null instead of throwing for missing or
 * unreadable files. It also parses a color string with a fixed fallback and picks black or white
 * text for it.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviRo.Views;

internal static class Gorsel
{
    public static ImageSource? Yukle(string? yol)
    {
        if (yol == null || !File.Exists(yol))
        {
            return null;
        }

        try
        {
            BitmapImage b = new();
            using MemoryStream akis = new(File.ReadAllBytes(yol));
            b.BeginInit();
            b.CacheOption = BitmapCacheOption.OnLoad;
            // Decodes at 96 pixels high; the width follows the aspect ratio.
            b.DecodePixelHeight = 96;
            b.StreamSource = akis;
            b.EndInit();
            b.Freeze();
            return b;
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException or IOException or InvalidOperationException)
        {
            return null;
        }
    }

    public static ImageSource? Ikon(string? yol)
    {
        if (yol == null || !File.Exists(yol))
        {
            return null;
        }

        try
        {
            using MemoryStream akis = new(File.ReadAllBytes(yol));
            // Takes the frame whose width is closest to 32 pixels, so an icon built by IkonUretici
            // yields its exact 32-pixel frame.
            BitmapFrame cerceve = new IconBitmapDecoder(akis, BitmapCreateOptions.None, BitmapCacheOption.OnLoad)
                .Frames.OrderBy(f => Math.Abs(f.PixelWidth - 32)).First();
            cerceve.Freeze();
            return cerceve;
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException or IOException or InvalidOperationException or ArgumentException or System.Runtime.InteropServices.COMException)
        {
            return null;
        }
    }

    public static Color Renk(string? hex)
    {
        Color varsayilan = Color.FromRgb(0x0F, 0x9D, 0x58);
        if (string.IsNullOrWhiteSpace(hex))
        {
            return varsayilan;
        }

        try
        {
            return ColorConverter.ConvertFromString(hex) is Color c ? c : varsayilan;
        }
        catch (FormatException)
        {
            return varsayilan;
        }
    }

    public static Brush YaziRengi(Color arka) =>
        0.299 * arka.R + 0.587 * arka.G + 0.114 * arka.B > 150 ? Brushes.Black : Brushes.White;
}
