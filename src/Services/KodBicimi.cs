/*
 * Normalises a customer code to eight ASCII digits and extracts it from a custom-protocol link.
 * Temizle strips everything else and truncates, GecerliMi checks the final form, and
 * ProtokoldenKod returns a code only when scheme, host and a kod parameter all match.
 */
namespace VelviRo.Services;

/// <summary>Cari kodun sade, panelin doğruladığı biçime çevrilmesi.</summary>
public static class KodBicimi
{
    /// <summary>
    /// Example: "AB-1234 5678 90" becomes "12345678"; fewer than eight digits come back short for
    /// GecerliMi to reject.
    /// </summary>
    public static string Temizle(string? metin) =>
        new([.. (metin ?? "").Where(char.IsAsciiDigit).Take(8)]);

    public static bool GecerliMi(string? kod) =>
        kod is { Length: 8 } && kod.All(char.IsAsciiDigit);

    /// <summary>solnomex://baglan?kod=12345678; başka bir şemayla ya da yanlış biçimdeyse yok sayılır.</summary>
    public static string? ProtokoldenKod(string arguman)
    {
        if (!Uri.TryCreate(arguman, UriKind.Absolute, out var uri)
            || uri.Scheme != "solnomex"
            || !uri.Host.Equals("baglan", StringComparison.OrdinalIgnoreCase))
            return null;

        foreach (var parca in uri.Query.TrimStart('?').Split('&'))
        {
            var esittir = parca.Split('=', 2);
            // The first valid kod parameter wins; later ones are ignored.
            if (esittir.Length == 2 && esittir[0] == "kod" && GecerliMi(esittir[1])) return esittir[1];
        }
        return null;
    }
}
