/*
 * Registers and removes a per-user URL protocol handler under HKCU, so the shell can launch this
 * executable with the clicked link as its argument. Access and I/O failures in either direction
 * are swallowed.
 */
using System.IO;
using Microsoft.Win32;

namespace VelviRo.Services;

/// <summary>solnomex://baglan protokolünün kaydı.</summary>
public static class ProtokolKaydi
{
    private const string Anahtar = @"Software\Classes\solnomex";

    /// <summary>HKCU altında kayıt; yönetici izni gerekmez.</summary>
    public static void Kaydet()
    {
        var exe = Environment.ProcessPath;
        if (exe is null) return;
        try
        {
            using var anahtar = Registry.CurrentUser.CreateSubKey(Anahtar);
            anahtar.SetValue("", "URL:Solnomex B2B");
            // The empty URL Protocol value marks the key as a URL protocol for the shell.
            anahtar.SetValue("URL Protocol", "");
            using var komut = anahtar.CreateSubKey(@"shell\open\command");
            // Both the executable path and %1 are quoted; the shell replaces %1 with the full
            // link.
            komut.SetValue("", $"\"{exe}\" \"%1\"");
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            // Tarayıcıdan bağlanma seçeneği olmadan da her işlev çalışır.
        }
    }

    public static void Kaldir()
    {
        // Deletes the whole key tree and does nothing if it is already gone.
        try { Registry.CurrentUser.DeleteSubKeyTree(Anahtar, throwOnMissingSubKey: false); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
        }
    }
}
