/*
 * Hosts one supplier's panel in a WebView2 control whose profile folder is chosen by supplier
 * code, so sessions and cookies stay apart. BaslatAsync must finish first because it sets _hazir;
 * until then Ac, Yenile, Geri and Yazdir do nothing. Navigation outside the panel is cancelled and
 * handed to DisaridaAc, and downloads go through a save dialog. Error state is published through
 * HataBaslik, HataMetin and DurumDegisti, and converted favicons leave through FaviconGeldi.
 */
using System.IO;
using System.Net.Http;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using VelviRo.Models;
using VelviRo.Services;

namespace VelviRo.Views;

/// <summary>Bir tedarikçinin paneli: kendi WebView2 ortamıyla (oturum, çerez) çalışır, ağ hatasını üstlenir.</summary>
public sealed class TedarikciSekmesi : IDisposable
{
    private readonly System.Windows.Window _sahip;
    /// <summary>
    /// One client is shared by all tabs. When the 15-second timeout expires, the favicon fetch ends
    /// in the TaskCanceledException catch.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private const int MaxFaviconBayt = 1024 * 1024;
    private bool _hazir;
    /// <summary>
    /// Holds the last favicon address handled, so repeated FaviconChanged events for it do no new
    /// work.
    /// </summary>
    private string? _sonFavicon;

    public WebView2 Gorunum { get; } = new();
    public Tedarikci Tedarikci { get; set; }
    public string? HataBaslik { get; private set; }
    public string? HataMetin { get; private set; }

    public event Action? DurumDegisti;
    public event Action<byte[]>? FaviconGeldi;

    public TedarikciSekmesi(Tedarikci tedarikci, System.Windows.Window sahip)
    {
        Tedarikci = tedarikci;
        _sahip = sahip;
    }

    public async Task BaslatAsync()
    {
        try
        {
            CoreWebView2Environment ortam = await CoreWebView2Environment.CreateAsync(
                userDataFolder: AyarDeposu.ProfilDizini(Tedarikci.Kod));
            await Gorunum.EnsureCoreWebView2Async(ortam);
        }
        catch (Exception ex) when (ex is WebView2RuntimeNotFoundException
            or InvalidOperationException or IOException or System.Runtime.InteropServices.COMException)
        {
            // _hazir stays false after this, so the tab keeps this error and ignores later calls.
            HataGoster("Bileşen eksik", "Microsoft Edge WebView2 açılamadı. Uygulamayı yeniden kurmayı deneyin.");
            return;
        }

        CoreWebView2 core = Gorunum.CoreWebView2;
        core.Settings.UserAgent += " VelviRo/" + (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(2) ?? "1.0");
        core.Settings.IsStatusBarEnabled = false;
        core.Settings.IsZoomControlEnabled = true;
        core.Settings.AreDevToolsEnabled = false;
        core.NavigationStarting += GezintiBasliyor;
        core.NavigationCompleted += GezintiBitti;
        core.NewWindowRequested += YeniPencereIstendi;
        core.DownloadStarting += IndirmeBasliyor;
        core.FaviconChanged += async (_, _) => await FaviconAlAsync();

        _hazir = true;
        Ac();
    }

    public void Ac()
    {
        if (!_hazir)
        {
            return;
        }

        // With access closed, the page is stopped and replaced by a blank one. The supplier's
        // message, or a default, becomes the error.
        if (!Tedarikci.Erisim)
        {
            Gorunum.CoreWebView2.Stop();
            Gorunum.CoreWebView2.Navigate("about:blank");
            HataGoster("Erişim kapalı", Tedarikci.Mesaj ?? "Hizmet geçici olarak kullanılamıyor, lütfen tedarikçinizle iletişime geçin.");
            return;
        }

        HataTemizle();
        Gorunum.CoreWebView2.Navigate(Tedarikci.GirisAdresi);
    }

    public void Yenile()
    {
        if (!_hazir)
        {
            return;
        }

        if (!Tedarikci.Erisim)
        {
            // Ac handles closed access, so a reload never brings back the old page.
            Ac();
            return;
        }

        HataTemizle();
        Gorunum.CoreWebView2.Reload();
    }

    public void Geri()
    {
        if (_hazir && Gorunum.CoreWebView2.CanGoBack)
        {
            Gorunum.CoreWebView2.GoBack();
        }
    }

