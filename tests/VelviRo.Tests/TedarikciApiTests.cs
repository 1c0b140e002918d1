/*
 * Tests TedarikciApiClient against an in-process HTTP handler: code cleaning and checking, mapping
 * a supplier lookup to a result, sorting failures into ApiDurum values, and the limits on logo
 * downloads. Each client gets its own handler, so the tests share no state.
 */
using System.Net;
using System.Net.Http;
using VelviRo.Services;

namespace VelviRo.Tests;

public class TedarikciApiTests
{
    /// <summary>Answers each request from its own address; no request leaves the process.</summary>
    private sealed class Isleyici(Func<HttpRequestMessage, HttpResponseMessage> yanit) : HttpMessageHandler
    {
        /// <summary>
        /// The task is already complete; an exception from the delegate is thrown straight out of
        /// SendAsync, which is how the connection-failure case is built.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage istek, CancellationToken iptal) =>
            Task.FromResult(yanit(istek));
    }

    /// <summary>
    /// Only the lookup path for code 12345678 gets the given status and every other path gets 404,
    /// so a request built with a wrong path would show up as Bulunamadi.
    /// </summary>
    private static TedarikciApiClient Istemci(HttpStatusCode durum, string govde = "") =>
        new(new Isleyici(istek => new HttpResponseMessage(
            istek.RequestUri!.AbsolutePath == "/api/v1/tedarikci/12345678" ? durum : HttpStatusCode.NotFound)
        { Content = new StringContent(govde) }));

    /// <summary>
    /// With $$, single braces are literal JSON and only {{panel}} is filled in.
    /// </summary>
    private static string Json(string panel) =>
        $$"""{"firma_adi":"Acme","panel_url":"{{panel}}","giris_yolu":"/giris","birincil_renk":"#123456"}""";

    [Fact]
    public void KodTemizlenirVeDogrulanir()
    {
        // Only digits are kept and cut to 8: " 12-34 ab 56 78 9" has digits 123456789 and gives
        // 12345678, while null gives an empty string.
        Assert.Equal("12345678", KodBicimi.Temizle(" 12-34 ab 56 78 9"));
        Assert.Equal("", KodBicimi.Temizle(null));
        Assert.True(KodBicimi.GecerliMi("12345678"));
        Assert.False(KodBicimi.GecerliMi("1234567"));
        Assert.False(KodBicimi.GecerliMi("1234567a"));
        Assert.False(KodBicimi.GecerliMi(null));
    }

    [Fact]
    public async Task KodlaTedarikciGelir()
    {
        // The code comes from the argument, not the JSON, and the login address is the panel
        // address joined with giris_yolu without a doubled slash.
        var sonuc = await Istemci(HttpStatusCode.OK, Json("https://acme.solnomex.com/")).SorgulaAsync("12345678");
        Assert.Equal(ApiDurum.Tamam, sonuc.Durum);
        Assert.Equal("Acme", sonuc.Tedarikci!.FirmaAdi);
        Assert.Equal("12345678", sonuc.Tedarikci.Kod);
        Assert.Equal("https://acme.solnomex.com/giris", sonuc.Tedarikci.GirisAdresi);
    }

    /// <summary>
    /// 404, 429 and 500 each have their own status, while a panel address outside solnomex.com and
    /// a body that is not JSON both count as Sunucu and a thrown HttpRequestException counts as
    /// Baglanti.
    /// </summary>
    public static TheoryData<TedarikciApiClient, ApiDurum> Hatalar => new()
    {
        { Istemci(HttpStatusCode.NotFound), ApiDurum.Bulunamadi },
        { Istemci(HttpStatusCode.TooManyRequests), ApiDurum.CokDeneme },
        { Istemci(HttpStatusCode.InternalServerError), ApiDurum.Sunucu },
        { Istemci(HttpStatusCode.OK, Json("https://acme.solnomex.com.example.net/")), ApiDurum.Sunucu },
        { Istemci(HttpStatusCode.OK, "<html>bakım</html>"), ApiDurum.Sunucu },
        { new(new Isleyici(_ => throw new HttpRequestException("ağ yok"))), ApiDurum.Baglanti },
    };

    [Theory]
    [MemberData(nameof(Hatalar))]
    public async Task HataDurumlariAyrilir(TedarikciApiClient api, ApiDurum beklenen)
    {
        var sonuc = await api.SorgulaAsync("12345678");
        Assert.Equal(beklenen, sonuc.Durum);
        Assert.Null(sonuc.Tedarikci);
        // Every failure returns no supplier and a non-empty message.
        Assert.NotEmpty(sonuc.HataMetni);
    }

    [Fact]
    public async Task LogoYalnizSitedenVeSinirIcindeIndirilir()
    {
        var dizin = Directory.CreateTempSubdirectory().FullName;
        // Every path answers 200, and the body depends on the path: empty, one byte over 2 MiB, or
        // three bytes.
        var api = new TedarikciApiClient(new Isleyici(istek => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new ByteArrayContent(istek.RequestUri!.AbsolutePath switch
            {
                "/bos.png" => [],
                "/buyuk.png" => new byte[2 * 1024 * 1024 + 1],
                _ => [1, 2, 3],
            }),
        }));
        try
        {
            await api.LogoIndirAsync("https://solnomex.com/logo.png", Path.Combine(dizin, "logo"));
            Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(dizin, "logo")));

            // A subdomain logo, an empty body and an oversized body all write no file, so only
            // "logo" is left in the directory.
            await api.LogoIndirAsync("https://acme.solnomex.com/logo.png", Path.Combine(dizin, "altalan"));
            await api.LogoIndirAsync("https://solnomex.com/bos.png", Path.Combine(dizin, "bos"));
            await api.LogoIndirAsync("https://solnomex.com/buyuk.png", Path.Combine(dizin, "buyuk"));
            Assert.Single(Directory.GetFiles(dizin));
        }
        finally
        {
            // Cleanup is in finally so the temporary directory is removed even when an assertion
            // fails.
            Directory.Delete(dizin, true);
        }
    }
}
