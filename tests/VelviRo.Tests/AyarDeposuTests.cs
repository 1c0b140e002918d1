/*
 * Tests for a settings store that keeps suppliers, the selected code, window placement and
 * shortcut paths in a directory, and keeps icons as files. xUnit makes a new instance for each
 * test, so each test gets its own temporary directory, which Dispose deletes with its contents.
 * Most checks save with one AyarDeposu and read back, so what is asserted is what loading returns.
 */
using VelviRo.Models;
using VelviRo.Services;

namespace VelviRo.Tests;

public sealed class AyarDeposuTests : IDisposable
{
    private readonly string _dizin = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dizin, true);

    /// <summary>
    /// The firm name is derived from the code, so a loaded entry's name shows it belongs to that
    /// code.
    /// </summary>
    private static Tedarikci Firma(string kod, string panel) => new() { Kod = kod, FirmaAdi = "Firma " + kod, PanelUrl = panel };

    [Fact]
    public void KaydedilenAyarlarGeriGelir()
    {
        var depo = new AyarDeposu(_dizin);
        depo.Kaydet(new UygulamaAyarlari
        {
            Tedarikciler = [Firma("12345678", "https://acme.solnomex.com/"), Firma("87654321", "https://beta.solnomex.com/")],
            SeciliKod = "87654321",
            Pencere = new PencereKonumu { Genislik = 900, Yukseklik = 600, Sol = 10, Ust = 20, TamEkran = false },
            Kisayollar = [@"C:\Masaustu\Acme.lnk"],
        });

        // A new store on the same directory is used, so the values cannot come from the saving
        // instance's state.
        var ayarlar = new AyarDeposu(_dizin).Yukle();
        Assert.Equal(["12345678", "87654321"], ayarlar.Tedarikciler.Select(t => t.Kod));
        Assert.Equal("Firma 87654321", ayarlar.Tedarikciler[1].FirmaAdi);
        Assert.Equal("87654321", ayarlar.SeciliKod);
        Assert.Equal((900.0, 600.0, 10.0, 20.0, false),
            (ayarlar.Pencere.Genislik, ayarlar.Pencere.Yukseklik, ayarlar.Pencere.Sol, ayarlar.Pencere.Ust, ayarlar.Pencere.TamEkran));
        Assert.Equal([@"C:\Masaustu\Acme.lnk"], ayarlar.Kisayollar);
    }

    [Fact]
    public void GecersizKayitlarYuklenirkenAtilir()
    {
        var depo = new AyarDeposu(_dizin);
        depo.Kaydet(new UygulamaAyarlari
        {
            Tedarikciler =
            [
                Firma("12345678", "https://acme.solnomex.com/"),
                Firma("1234", "https://kisa.solnomex.com/"),
                Firma("11111111", "http://duz.solnomex.com/"),
                Firma("22222222", "https://solnomex.com.example.net/"),
            ],
        });
        // Only the https subdomain with an 8-digit code comes back: a 4-digit code, plain http and
        // a host that only starts with solnomex.com are all dropped.
        Assert.Equal(["12345678"], depo.Yukle().Tedarikciler.Select(t => t.Kod));

        // Unreadable JSON in that file makes Yukle return defaults: no suppliers, no selection,
        // full screen on.
        File.WriteAllText(Path.Combine(_dizin, "tedarikciler.json"), "{ bozuk");
        var varsayilan = depo.Yukle();
        Assert.Empty(varsayilan.Tedarikciler);
        Assert.Null(varsayilan.SeciliKod);
        Assert.True(varsayilan.Pencere.TamEkran);
    }

    [Fact]
    public void IkonIcerigineGoreSaklanir()
    {
        var depo = new AyarDeposu(_dizin);
        // Saving the same bytes gives the same path, while new bytes give a new path and remove
        // the old file.
        var ilk = depo.IkonKaydet("12345678", [1, 2, 3]);
        Assert.Equal(ilk, depo.IkonKaydet("12345678", [1, 2, 3]));
        Assert.Equal(ilk, depo.IkonYolu("12345678"));

        var yeni = depo.IkonKaydet("12345678", [4, 5, 6]);
        Assert.NotEqual(ilk, yeni);
        Assert.False(File.Exists(ilk));
        Assert.Equal(yeni, depo.IkonYolu("12345678"));
        Assert.Null(depo.IkonYolu("1234"));
    }
}
