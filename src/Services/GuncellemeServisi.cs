/*
 * Checks the Velopack release feed for a newer version, downloads it, and asks the user whether to
 * restart now or apply it after exit. The background variant runs the same check with messages
 * suppressed and swallows every exception, so a missing network never reaches the caller.
 */
using System.Windows;
using Velopack;

namespace VelviRo.Services;

/// <summary>Velopack üzerinden otomatik güncelleme.</summary>
public sealed class GuncellemeServisi
{
    private const string Besleme = "https://solnomex.com/uygulama";
    private readonly UpdateManager _yonetici = new(Besleme);

    /// <summary>
    /// Falls back to a fixed label when the manager reports no current version.
    /// </summary>
    public string Surum => _yonetici.CurrentVersion?.ToString() ?? "geliştirme";

    /// <summary>Açılışta sessiz; ağ yoksa uygulama etkilenmez.</summary>
    public async Task ArkaplandaDenetleAsync(Window? sahip)
    {
        try { await DenetleAsync(sahip, sonucuGoster: false); }
        catch (Exception) { }
    }

    public async Task DenetleAsync(Window? sahip, bool sonucuGoster)
    {
        // An uninstalled run has nothing to update, so it returns before any network call; the
        // message appears only for a user-requested check.
        if (!_yonetici.IsInstalled)
        {
            if (sonucuGoster)
                MessageBox.Show(sahip, "Geliştirme sürümünde güncelleme denetlenmez.", "Solnomex B2B");
            return;
        }

        var yeni = await _yonetici.CheckForUpdatesAsync();
        if (yeni is null)
        {
            if (sonucuGoster) MessageBox.Show(sahip, "Uygulamanız güncel.", "Solnomex B2B");
            return;
        }

        await _yonetici.DownloadUpdatesAsync(yeni);
        var cevap = MessageBox.Show(sahip, $"Yeni sürüm hazır ({yeni.TargetFullRelease.Version}). " +
            "Şimdi yeniden başlatılsın mı?", "Solnomex B2B", MessageBoxButton.YesNo, MessageBoxImage.Information);
        // Declining still schedules the update: it is applied silently once the process exits,
        // without a restart.
        if (cevap == MessageBoxResult.Yes) _yonetici.ApplyUpdatesAndRestart(yeni);
        else _yonetici.WaitExitThenApplyUpdates(yeni, true, false);
    }
}
