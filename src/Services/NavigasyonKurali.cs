namespace VelviRo.Services;

/// <summary>Sayfa içinde mi, dışarı mı giden gezinti; hangi adresler güvenli sayılır.</summary>
public static class NavigasyonKurali
{
    private const string Kok = "solnomex.com";

    /// <summary>Panelin kendi sitesinde kalır; alt alan adlarını kapsar ama benzer adları içermez.</summary>
    public static bool PanelAdresiGuvenli(string adres) =>
        Uri.TryCreate(adres, UriKind.Absolute, out var uri)
        && uri.Scheme == Uri.UriSchemeHttps
        && uri.Host.EndsWith("." + Kok, StringComparison.OrdinalIgnoreCase);

    /// <summary>Logo panelin altalan adı değil, sitenin kendisinde olmalı.</summary>
    public static bool LogoAdresiGuvenli(string adres) =>
        Uri.TryCreate(adres, UriKind.Absolute, out var uri)
        && uri.Scheme == Uri.UriSchemeHttps
        && uri.Host.Equals(Kok, StringComparison.OrdinalIgnoreCase);

    public static bool IcerideMi(string adres, string panelAdresi)
    {
        // about:blank is allowed so WebView2's initial empty page is not sent to the external
        // browser.
        if (adres == "about:blank") return true;
        return Uri.TryCreate(adres, UriKind.Absolute, out var uri)
               && Uri.TryCreate(panelAdresi, UriKind.Absolute, out var panel)
               && uri.Scheme == Uri.UriSchemeHttps
               && uri.Host.Equals(panel.Host, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Yalnız bilinen şemalar varsayılan uygulamaya verilir; <c>file:</c> ve özel protokoller verilmez.</summary>
    public static bool DisaridaAcilabilir(string adres) =>
        Uri.TryCreate(adres, UriKind.Absolute, out var uri)
        && uri.Scheme is "http" or "https" or "mailto" or "tel";
}
