/*
 * Dialog that asks for a supplier code and cleans the input as it is typed. On Bağlan it queries
 * the service and downloads the logo, then hands the supplier back through Sonuc with DialogResult
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelviRo.Models;
using VelviRo.Services;

namespace VelviRo.Views;

public partial class KodGirisWindow : Window
{
    private readonly AyarDeposu _depo;
    private readonly TedarikciApiClient _api = new();
    private bool _duzenleniyor;

    public Tedarikci? Sonuc { get; private set; }

    public KodGirisWindow(AyarDeposu depo, string? hazirKod = null)
    {
        _depo = depo;
        InitializeComponent();
        KodKutusu.Text = hazirKod ?? "";
        Loaded += (_, _) => KodKutusu.Focus();
    }

    private void KodDegisti(object sender, TextChangedEventArgs e)
    {
        if (_duzenleniyor)
        {
            return;
        }

        // Assigning Text below raises TextChanged again. The flag makes that nested call return at
        // once.
        _duzenleniyor = true;
        string temiz = KodBicimi.Temizle(KodKutusu.Text);
        if (temiz != KodKutusu.Text)
        {
            KodKutusu.Text = temiz;
            // Replacing the text would reset the caret, so it is put back at the end.
            KodKutusu.CaretIndex = temiz.Length;
        }
        _duzenleniyor = false;
        // The button is enabled only for a valid code, and this also gates the Enter shortcut in
        // TusBasildi.
        Baglan.IsEnabled = KodBicimi.GecerliMi(temiz);
        Hata.Visibility = Visibility.Collapsed;
    }

    private void TusBasildi(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && Baglan.IsEnabled)
        {
            BaglanTiklandi(sender, e);
        }
    }

    private async void BaglanTiklandi(object sender, RoutedEventArgs e)
    {
        // Disabled while the request and the logo download run so repeated clicks cannot start
        // parallel queries; it comes back only when the query fails and the dialog stays open.
        Baglan.IsEnabled = false;
        Baglan.Content = "Bağlanıyor...";
        string kod = KodKutusu.Text;
        ApiSonuc sonuc = await _api.SorgulaAsync(kod);

        if (sonuc.Durum != ApiDurum.Tamam || sonuc.Tedarikci == null)
        {
            Baglan.Content = "Bağlan";
            Baglan.IsEnabled = true;
            Hata.Text = sonuc.HataMetni;
            Hata.Visibility = Visibility.Visible;
            return;
        }

        // The logo download is awaited, so the dialog closes only after it ends.
        await _api.LogoIndirAsync(sonuc.Tedarikci.LogoUrl, _depo.LogoYolu(kod));
        Sonuc = sonuc.Tedarikci;
        // Setting DialogResult closes the dialog and makes ShowDialog return true.
        DialogResult = true;
    }
}
