/*
 * Application settings: the saved supplier list, the last selected code, window size and
 * placement, and a string list, each with a non-null default except the two nullable fields.
 */
namespace VelviRo.Models;

public sealed class UygulamaAyarlari
{
    public List<Tedarikci> Tedarikciler { get; set; } = new();

    /// <summary>Son kapanışta seçili olan firmanın kodu — açılışında seçili gelir.</summary>
    public string? SeciliKod { get; set; }

    public PencereKonumu Pencere { get; set; } = new();

    public List<string> Kisayollar { get; set; } = new();
}

public sealed class PencereKonumu
{
    public double Genislik { get; set; } = 1280;
    public double Yukseklik { get; set; } = 800;
    /// <summary>
    /// Sol and Ust stay null unless set, so no window position is stored by default.
    /// </summary>
    public double? Sol { get; set; }
    public double? Ust { get; set; }
    public bool TamEkran { get; set; } = true;
}
