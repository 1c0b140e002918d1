using Velopack;

namespace VelviRo;

/// <summary>
/// Açılış giriş noktası (StartupUri yok; Velopack Setup'ın kurulum akışı burada çalışır).
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Must run first: Velopack install and uninstall hooks can end the process here before any
        // UI or single-instance setup.
        VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ =>
            {
                Services.ProtokolKaydi.Kaldir();
                // Shortcuts are cleaned using the saved settings, read fresh because no app state
                // exists during uninstall.
                Services.Kisayol.Temizle(new Services.AyarDeposu().Yukle());
            })
            .Run();

        using var tekOrnek = new Services.TekOrnek();

        // Protokol bağlantısıyla gelen kod: solnomex://baglan?kod={KOD}
        var protokolKodu = args
            .Select(Services.KodBicimi.ProtokoldenKod)
            .FirstOrDefault(k => k is not null);

        // A second process forwards its code, or an empty string when none came, and exits without
        // starting WPF.
        if (!tekOrnek.IlkMi)
        {
            // Uygulama zaten açık: bu süreç kapanır, kod diğerine gider.
            tekOrnek.DigerineGonder(protokolKodu ?? "");
            return;
        }

        var app = new App(tekOrnek, protokolKodu);
        // Needed because Main is custom; without it the App.xaml resources are not loaded.
        app.InitializeComponent();
        app.Run();
    }
}
