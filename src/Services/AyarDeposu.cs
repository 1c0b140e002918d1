/*
 * Keeps the app's settings JSON, logo files and per-code icon files in one folder, creating the
 * folder and its subfolders when needed. Yukle reads the settings and drops suppliers that fail
 * validation. Kaydet writes the settings back through a temporary file. IkonKaydet stores icons
 * under a content-hash name and IkonYolu finds the newest one for a code.
 */
using System.IO;
using System.Text.Json;

namespace VelviRo.Services;

/// <summary>Ayar, logo ve ikon dosyalarını Roaming\Solnomex altında tutar.</summary>
public sealed class AyarDeposu
{
    private static readonly JsonSerializerOptions Bicim = new() { WriteIndented = true };
    private readonly string _dizin;

    public AyarDeposu(string? dizin = null)
    {
        // The settings folder defaults to the roaming Solnomex folder; browser profiles go under
        // local app data instead.
        _dizin = dizin ?? VarsayilanDizin;
        Directory.CreateDirectory(_dizin);
    }

    internal static string VarsayilanDizin =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Solnomex");

    private string Dosya => Path.Combine(_dizin, "tedarikciler.json");

    public Models.UygulamaAyarlari Yukle()
    {
        try
        {
            // A missing file, a file holding JSON null, unreadable JSON or an I/O error all lead
            // to the fresh default settings object returned at the end.
            Models.UygulamaAyarlari? ayarlar = File.Exists(Dosya)
                ? JsonSerializer.Deserialize<Models.UygulamaAyarlari>(File.ReadAllText(Dosya))
                : null;
            if (ayarlar != null)
            {
                // Entries with an invalid code or a panel address that fails the safety check are
                // removed in place, before the settings reach any caller.
                ayarlar.Tedarikciler.RemoveAll(t =>
                    !KodBicimi.GecerliMi(t.Kod) || !NavigasyonKurali.PanelAdresiGuvenli(t.PanelUrl));
                return ayarlar;
            }
        }
        catch (Exception ex) when (ex is JsonException or IOException) { }
        return new Models.UygulamaAyarlari();
    }

    public void Kaydet(Models.UygulamaAyarlari ayarlar)
    {
        // Writing to a side file and then moving it over the real one means a failed write leaves
        // the previous settings file intact.
        string gecici = Dosya + ".tmp";
        File.WriteAllText(gecici, JsonSerializer.Serialize(ayarlar, Bicim));
        File.Move(gecici, Dosya, overwrite: true);
    }

    public string? LogoYolu(string? kod) => KodBicimi.GecerliMi(kod)
        ? Path.Combine(LogoDizini(), kod + ".img")
        : null;

    /// <summary>
    /// Returns the most recently written icon for the code. It returns null when the code is
    /// invalid or no icon exists.
    /// </summary>
    public string? IkonYolu(string? kod) => !KodBicimi.GecerliMi(kod)
        ? null
        : Directory.GetFiles(IkonDizini(), kod + "-*.ico").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();

    public string IkonKaydet(string kod, byte[] ico)
    {
        // The name carries the first 12 hex digits of the SHA-256 of the bytes, lowercased, as in
        // "<code>-<12 hex digits>.ico". The same image therefore always maps to the same file.
        string ozet = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(ico)).Substring(0, 12).ToLowerInvariant();
        string yol = Path.Combine(IkonDizini(), kod + "-" + ozet + ".ico");
        if (!File.Exists(yol))
        {
            File.WriteAllBytes(yol, ico);
        }
        else
        {
            // Reused content is dated now, so IkonYolu picks it over a newer-dated icon left locked.
            File.SetLastWriteTimeUtc(yol, DateTime.UtcNow);
        }
        // Üzerine yazılamaz: ikona bakan bir sekme olabiliyor, o sırada kilitli.
        foreach (string d in Directory.GetFiles(IkonDizini(), kod + "-*.ico").Where(d => !string.Equals(d, yol, StringComparison.OrdinalIgnoreCase)))
        {
            // Delete failures are ignored, so a stale icon can remain. IkonYolu still prefers the
            // newest one.
            try
            {
                File.Delete(d);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return yol;
    }

    /// <summary>
    /// Each call creates the folder if it is absent, so callers never find it missing.
    /// </summary>
    private string IkonDizini() { string d = Path.Combine(_dizin, "ikonlar"); Directory.CreateDirectory(d); return d; }

    private string LogoDizini() { string d = Path.Combine(_dizin, "logolar"); Directory.CreateDirectory(d); return d; }

    public static string ProfilDizini(string kod) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Solnomex", "Profiller", kod);
}
