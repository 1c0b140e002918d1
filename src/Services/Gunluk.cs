/*
 * Appends lines stamped with local time to a log file in the default settings folder. A shared
 * lock stops lines from concurrent callers interleaving, and write failures are dropped.
 */
using System.IO;

namespace VelviRo.Services;

/// <summary>Teşhis için küçük günlük dosyası.</summary>
public static class Gunluk
{
    private static readonly object Kilit = new();

    private static string Dosya => Path.Combine(AyarDeposu.VarsayilanDizin, "gunluk.log");

    /// <summary>Zamanıyla bir satır ekler; yazılamazsa uygulama etkilenmez.</summary>
    public static void Yaz(string metin)
    {
        lock (Kilit)
        {
            try { File.AppendAllText(Dosya, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {metin}{Environment.NewLine}"); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }
}
