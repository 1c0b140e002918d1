/*
 * Looks up a supplier by code over HTTP and downloads its logo, using one HttpClient with a
 * 15-second timeout and a fixed User-Agent. SorgulaAsync turns every outcome into an ApiSonuc:
 * status codes, connection failures and unreadable JSON become failure kinds. A parsed record is
 * returned only after NavigasyonKurali.PanelAdresiGuvenli accepts its PanelUrl. LogoIndirAsync
 * swallows network and file errors, so a missing logo does not stop the caller.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using VelviRo.Models;

namespace VelviRo.Services;

/// <summary>
/// api/v1/tedarikci/{kod} istemcisi. Dönüş: Tamam / Bulunamadi / CokDeneme / Baglanti / Sunucu.
/// Yanıt gövdesi gösterilmez; kullanıcıya ApiSonuc.HataMetni gösterilir.
/// </summary>
public sealed class TedarikciApiClient
{
    private const string ApiAdresi = "https://solnomex.com/api/v1/tedarikci/";
    private const int MaxLogoBayt = 2 * 1024 * 1024; // 2 MB'tan büyük logo indirilmez

    private readonly HttpClient _http;

    // isleyici: verilirse API istemcisi onun üzerinden bağlanır.
    // Verilmezse yerleşik işlemci kullanılır.
    public TedarikciApiClient(HttpMessageHandler? isleyici = null)
    {
        // When a handler is passed in, every request from this client goes through it.
        _http = isleyici != null ? new HttpClient(isleyici) : new HttpClient();
        _http.Timeout = TimeSpan.FromSeconds(15);
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("VelviRo/1.0");
    }

    public async Task<ApiSonuc> SorgulaAsync(string kod)
    {
        try
        {
            using HttpResponseMessage yanit = await _http.GetAsync(ApiAdresi + kod);

            // 404 and 429 are tested before the general success check because both are non-success
            // codes that would otherwise end up as Sunucu.
            if (yanit.StatusCode == HttpStatusCode.NotFound)
                return new ApiSonuc(ApiDurum.Bulunamadi);
            if (yanit.StatusCode == HttpStatusCode.TooManyRequests)
                return new ApiSonuc(ApiDurum.CokDeneme);
            if (!yanit.IsSuccessStatusCode)
                return new ApiSonuc(ApiDurum.Sunucu);

            string govde = await yanit.Content.ReadAsStringAsync();
            var t = JsonSerializer.Deserialize<Tedarikci>(govde);
            // A JSON body of null, or a PanelUrl rejected by the check, is reported as Sunucu, the
            // same as malformed JSON.
            if (t is null || !NavigasyonKurali.PanelAdresiGuvenli(t.PanelUrl))
                return new ApiSonuc(ApiDurum.Sunucu);

            // Kod is not part of the JSON, so it is filled from the queried code here.
            t.Kod = kod;
            return new ApiSonuc(ApiDurum.Tamam, t);
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
        {
            // TaskCanceledException also covers the 15-second timeout, so a slow server is
            // reported as a connection problem.
            return new ApiSonuc(ApiDurum.Baglanti);
        }
        catch (JsonException)
        {
            return new ApiSonuc(ApiDurum.Sunucu);
        }
    }

    /// <summary>Logo dosyasını hedef yola indirir (boyut ve adres koşulu vardır).</summary>
    public async Task LogoIndirAsync(string adres, string hedef)
    {
        // An address rejected by NavigasyonKurali.LogoAdresiGuvenli causes no request at all.
        if (!NavigasyonKurali.LogoAdresiGuvenli(adres))
            return;

        try
        {
            byte[] veri = await _http.GetByteArrayAsync(adres);
            // An empty body, or one over MaxLogoBayt (2,097,152 bytes), writes nothing and leaves
            // any existing file at hedef unchanged.
            if (veri.Length > 0 && veri.Length <= MaxLogoBayt)
                await File.WriteAllBytesAsync(hedef, veri);
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException)
        {
            // Logo indirilemedi — uygulama çalışmaya devam eder, logo olmadan.
        }
    }
}
