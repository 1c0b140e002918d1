/*
 * Checks that Kisayol.DosyaAdi cuts long names, drops separators and dots, and falls back to
 * "Solnomex B2B".
 */
using VelviRo.Services;

namespace VelviRo.Tests;

public class KisayolTests
{
    [Fact]
    public void KisayolAdiFirmaAdindanTemizlenir()
    {
        Assert.Equal("Acme Ltd", Kisayol.DosyaAdi(" Acme/ Ltd.. "));
        // A 70-character name becomes its first 59 characters.
        Assert.Equal(new string('a', 59), Kisayol.DosyaAdi(new string('a', 59) + " bbbbbbbbbb"));
        Assert.Equal("Solnomex B2B", Kisayol.DosyaAdi(" ./. "));
        Assert.Equal("Solnomex B2B", Kisayol.DosyaAdi(null!));
    }
}
