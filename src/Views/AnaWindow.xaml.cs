/*
 * Hosts one tab per supplier code, keeping each created tab in _sekmeler and showing only the
 * active one (_etkin). GecAsync creates the tab or brings it forward and saves the selection. It
 * then calls TazeleAsync, which queries the server and replaces the cached supplier and logo,
 * reloading the tab only when redirect data changed. The top bar, window icon and shortcuts follow
 * the active supplier. The selector is refilled with _seciciGuncelleniyor set, so programmatic
 * changes do not trigger a switch. Window bounds are restored from settings on construction and
 * saved on closing.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelviRo.Models;
using VelviRo.Services;

namespace VelviRo.Views;

public partial class AnaWindow : Window
{
    private readonly AyarDeposu _depo;
    private readonly UygulamaAyarlari _ayarlar;
    private readonly TedarikciApiClient _api = new();
    /// <summary>
    /// Tabs keyed by supplier code; a tab stays alive after switching away and is removed only in
    /// TedarikciKaldir.
    /// </summary>
    private readonly Dictionary<string, TedarikciSekmesi> _sekmeler = new();
    /// <summary>
    /// Captures the XAML icon in the constructor, so it can be restored when a supplier has no
    /// usable favicon.
    /// </summary>
    private readonly ImageSource? _varsayilanIkon;

    private TedarikciSekmesi? _etkin;
    /// <summary>
    /// True while code sets Secici's items or selection, so SeciciDegisti ignores those changes.
    /// </summary>
    private bool _seciciGuncelleniyor;

    public AnaWindow(AyarDeposu depo, UygulamaAyarlari ayarlar)
    {
        _depo = depo;
        _ayarlar = ayarlar;
        InitializeComponent();
        _varsayilanIkon = Icon;
        KonumuUygula();

        Closing += (_, _) => KonumuSakla();
        Loaded += async (_, _) =>
        {
            SeciciyiDoldur();
            var kod = _ayarlar.SeciliKod;
            // Falls back to the first supplier when the saved selection is null or no longer in
            // the list; App opens this window only after the list has at least one entry.
            await GecAsync(kod != null && _ayarlar.Tedarikciler.Any(t => t.Kod == kod) ? kod : _ayarlar.Tedarikciler[0].Kod);
        };
    }

    /// <summary>Tarayıcıdan gelen (solnomex://baglan?kod=X) veya çift tıklanan isteği alır; pencere öne gelir.</summary>
    public void DisaridanGeldi(string? kod)
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();

        if (kod is null)
        {
            return;
        }

        // A known code switches to its tab; an unknown code opens the entry dialog pre-filled with
        // it. Neither task is awaited.
        if (_ayarlar.Tedarikciler.Any(t => t.Kod == kod))
        {
            _ = GecAsync(kod);
        }
        else
        {
            _ = YeniTedarikciAsync(kod);
        }
    }

    private async Task GecAsync(string kod)
    {
        var tedarikci = _ayarlar.Tedarikciler.First(t => t.Kod == kod);

        // Yeniden girişte sıfırdan kurma; var olan sekme öne getirilir.
        if (!_sekmeler.TryGetValue(kod, out var sekme))
        {
            sekme = new TedarikciSekmesi(tedarikci, this);
            sekme.DurumDegisti += () =>
            {
                // Only the visible tab may update the warning panel; status changes of background
                // tabs are ignored.
                if (ReferenceEquals(sekme, _etkin))
                {
                    UyariyiGuncelle();
                }
            };
            sekme.FaviconGeldi += ico => IkonGeldi(sekme, ico);
            _sekmeler[kod] = sekme;
            Icerik.Children.Add(sekme.Gorunum);
            // Added collapsed first; GorunumuDegistir below makes it the only visible view.
            sekme.Gorunum.Visibility = Visibility.Collapsed;
            // _etkin is set before BaslatAsync, so events raised during startup already count as
            // coming from the active tab.
            _etkin = sekme;
            UstBariGuncelle(tedarikci);
            GorunumuDegistir(sekme);
            await sekme.BaslatAsync();
        }
        else
        {
            _etkin = sekme;
            UstBariGuncelle(tedarikci);
            GorunumuDegistir(sekme);
        }

        _ayarlar.SeciliKod = kod;
        _depo.Kaydet(_ayarlar);

        // Tazelik denetimi; sonucu kaydedilir, sonraki açılışlara da yansır.
        await TazeleAsync(sekme);
    }

    private void GorunumuDegistir(TedarikciSekmesi sekme)
    {
        foreach (var s in _sekmeler.Values)
        {
            // Exactly one tab view stays visible, the one passed in.
            s.Gorunum.Visibility = ReferenceEquals(s, sekme) ? Visibility.Visible : Visibility.Collapsed;
        }
        UyariyiGuncelle();
    }

    /// <summary>
    /// Önbellekteki tedarikçi bilgileri hemen gösterilir;
    /// sunucudan gelen bilgiyle kıyas burada yapılır, yenisi önbelleğin yerini alır.
    /// Üst bar yalnızca bu sekme etkinse değişir.
    /// </summary>
    private async Task TazeleAsync(TedarikciSekmesi sekme)
    {
        var eski = sekme.Tedarikci;
        var sonuc = await _api.SorgulaAsync(eski.Kod);
        if (sonuc.Durum == ApiDurum.Bulunamadi)
        {
            // The cached supplier object is changed in place and the tab reopened with access off;
            // nothing is saved in this branch.
            eski.Erisim = false;
            eski.Mesaj = "Bu tedarikçi kodu artık geçerli değil. Lütfen tedarikçinizle iletişime geçin.";
            sekme.Ac();
            return;
        }
        var yeni = sonuc.Tedarikci;
        // Any other status without a supplier leaves the cache and tab untouched.
        if (yeni is null)
        {
            return;
        }

        await _api.LogoIndirAsync(yeni.LogoUrl, _depo.LogoYolu(yeni.Kod));

        // Computed before the cache is replaced; only a change to the panel URL, login path or
        // access flag reloads the tab, so a new name or colour alone does not.
        var yonlendirmeDegisti = yeni.PanelUrl != eski.PanelUrl || yeni.GirisYolu != eski.GirisYolu || yeni.Erisim != eski.Erisim;

        var sira = _ayarlar.Tedarikciler.FindIndex(t => t.Kod == yeni.Kod);
        // If the supplier was removed while the query was pending, the result is discarded.
        if (sira < 0)
        {
            return;
        }
        _ayarlar.Tedarikciler[sira] = yeni;
        sekme.Tedarikci = yeni;
        _depo.Kaydet(_ayarlar);
        SeciciyiDoldur();
        if (ReferenceEquals(sekme, _etkin))
        {
            UstBariGuncelle(yeni);
        }

        if (yonlendirmeDegisti)
        {
            sekme.Ac();
        }
    }

    private void UstBariGuncelle(Tedarikci t)
    {
        var renk = Gorsel.Renk(t.BirincilRenk);
        var yaziRengi = Gorsel.YaziRengi(renk);
        UstBar.Background = new SolidColorBrush(renk);
        FirmaAdi.Text = t.FirmaAdi;
        FirmaAdi.Foreground = yaziRengi;
        // Top-bar buttons get the same text colour as the company name, chosen for contrast with
        // the brand background.
        foreach (var butonOgesi in LogicalTreeHelper.GetChildren(UstBar.Child).OfType<Button>())
        {
            butonOgesi.Foreground = yaziRengi;
        }

        var logo = Gorsel.Yukle(_depo.LogoYolu(t.Kod));
        Logo.Source = logo;
        Logo.Visibility = logo is not null ? Visibility.Visible : Visibility.Collapsed;
        Title = t.FirmaAdi + " - Solnomex B2B";

        // Guarded so that selecting the current supplier here does not re-enter GecAsync through
        // SeciciDegisti.
        _seciciGuncelleniyor = true;
        Secici.SelectedItem = _ayarlar.Tedarikciler.FirstOrDefault(x => x.Kod == t.Kod);
        _seciciGuncelleniyor = false;

        MarkayiUygula(t);
    }

    /// <summary>
    /// Simge ve kısayollarda tedarikçi sitesindeki favicon kullanılır (cache'lenir), yoksa varsayılan simge.
    /// Site favicon'u değişmişse bu metot bir kez daha çağrılır.
    /// </summary>
    private void MarkayiUygula(Tedarikci t)
    {
        var icoYolu = _depo.IkonYolu(t.Kod);
        // Gorsel.Ikon yielding null falls back to the captured default icon.
        Icon = Gorsel.Ikon(icoYolu) ?? _varsayilanIkon;
        Kisayol.Uygula(t.FirmaAdi, icoYolu, _ayarlar);
        _depo.Kaydet(_ayarlar);
    }

    private void IkonGeldi(TedarikciSekmesi sekme, byte[] ico)
    {
        var kod = sekme.Tedarikci.Kod;
        // If IkonKaydet returns the same path as the current icon path, branding is left as is;
        // otherwise only the active tab reapplies it.
        if (string.Equals(_depo.IkonYolu(kod), _depo.IkonKaydet(kod, ico), StringComparison.OrdinalIgnoreCase))
        {
            return; // Değişmemiş: simge zaten doğru.
        }
        if (ReferenceEquals(sekme, _etkin))
        {
            MarkayiUygula(sekme.Tedarikci);
        }
    }

    private void SeciciyiDoldur()
    {
        _seciciGuncelleniyor = true;
        // Clearing first makes the ComboBox re-read the same List instance, which raises no change
        // notifications itself.
        Secici.ItemsSource = null;
        Secici.ItemsSource = _ayarlar.Tedarikciler;
        Secici.SelectedItem = _ayarlar.Tedarikciler.FirstOrDefault(t => t.Kod == _etkin?.Tedarikci.Kod);
        // With a single supplier the plain company name replaces the selector.
        Secici.Visibility = _ayarlar.Tedarikciler.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        FirmaAdi.Visibility = _ayarlar.Tedarikciler.Count > 1 ? Visibility.Collapsed : Visibility.Visible;
        _seciciGuncelleniyor = false;
    }

    private void UyariyiGuncelle()
    {
        var baslik = _etkin?.HataBaslik;
        Uyari.Visibility = baslik is null ? Visibility.Collapsed : Visibility.Visible;
        UyariBaslik.Text = baslik ?? "";
        UyariMetin.Text = _etkin?.HataMetin ?? "";
        if (_etkin is not null)
        {
            // While the active tab has an error title, the warning panel replaces its view.
            _etkin.Gorunum.Visibility = baslik is null ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private async void SeciciDegisti(object sender, SelectionChangedEventArgs e)
    {
        if (_seciciGuncelleniyor || Secici.SelectedItem is not Tedarikci t)
        {
            return;
        }
        // Reselecting the already active supplier does nothing.
        if (t.Kod != _etkin?.Tedarikci.Kod)
        {
            await GecAsync(t.Kod);
        }
    }

    private async void TekrarDene(object sender, RoutedEventArgs e)
    {
        if (_etkin is { } sekme)
        {
            // Refreshes first, so Ac loads the newest redirect data.
            await TazeleAsync(sekme);
            sekme.Ac();
        }
    }

    private void MenuAc(object sender, RoutedEventArgs e)
    {
        // Opens the button's context menu on a normal click, anchored to the button.
        MenuDugme.ContextMenu.PlacementTarget = MenuDugme;
        MenuDugme.ContextMenu.IsOpen = true;
    }

    private void Geri(object sender, RoutedEventArgs e) => _etkin?.Geri();
    private void Yenile(object sender, RoutedEventArgs e) => _etkin?.Yenile();
    private void AnaSayfa(object sender, RoutedEventArgs e) => _etkin?.Ac();
    private void Yazdir(object sender, RoutedEventArgs e) => _etkin?.Yazdir();

    private async void TedarikciEkle(object sender, RoutedEventArgs e) => await YeniTedarikciAsync(null);

    private async void GuncellemeDenetle(object sender, RoutedEventArgs e)
    {
        try
        {
            await new GuncellemeServisi().DenetleAsync(this, sonucuGoster: true);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Güncelleme denetlenemedi: " + ex.Message, "Solnomex B2B");
        }
    }

    private void Hakkinda(object sender, RoutedEventArgs e) =>
        MessageBox.Show(this, $"Solnomex B2B\nSürüm: {new GuncellemeServisi().Surum}\nhttps://solnomex.com", "Hakkında");

    private async Task YeniTedarikciAsync(string? hazirKod)
    {
        var pencere = new KodGirisWindow(_depo, hazirKod) { Owner = this };
        if (pencere.ShowDialog() != true || pencere.Sonuc is not { } yeni)
        {
            return;
        }

        // An existing code is replaced at its position to keep the list order; a new code is
        // appended.
        var sira = _ayarlar.Tedarikciler.FindIndex(t => t.Kod == yeni.Kod);
        if (sira >= 0)
        {
            _ayarlar.Tedarikciler[sira] = yeni;
        }
        else
        {
            _ayarlar.Tedarikciler.Add(yeni);
        }
        SeciciyiDoldur();
        await GecAsync(yeni.Kod);
    }

    private async void TedarikciKaldir(object sender, RoutedEventArgs e)
    {
        var sekme = _etkin;
        if (sekme is null)
        {
            return;
        }
        var t = sekme.Tedarikci;
        if (MessageBox.Show(this, $"{t.FirmaAdi} listeden kaldırılsın mı? Bu tedarikçideki oturumunuz da silinir.",
                "Tedarikçiyi kaldır", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        // The view is removed and the tab disposed before the profile directory is deleted, which
        // is not awaited.
        Icerik.Children.Remove(sekme.Gorunum);
        sekme.Dispose();
        _sekmeler.Remove(t.Kod);
        _etkin = null;
        _ayarlar.Tedarikciler.RemoveAll(x => x.Kod == t.Kod);
        // Selection moves to the first remaining supplier, or null when none are left.
        _ayarlar.SeciliKod = _ayarlar.Tedarikciler.FirstOrDefault()?.Kod;
        _depo.Kaydet(_ayarlar);
        SeciciyiDoldur();

        _ = ProfiliSilAsync(t.Kod);

        if (_ayarlar.Tedarikciler.Count > 0)
        {
            await GecAsync(_ayarlar.Tedarikciler[0].Kod);
        }
        else
        {
            // With no suppliers left the user is asked for a new code; cancelling closes the
            // window, which shuts the app down via App.
            await YeniTedarikciAsync(null);
            if (_ayarlar.Tedarikciler.Count == 0)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// C# tarafındaki webview nesneleri dispose edilmiş olsa bile süreç kapanışı sürebilir;
    /// profil kilidi kalkana kadar birkaç kez denenir.
    /// </summary>
    private static async Task ProfiliSilAsync(string kod)
    {
        var dizin = AyarDeposu.ProfilDizini(kod);
        // At most five attempts, each preceded by a 1.5 s wait (about 7.5 s in total), stopping
        // once the directory is gone; errors of the final attempt are swallowed and the directory
        // remains.
        for (var i = 0; i < 5 && Directory.Exists(dizin); i++)
        {
            await Task.Delay(1500);
            try
            {
                Directory.Delete(dizin, recursive: true);
            }
            catch (IOException)
            {
                // Hâlâ kilitli: bir sonraki tur denenecek.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private void KonumuUygula()
    {
        var k = _ayarlar.Pencere;
        Width = k.Genislik;
        Height = k.Yukseklik;
        // Saved coordinates are used only when the window stays reachable. For example, on a
        // 0–1920 wide virtual screen, sol 1850 fails sol < 1820, so the window is centred instead.
        if (k.Sol is { } sol && k.Ust is { } ust
            && sol + 100 > SystemParameters.VirtualScreenLeft
            && sol < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 100
            && ust >= SystemParameters.VirtualScreenTop
            && ust < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 100)
        {
            Left = sol;
            Top = ust;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        if (k.TamEkran)
        {
            WindowState = WindowState.Maximized;
        }
    }

    private void KonumuSakla()
    {
        // When maximized or minimized, RestoreBounds supplies the normal-state bounds, so the next
        // launch gets a normal size and then maximizes through TamEkran.
        var sinir = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
        _ayarlar.Pencere = new PencereKonumu
        {
            Sol = sinir.Left,
            Ust = sinir.Top,
            Genislik = sinir.Width,
            Yukseklik = sinir.Height,
            TamEkran = WindowState == WindowState.Maximized
        };
        _depo.Kaydet(_ayarlar);
    }
}
