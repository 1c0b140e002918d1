/*
 * Holds one supplier record read from the lookup API's JSON, plus the lookup code that is set
 * after parsing, and joins the panel base and login path into a single login address.
 */
using System.Text.Json.Serialization;

namespace VelviRo.Models;

/// <summary>api/v1/tedarikci/{kod} yanıtı + uygulama içi kod alanı.</summary>
public sealed class Tedarikci
{
    [JsonPropertyName("firma_adi")]
    public string FirmaAdi { get; set; } = "";

    [JsonPropertyName("panel_url")]
    public string PanelUrl { get; set; } = "";

    [JsonPropertyName("giris_yolu")]
    public string GirisYolu { get; set; } = "/";

    [JsonPropertyName("logo_url")]
    public string? LogoUrl { get; set; }

    [JsonPropertyName("birincil_renk")]
    public string? BirincilRenk { get; set; }

    /// <summary>
    /// Erisim starts as true, so a response that leaves out "erisim" deserializes with access set
    /// to true.
    /// </summary>
    [JsonPropertyName("erisim")]
    public bool Erisim { get; set; } = true;

    [JsonPropertyName("mesaj")]
    public string? Mesaj { get; set; }

    /// <summary>Bu kaydı doğuran kod — API yanıtında yok, sorgu sırasında atanır.</summary>
    public string Kod { get; set; } = "";

    [JsonIgnore]
    public string GirisAdresi => PanelUrl.TrimEnd('/') + "/" + GirisYolu.TrimStart('/');

    public override string ToString() => FirmaAdi;
}
