/*
 * Appends exceptions and plain messages to error.log in the application's base directory, with a
 * round-trip timestamp on each entry.
 */
using System;
using System.IO;

namespace League_and_Elo_Tracker.Services;

public static class Logger
{
    private static readonly string LogPath = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        "error.log");

    public static void Log(Exception ex, string? context = null)
    {
        // Any failure is swallowed, so logging never throws into the calling code, even when the
        // file can't be written.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath) ?? AppDomain.CurrentDomain.BaseDirectory);
            // Locking on the Logger type keeps appends from concurrent threads from interleaving
            // within one entry.
            lock (typeof(Logger))
                File.AppendAllText(LogPath, $"[{DateTime.Now:O}] {context}\n{ex}\n\n");
        }
        catch
        {
            // Ignore logger failures
        }
    }

    public static void LogMessage(string message)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath) ?? AppDomain.CurrentDomain.BaseDirectory);
            lock (typeof(Logger))
                File.AppendAllText(LogPath, $"[{DateTime.Now:O}] {message}\n\n");
        }
        catch
        {
            // Ignore logger failures
        }
    }
}
