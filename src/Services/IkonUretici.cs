/*
 * Decodes an uploaded image and renders it into square PNG tiles at seven sizes from 16 to 256
 * pixels. It then packs those PNGs into one ICO byte array. Input that cannot be decoded, or is
 * under 16 pixels on a side, yields null.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelviRo.Services;

/// <summary>Yüklenen webp/jpg/png resmi Windows ikonu haline getirir.</summary>
public static class IkonUretici
{
    private static readonly int[] Boyutlar = [16, 24, 32, 48, 64, 128, 256];

    public static byte[]? IcoYap(byte[] veri)
    {
        BitmapSource kaynak;
        try
        {
            using MemoryStream akis = new(veri);
            BitmapDecoder cozucu = BitmapDecoder.Create(akis, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // For multi-frame input, the widest frame is the source for every size.
            kaynak = cozucu.Frames.OrderByDescending(f => f.PixelWidth).First();
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException or ArgumentException or InvalidOperationException or IOException or System.Runtime.InteropServices.COMException)
        {
            return null;
        }
        if (kaynak.PixelWidth < 16 || kaynak.PixelHeight < 16)
        {
            return null;
        }

        List<byte[]> pngler = Boyutlar.Select(b => Png(kaynak, b)).ToList();

        using MemoryStream cikti = new();
        using BinaryWriter w = new(cikti);
        // ICO header: a reserved 0, type 1 for an icon, then the image count.
        w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)pngler.Count);
        // Image data starts after the 6-byte header and one 16-byte directory entry per image.
        // With seven sizes the first PNG sits at 6 + 16 × 7 = 118, and each later one starts at
        // the previous offset plus that PNG's length.
        int ofset = 6 + 16 * pngler.Count;
        for (int i = 0; i < pngler.Count; i++)
        {
            int kenar = Boyutlar[i] >= 256 ? 0 : Boyutlar[i]; // 0 = 256px
            w.Write((byte)kenar); w.Write((byte)kenar); w.Write((byte)0); w.Write((byte)0);
            w.Write((ushort)1); w.Write((ushort)32);
            w.Write((uint)pngler[i].Length); w.Write((uint)ofset);
            ofset += pngler[i].Length;
        }
        foreach (byte[] p in pngler)
        {
            w.Write(p);
        }
        w.Flush();
        return cikti.ToArray();
    }

    private static byte[] Png(BitmapSource kaynak, int boyut)
    {
        // Fits the image inside the square and keeps its aspect ratio, then centers it. For
        // example, 200×100 at size 32 gives a ratio of 0.16 and a 32×16 image drawn at y = 8.
        double oran = Math.Min((double)boyut / kaynak.PixelWidth, (double)boyut / kaynak.PixelHeight);
        double genislik = kaynak.PixelWidth * oran, yukseklik = kaynak.PixelHeight * oran;
        DrawingVisual gorsel = new();
        RenderOptions.SetBitmapScalingMode(gorsel, BitmapScalingMode.HighQuality);
        using (DrawingContext dc = gorsel.RenderOpen())
        {
            dc.DrawImage(kaynak, new Rect((boyut - genislik) / 2, (boyut - yukseklik) / 2, genislik, yukseklik));
        }
        // Pbgra32 keeps an alpha channel, so the bands around a non-square image stay transparent.
        RenderTargetBitmap karo = new(boyut, boyut, 96, 96, PixelFormats.Pbgra32);
        karo.Render(gorsel);
        PngBitmapEncoder kodlayici = new();
        kodlayici.Frames.Add(BitmapFrame.Create(karo));
        using MemoryStream akis = new();
        kodlayici.Save(akis);
        return akis.ToArray();
    }
}
