/*
 * Tests the URL rules that decide which pages stay in the app's view, which panel and logo
 * addresses are accepted, and which links may open outside.
 */
using VelviRo.Services;

namespace VelviRo.Tests;

public class NavigasyonKuraliTests
{
    private const string Panel = "https://acme.solnomex.com/";

    [Fact]
    public void PanelSayfalariIcerideKalirDigerleriDisariGider()
    {
        // Only the panel's own https host and about:blank stay inside; another subdomain, or the
        // same host over http, goes out.
        Assert.True(NavigasyonKurali.IcerideMi("https://acme.solnomex.com/siparis?id=1", Panel));
        Assert.True(NavigasyonKurali.IcerideMi("about:blank", Panel));
        Assert.False(NavigasyonKurali.IcerideMi("https://beta.solnomex.com/", Panel));
        Assert.False(NavigasyonKurali.IcerideMi("http://acme.solnomex.com/", Panel));
    }

    [Fact]
    public void GuvenliAdreslerAyrilir()
    {
        // A panel must be an https subdomain of solnomex.com, so the bare domain and a look-alike
        // host fail, while a logo must come from the bare domain over https.
        Assert.True(NavigasyonKurali.PanelAdresiGuvenli("https://acme.solnomex.com/"));
        Assert.False(NavigasyonKurali.PanelAdresiGuvenli("https://kotusolnomex.com/"));
        Assert.False(NavigasyonKurali.PanelAdresiGuvenli("https://solnomex.com/"));

        Assert.True(NavigasyonKurali.LogoAdresiGuvenli("https://solnomex.com/logo.png"));
        Assert.False(NavigasyonKurali.LogoAdresiGuvenli("https://acme.solnomex.com/logo.png"));
        Assert.False(NavigasyonKurali.LogoAdresiGuvenli("http://solnomex.com/logo.png"));
    }

    [Fact]
    public void YalnizBilinenSemalarDisaridaAcilir()
    {
        // http, https, mailto and tel may open outside; file, the app's own solnomex scheme,
        // javascript and a relative path may not.
        Assert.All(["http://a.com/", "https://a.com/", "mailto:a@a.com", "tel:+905551112233"],
            a => Assert.True(NavigasyonKurali.DisaridaAcilabilir(a)));
        Assert.All(["file:///etc/passwd", "solnomex://baglan?kod=12345678", "javascript:alert(1)", "yol/adres"],
            a => Assert.False(NavigasyonKurali.DisaridaAcilabilir(a)));
    }
}
