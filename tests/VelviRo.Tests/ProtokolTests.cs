using System.Collections.Concurrent;
using VelviRo.Services;

namespace VelviRo.Tests;

public class ProtokolTests
{
    [Fact]
    public void ProtokolBaglantisindanKodAlinir()
    {
        // A code is taken only from the solnomex scheme with host baglan and exactly 8 digits.
        Assert.Equal("12345678", KodBicimi.ProtokoldenKod("solnomex://baglan?kod=12345678"));
        Assert.Null(KodBicimi.ProtokoldenKod("https://baglan?kod=12345678"));
        Assert.Null(KodBicimi.ProtokoldenKod("solnomex://ayar?kod=12345678"));
        Assert.Null(KodBicimi.ProtokoldenKod("solnomex://baglan?kod=1234567"));
        Assert.Null(KodBicimi.ProtokoldenKod("solnomex://baglan?kod=12345678a"));
    }

    [Fact]
    public void IkinciOrnekKoduIlkineGonderir()
    {
        using var ilk = new TekOrnek();
        using var ikinci = new TekOrnek();
        // Of two TekOrnek objects in one process, only the one created first reports IlkMi.
        Assert.True(ilk.IlkMi);
        Assert.False(ikinci.IlkMi);

        var gelen = new BlockingCollection<string?>();
        ilk.Dinle(gelen.Add);
        // The first listener may still be starting, and a code sent before it listens is lost.
        string? kod = null;
        for (var deneme = 0; deneme < 5 && kod is null; deneme++)
        {
            ikinci.DigerineGonder("12345678");
            gelen.TryTake(out kod, 3_000);
        }
        Assert.Equal("12345678", kod);

        // An invalid code still reaches the listener, but as null, so the wait ends with a null
        // value instead of timing out.
        ikinci.DigerineGonder("1234");
        Assert.True(gelen.TryTake(out kod, 10_000));
        Assert.Null(kod);
    }
}