    public void Yazdir()
    {
        if (_hazir)
        {
            Gorunum.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.Browser);
        }
    }

    public void HataGoster(string baslik, string metin)
    {
        HataBaslik = baslik;
        HataMetin = metin;
        DurumDegisti?.Invoke();
    }

    private void HataTemizle()
    {
        HataBaslik = null;
        HataMetin = null;
        DurumDegisti?.Invoke();
    }

    private void GezintiBasliyor(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // Every navigation, including the first one to GirisAdresi, must stay within the panel
        // address.
        if (!NavigasyonKurali.IcerideMi(e.Uri, Tedarikci.PanelUrl))
        {
            e.Cancel = true;
            DisaridaAc(e.Uri);
        }
    }

    private void GezintiBitti(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // While access is closed, completions such as the blank page must not clear the
        // closed-access message.
        if (!Tedarikci.Erisim)
        {
            return;
        }

        if (e.IsSuccess)
        {
            HataTemizle();
            return;
        }

        // Cancelled or aborted navigations are not treated as connection failures and leave the
        // current state unchanged.
        bool iptalEdilmis = e.WebErrorStatus is CoreWebView2WebErrorStatus.OperationCanceled or CoreWebView2WebErrorStatus.ConnectionAborted;
        if (!iptalEdilmis)
        {
            HataGoster("Bağlantı yok", "Panele ulaşılamıyor. İnternet bağlantınızı kontrol edip tekrar deneyin.");
        }
    }

    private void YeniPencereIstendi(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Always marked handled, so WebView2 never opens its own popup window.
        e.Handled = true;
        if (NavigasyonKurali.IcerideMi(e.Uri, Tedarikci.PanelUrl))
        {
            Gorunum.CoreWebView2.Navigate(e.Uri);
        }
        else
        {
            DisaridaAc(e.Uri);
        }
    }

    private void IndirmeBasliyor(object? sender, CoreWebView2DownloadStartingEventArgs e)
    {
        // The deferral keeps the download waiting while the save dialog runs on the window's
        // dispatcher. Disposing it at the end of the using block lets WebView2 go on with the
        // chosen path or the cancellation.
        CoreWebView2Deferral erteleme = e.GetDeferral();
        _sahip.Dispatcher.BeginInvoke(() =>
        {
            using (erteleme)
            {
                SaveFileDialog dlg = new()
                {
                    FileName = Path.GetFileName(e.ResultFilePath),
                    Title = "Dosyayı kaydet",
                };
                if (dlg.ShowDialog(_sahip) == true)
                {
                    e.ResultFilePath = dlg.FileName;
                    e.Handled = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        });
    }

    private async Task FaviconAlAsync()
    {
        CoreWebView2 web = Gorunum.CoreWebView2;
        string favicon = web.FaviconUri;
        Gunluk.Yaz("favicon: " + favicon + " sayfa: " + web.Source);
        // Skips empty or unchanged favicons. It also skips pages that are not absolute, lie
        // outside the panel, are not HTTPS, or sit under a path starting with "/admin".
        if (string.IsNullOrEmpty(favicon)
            || favicon == _sonFavicon
            || !Uri.TryCreate(web.Source, UriKind.Absolute, out Uri? sayfa)
            || !NavigasyonKurali.IcerideMi(web.Source, Tedarikci.PanelUrl)
            || sayfa.Scheme != Uri.UriSchemeHttps
            || sayfa.AbsolutePath.StartsWith("/admin", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // Recorded before any download, so a failed favicon is not retried until its address
        // changes.
        _sonFavicon = favicon;

        byte[]? ico = null;
        // A direct fetch is tried only for favicons inside the panel. It uses the shared
        // HttpClient, not the profile's cookies.
        if (NavigasyonKurali.IcerideMi(favicon, Tedarikci.PanelUrl))
        {
            try
            {
                using HttpResponseMessage yanit = await Http.GetAsync(favicon);
                if (yanit.IsSuccessStatusCode)
                {
                    byte[] ham = await yanit.Content.ReadAsByteArrayAsync();
                    if (ham.Length > 0 && ham.Length <= MaxFaviconBayt)
                    {
                        ico = IkonUretici.IcoYap(ham);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { }
        }

        // Falls back to the image WebView2 already holds, requested as PNG, when the direct fetch
        // was skipped, failed, was too large or could not be converted.
        if (ico == null)
        {
            try
            {
                using Stream akis = await web.GetFaviconAsync(CoreWebView2FaviconImageFormat.Png);
                using MemoryStream bellek = new();
                await akis.CopyToAsync(bellek);
                ico = IkonUretici.IcoYap(bellek.ToArray());
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or IOException or InvalidOperationException or ArgumentException) { }
        }

        Gunluk.Yaz(ico != null ? $"favicon ikona çevrildi ({ico.Length} bayt)" : "favicon okunamadı");
        if (ico != null)
        {
            FaviconGeldi?.Invoke(ico);
        }
    }

    private static void DisaridaAc(string adres)
    {
        if (!NavigasyonKurali.DisaridaAcilabilir(adres))
        {
            return;
        }
        try
        {
            // Shell execute hands the address to the program Windows associates with it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(adres) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException) { }
    }

    public void Dispose() => Gorunum.Dispose();
}
