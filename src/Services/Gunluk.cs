namespace VelviRo.Services;

/// <summary>Teşhis için küçük günlük dosyası.</summary>
public static class Gunluk
{
    /// <summary>
    /// Lock object for serializing writes to the log file.
    /// </summary>
    private static readonly object Kilit = new();
}
