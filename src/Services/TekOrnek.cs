/*
 * Ensures one running instance per user and lets a later launch pass a code to the first. The
 * constructor takes a named mutex to set IlkMi; a later instance calls DigerineGonder to write the
 * code into a pipe of the same name, while the first instance serves that pipe in Dinle and hands
 * each cleaned code, or null, to a callback.
 */
using System.IO;
using System.IO.Pipes;

namespace VelviRo.Services;

/// <summary>Tek örnek ve borularla tarayıcı isteği; kullanıcı başına ayrı ad.</summary>
public sealed class TekOrnek : IDisposable
{
    // Yönetici olarak sihirbazı çalıştırmış biri olursa diğer kullanıcı başlatamazdı; kullanıcı sınırı yeterli.
    private static readonly string Ad = "MinoTia-" + Environment.UserName;
    private readonly Mutex _kilit;
    public bool IlkMi { get; }

    public TekOrnek()
    {
        // Requests initial ownership; ilk is true only when this call created the mutex, so only
        // that instance owns it.
        _kilit = new Mutex(true, Ad, out var ilk);
        IlkMi = ilk;
    }

    public void DigerineGonder(string kod)
    {
        try
        {
            using var istemci = new NamedPipeClientStream(".", Ad, PipeDirection.Out);
            // Waits at most two seconds for the listener; a timeout or pipe error drops the code
            // silently.
            istemci.Connect(2000);
            using var yazar = new StreamWriter(istemci);
            yazar.Write(kod);
        }
        catch (Exception ex) when (ex is TimeoutException or IOException) { }
    }

    public void Dinle(Action<string?> geldi) => _ = Task.Run(async () =>
    {
        while (true)
        {
            try
            {
                // One connection at a time, limited to the current user; each loop iteration
                // creates a fresh server so later launches can connect again.
                await using var sunucu = new NamedPipeServerStream(Ad, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await sunucu.WaitForConnectionAsync();
                using var okuyucu = new StreamReader(sunucu);
                var veri = KodBicimi.Temizle(await okuyucu.ReadToEndAsync());
                // Invalid input reaches the callback as null; the callback runs on a thread-pool
                // thread.
                geldi(KodBicimi.GecerliMi(veri) ? veri : null);
            }
            catch (IOException) { }
        }
    });

    public void Dispose()
    {
        // Only the owning instance releases the mutex; the handle is disposed in every case.
        if (IlkMi) _kilit.ReleaseMutex();
        _kilit.Dispose();
    }
}
