/*
 * Starts the application: after a short splash it either asks for a first supplier code, when none
 * is saved, or goes straight to the main window. The protocol code given to the constructor
 * pre-fills the code entry dialog on first run, and is otherwise handed to the main window after
 * it opens. Once the main window is shown, codes delivered through _tekOrnek.Dinle are marshalled
 * onto the UI thread and passed to that window.
 */
using System.Windows;
using System.Windows.Threading;
using VelviRo.Models;
using VelviRo.Services;
using VelviRo.Views;

namespace VelviRo;

public partial class App : Application
{
    private readonly TekOrnek _tekOrnek;
    private readonly string? _protokolKodu;

    public App(TekOrnek tekOrnek, string? protokolKodu)
    {
        _tekOrnek = tekOrnek;
        _protokolKodu = protokolKodu;
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Marks every UI-thread exception as handled after showing its message, so the app keeps
        // running instead of terminating.
        DispatcherUnhandledException += (_, a) =>
        {
            MessageBox.Show(
                "Beklenmeyen bir hata oluştu: " + a.Exception.Message,
                "Solnomex B2B", MessageBoxButton.OK, MessageBoxImage.Error);
            a.Handled = true;
        };

        ProtokolKaydi.Kaydet();

        var depo = new AyarDeposu();
        var ayarlar = depo.Yukle();

        // Açılış görseli: kurulu markayı yansıtır.
        var splash = new SplashWindow(
            depo.LogoYolu(ayarlar.SeciliKod) is { } lg && System.IO.File.Exists(lg) ? lg : null);
        splash.Show();
        await Task.Delay(900);

        // An empty supplier list means first run; here the protocol code only pre-fills the
        // dialog, so the main window gets bekleyenKod null and does not process the code a second
        // time.
        if (ayarlar.Tedarikciler.Count == 0)
        {
            splash.Close();
            var ilk = new KodGirisWindow(depo, _protokolKodu);
            // Cancelling the dialog or getting no result ends the app, because there would be no
            // supplier to show.
            if (ilk.ShowDialog() != true || ilk.Sonuc is null)
            {
                Shutdown();
                return;
            }
            Ekle(ayarlar, ilk.Sonuc);
            depo.Kaydet(ayarlar);
            AnaPencereyiAc(depo, ayarlar, bekleyenKod: null);
            return;
        }

        splash.Close();
        AnaPencereyiAc(depo, ayarlar, bekleyenKod: _protokolKodu);
    }

    private void AnaPencereyiAc(AyarDeposu depo, UygulamaAyarlari ayarlar, string? bekleyenKod)
    {
        var ana = new AnaWindow(depo, ayarlar);
        // Closing the main window shuts the whole application down.
        ana.Closed += (_, _) => Shutdown();
        MainWindow = ana;
        ana.Show();

        // Yeni oturum açılırsa mevcut pencereye gider; çift tıklama uygulamayı iki kez açmaz.
        _tekOrnek.Dinle(kod => Dispatcher.Invoke(() => ana.DisaridanGeldi(kod)));

        if (bekleyenKod is not null)
        {
            ana.DisaridanGeldi(bekleyenKod);
        }

        _ = new GuncellemeServisi().ArkaplandaDenetleAsync(ana);
    }

    /// <summary>Aynı koda ikinci kez girilince kayıt değişir, tedarikçi çoğalmaz.</summary>
    private static void Ekle(UygulamaAyarlari ayarlar, Tedarikci tedarikci)
    {
        // An entry with the same code is replaced and moved to the end. For example, with [A, B],
        // entering A again gives [B, A], and A becomes the selection.
        ayarlar.Tedarikciler.RemoveAll(t => t.Kod == tedarikci.Kod);
        ayarlar.Tedarikciler.Add(tedarikci);
        ayarlar.SeciliKod = tedarikci.Kod;
    }
}
