/*
 * Classifies the result of a supplier lookup into a status and maps each failure status to a
 * Turkish message for the user; the record carries a supplier when one was found.
 */
using VelviRo.Models;

namespace VelviRo.Services;

public enum ApiDurum
{
    Tamam,
    Bulunamadi,  // 404 — kod hiç olmayan
    CokDeneme,   // 429 — hız sınırı
    Baglanti,    // bağlantı hatası veya zaman aşımı
    Sunucu       // diğer hatalar
}

public sealed record ApiSonuc(ApiDurum Durum, Tedarikci? Tedarikci = null)
{
    /// <summary>
    /// Tamam falls to the default arm, so a successful result yields an empty message.
    /// </summary>
    public string HataMetni => Durum switch
    {
        ApiDurum.Bulunamadi => "Kod bulunamadı. Lütfen tedarikçinizden aldığınız kodu kontrol edin.",
        ApiDurum.CokDeneme  => "Çok fazla deneme yaptınız. Lütfen biraz sonra tekrar deneyin.",
        ApiDurum.Baglanti   => "İnternet bağlantısı yok. Bağlantınızı kontrol edip tekrar deneyin.",
        ApiDurum.Sunucu     => "Şu anda bağlanılamıyor. Lütfen biraz sonra tekrar deneyin.",
        _                   => ""
    };
}
