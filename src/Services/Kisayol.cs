/*
 * Keeps desktop and Start Menu shortcuts that point into this installation in line with a company
 * name and icon, and deletes them on cleanup. Both public entry points derive the install root
 * from the running executable, scan the existing shortcut folders for .lnk files whose target
 * starts with that root, and edit or delete them through the WScript.Shell COM object. Uygula
 * keeps one shortcut per folder, renames it to the sanitized name and records the survivors in the
 * settings, which Temizle later reads alongside a fresh scan. The shell is notified after each
 * pass so icons refresh.
 */
using System.IO;
using System.Runtime.InteropServices;
using VelviRo.Models;

namespace VelviRo.Services;

/// <summary>Masaüstü ve Başlat Menüsü kısayolları.</summary>
public static class Kisayol
{
    private const string VarsayilanAd = "Solnomex B2B";

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int olay, int bayrak, nint a, nint b);

    /// <summary>Bu kurulumu gösteren kısayollar firma adı ve ikonla güncellenir; fazlası silinir.</summary>
    public static void Uygula(string firmaAdi, string? ikonYolu, UygulamaAyarlari ayarlar)
    {
        var exe = Environment.ProcessPath!;
        // A null root means the executable is not inside a folder named current, so shortcuts are
        // left alone outside an installed layout.
        var kok = KurulumKoku(exe);
        if (kok is null) return;

        var dosyaAdi = DosyaAdi(firmaAdi);
        // The icon location carries index 0; a missing custom icon falls back to the executable's
        // own icon.
        var ikon = (ikonYolu is not null && File.Exists(ikonYolu) ? ikonYolu : exe) + ",0";
        var takip = new List<string>();

        foreach (var dizin in Dizinler())
        {
            var kendi = BizimKisayollar(dizin, kok);
            // Folders without one of our shortcuts are skipped, so this method never creates a new
            // shortcut.
            if (kendi.Count == 0) continue;

            var hedefYol = Path.Combine(dizin, dosyaAdi + ".lnk");
            // Prefers a shortcut already named after the target, otherwise the first one found;
            // with Eski.lnk and Yeni.lnk for company Yeni, Yeni.lnk stays and Eski.lnk is deleted.
            var kalan = kendi.FirstOrDefault(k => string.Equals(k, hedefYol, StringComparison.OrdinalIgnoreCase))
                        ?? kendi[0];

            foreach (var eski in kendi.Where(y => y != kalan)) Sil(eski);

            Duzenle(kalan, ikon, firmaAdi);

            // Firma adı değiştiyse dosyanın da adı değişmeli; aksi hâlde masaüstünde iki kopya görünür.
            if (!string.Equals(kalan, hedefYol, StringComparison.OrdinalIgnoreCase) && !File.Exists(hedefYol))
            {
                try
                {
                    // If the move fails, kalan keeps the old path, and that path is refreshed and
                    // recorded.
                    File.Move(kalan, hedefYol);
                    kalan = hedefYol;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Gerekmiyor; bırakılan adla da çalışır.
                }
            }

            Yenile(kalan);
            takip.Add(kalan);
        }

        // Replaces the recorded list entirely, so folders where nothing was found drop out.
        ayarlar.Kisayollar = takip;
        SHChangeNotify(0x08000000, 0, 0, 0); // SHCNE_ASSOCCHANGED
    }

    /// <summary>Kaydedilen kısayolları ve hedefi bu kurulumda olanları siler.</summary>
    public static void Temizle(UygulamaAyarlari ayarlar)
    {
        var exe = Environment.ProcessPath;
        var kok = exe is null ? null : KurulumKoku(exe);

        // Recorded entries are deleted only if they end in .lnk; shortcuts currently pointing into
        // the install root are added, and duplicates across both sources are removed
        // case-insensitively.
        var aday = ayarlar.Kisayollar.Where(y => y.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)).ToList();
        if (kok is not null) aday.AddRange(Dizinler().SelectMany(d => BizimKisayollar(d, kok)));

        foreach (var yol in aday.Distinct(StringComparer.OrdinalIgnoreCase)) Sil(yol);
        SHChangeNotify(0x08000000, 0, 0, 0);
    }

    /// <summary>Dosya adı geçersiz karakterden, sondaki noktadan, boşluktan ve aşırı uzunluktan arındırılır.</summary>
    public static string DosyaAdi(string firmaAdi)
    {
        var gecersiz = Path.GetInvalidFileNameChars();
        // Example: "  Acme/Ltd. " loses the slash, the outer spaces and the trailing dot, giving
        // "AcmeLtd".
        var temiz = new string((firmaAdi ?? "").Where(c => !gecersiz.Contains(c)).ToArray()).Trim().TrimEnd('.').Trim();
        if (temiz.Length > 60) temiz = temiz[..60].Trim();
        // Names longer than 60 characters are cut and re-trimmed; an empty result falls back to
        // the default name.
        return temiz.Length == 0 ? VarsayilanAd : temiz;
    }

    private static string? KurulumKoku(string exe)
    {
        var current = Path.GetDirectoryName(exe);
        // Returns the parent of the current folder with a trailing separator, so the prefix test
        // in BizimKisayollar cannot match a sibling folder whose name merely begins the same way.
        return current is not null && Path.GetFileName(current).Equals("current", StringComparison.OrdinalIgnoreCase)
            ? Path.GetDirectoryName(current) + Path.DirectorySeparatorChar
            : null;
    }

    /// <summary>
    /// Empty paths and missing folders are dropped, and duplicate entries are removed
    /// case-insensitively.
    /// </summary>
    private static IEnumerable<string> Dizinler() => new[]
    {
        Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
        Environment.GetFolderPath(Environment.SpecialFolder.Programs),
        Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
    }.Where(d => d != "" && Directory.Exists(d)).Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>Yalnız hedefi bizim kurulumumuz üzerindeki kısayollar; kullanıcının kendi kısayoluna dokunulmaz.</summary>
    private static List<string> BizimKisayollar(string dizin, string kok)
    {
        var liste = new List<string>();
        foreach (var lnk in Directory.GetFiles(dizin, "*.lnk"))
            KisayolIle(lnk, k =>
            {
                // A shortcut without a target path compares as empty and is never counted.
                if (((string?)k.TargetPath ?? "").StartsWith(kok, StringComparison.OrdinalIgnoreCase)) liste.Add(lnk);
            });
        return liste;
    }

    private static void Duzenle(string lnk, string ikon, string aciklama) =>
        KisayolIle(lnk, k =>
        {
            k.IconLocation = ikon;
            k.Description = aciklama;
            k.Save();
        });

    /// <summary>Kısayol WScript.Shell ile açılır; tür çalışma anında edinilir.</summary>
    private static void KisayolIle(string lnk, Action<dynamic> islem)
    {
        // If the WScript.Shell COM class is not registered, the action is silently skipped.
        var tur = Type.GetTypeFromProgID("WScript.Shell");
        if (tur is null) return;
        dynamic? kabuk = null, k = null;
        try
        {
            kabuk = Activator.CreateInstance(tur);
            k = kabuk!.CreateShortcut(lnk);
            // COM, file, binding and argument errors are swallowed so one unreadable shortcut does
            // not stop the loop; the finally block releases both COM objects either way.
            islem(k!);
        }
        catch (Exception ex) when (ex is COMException or IOException or UnauthorizedAccessException
            or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException or ArgumentException)
        {
        }
        finally
        {
            if (k is not null && Marshal.IsComObject(k)) Marshal.FinalReleaseComObject(k);
            if (kabuk is not null && Marshal.IsComObject(kabuk)) Marshal.FinalReleaseComObject(kabuk);
        }
    }

    private static void Sil(string yol)
    {
        try { if (File.Exists(yol)) File.Delete(yol); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Bekleyen eski giriş zararsız; sonraki çalıştırmada tekrar denenir.
        }
    }

    private static void Yenile(string yol)
    {
        var ham = Marshal.StringToHGlobalUni(yol);
        // The path is passed as an unmanaged UTF-16 string and freed even if the call throws.
        try { SHChangeNotify(0x2000, 0x5, ham, 0); } finally { Marshal.FreeHGlobal(ham); }
    }
}
